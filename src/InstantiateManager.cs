using UnityEngine;

/// <summary>
/// A class that should function as a simple helper class to instantiate needed prefabs on the first scene. 
/// </summary>
public class InstantiateManager : MonoBehaviour
{
    private void Awake()
    {
        // Reading GameManager.Instance forces that singleton to exist as soon as the first scene
        // loads.
        _ = GameManager.Instance;
    }
}
