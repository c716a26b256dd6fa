using UnityEngine;

/// <summary>
/// Turns on _toActivateOnTrigger when the player walks into this trigger.
/// </summary>
public class SimpleActivator : MonoBehaviour
{
    [SerializeField] private GameObject _toActivateOnTrigger;
    [SerializeField] private bool _deleteAfter;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.CompareTag("Player"))
        {
            _toActivateOnTrigger.SetActive(true);
        }

        // Runs for any collider, not only the player, so any object entering can disable this
        // trigger.
        if (_deleteAfter)
        {
            gameObject.SetActive(false);
        }
    }

  

   
}
