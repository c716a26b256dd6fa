using Cinemachine;
using UnityEngine;

/// <summary>
/// Points the virtual camera at the object tagged Player when the scene starts.
/// </summary>
public class CMGetPlayer : MonoBehaviour
{
    public CinemachineVirtualCamera vcam;

    // Start is called before the first frame update
    void Start()
    {
        // Throws if no object tagged Player exists at Start.
        vcam.m_Follow = GameObject.FindGameObjectWithTag("Player").transform;
    }

    // Update is called once per frame
    void Update()
    {
    }
}
