using UnityEngine;

/// <summary>
/// Turns off _toDeactivateOnTrigger when the player enters this trigger.
/// </summary>
public class SimpleDeactivator : MonoBehaviour
{
    [SerializeField] private GameObject _toDeactivateOnTrigger;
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
            _toDeactivateOnTrigger.SetActive(false);
        }

        // Not limited to the player; any collider entering disables this trigger.
        if (_deleteAfter)
        {
            gameObject.SetActive(false);
        }
    }
}
