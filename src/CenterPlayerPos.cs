/*
 * Each frame, moves this object to the player's x and y plus Offset, while z comes only from
 * Offset.z and not from the player.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class CenterPlayerPos : MonoBehaviour
{
    public Transform PlayerPosition;
    public Vector3 Offset;

    void Update()
    {
        transform.position = new Vector3(PlayerPosition.position.x + Offset.x,
                                         PlayerPosition.position.y + Offset.y,
                                         Offset.z);
    }
}
