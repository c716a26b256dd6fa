/*
 * Connects a Cinemachine virtual camera to the current scene at Start. It follows the object
 * tagged "CameraPoint" and is confined by the Collider2D on the object tagged "LevelBoundary".
 * RequireComponent guarantees that both camera components exist.
 */
using UnityEngine;
using Cinemachine;

[RequireComponent(typeof(CinemachineVirtualCamera))]
[RequireComponent(typeof(CinemachineConfiner))]
public class VirtualCamReferences : MonoBehaviour
{
    private void Start()
    {
        GameObject playerCamPoint = GameObject.FindGameObjectWithTag("CameraPoint");
        // With no CameraPoint, the method logs and returns before the boundary step, so the
        // confiner also stays unset.
        if (playerCamPoint == null)
        {
            Debug.Log("No CameraPoint on Player in scene!");
            return;
        }
        gameObject.GetComponent<CinemachineVirtualCamera>().Follow = playerCamPoint.transform;
        

        GameObject levelBoundaries = GameObject.FindGameObjectWithTag("LevelBoundary");
        if (levelBoundaries == null)
        {
            Debug.Log("No level boundaries in scene!");
            return;
        }
        // The confiner gets whatever GetComponent returns, which is null if the boundary object
        // has no Collider2D.
        Collider2D boundaries = levelBoundaries.GetComponent<Collider2D>();
        gameObject.GetComponent<CinemachineConfiner>().m_BoundingShape2D = boundaries;
    }
}
