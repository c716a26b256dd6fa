/*
 * Empty MonoBehaviour component with no fields or per-frame behaviour.
 */
using UnityEngine;

public class EnemySpawner : MonoBehaviour
{
}
