/*
 * A subclass of Trigger that adds no members of its own.
 */
using UnityEngine;

public class DeathTrigger : Trigger
{

}
