using UnityEngine;

/// <summary>
/// Turns off LightObject when anything enters this trigger, with no tag check.
/// </summary>
public class TabeaLightDeactivator : MonoBehaviour
{
    public GameObject LightObject;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void OnTriggerEnter2D()
    {
        LightObject.SetActive(false);
    }

}
