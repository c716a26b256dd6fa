/*
 * When the player enters this trigger, it plays the sound if one is set and deactivates the target
 * object.
 */
using FMODUnity;
using UnityEngine;

public class SimpleDeactivatorWithSound : MonoBehaviour
{
    [SerializeField] private GameObject _toDeactivateOnTrigger;
    [SerializeField] private bool _deleteAfter;
    [SerializeField] [EventRef] private string _deactivateSound;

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
            if(!string.IsNullOrEmpty(_deactivateSound))
                RuntimeManager.PlayOneShotAttached(_deactivateSound, gameObject);
            _toDeactivateOnTrigger.SetActive(false);
        }

        // _deleteAfter is checked for any collider and not only the player, so any collider that
        // enters disables this trigger object.
        if (_deleteAfter)
        {
            gameObject.SetActive(false);
        }
    }
}
