/*
 * Keeps an object active for _activeTimespan seconds after Activate, then disables it and plays
 * the deactivate sound.
 */
using UnityEngine;
using FMODUnity;

public class TimedDeactivator : MonoBehaviour
{
    [SerializeField] private float _activeTimespan = 5;
    private float _timeSinceActivation = 0f;
    
    [SerializeField][EventRef] private string _platformExpand = null;
    [SerializeField][EventRef] private string _platformDeactivate = null;

    // Update is called once per frame
    void Update()
    {
        _timeSinceActivation += Time.deltaTime;

        // Disabling the object stops Update, so the deactivate sound plays once for each
        // activation.
        if (_timeSinceActivation > _activeTimespan)
        { 
        gameObject.SetActive(false);
            RuntimeManager.PlayOneShotAttached(_platformDeactivate, gameObject);

        }
    }

    public void Activate()
    {
        // The timer is reset before enabling, so an object that timed out earlier gets a full new
        // span.
        _timeSinceActivation = 0;
        gameObject.SetActive(true);
        RuntimeManager.PlayOneShotAttached(_platformExpand, gameObject);

    }
}
