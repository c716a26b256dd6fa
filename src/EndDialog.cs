using UnityEngine;

// this class is quite similar to Dialogs
public class EndDialog : MonoBehaviour, ITriggerable
{
    [SerializeField]
    private GameObject _dialogAlpha;
    [SerializeField]
    private GameObject _dialogBeta;
    [SerializeField]
    private string _leverPreconditionId = "";
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// activates the dialog to talk to the npc
    /// </summary>
    /// <param name="message"></param>
    public void Trigger(string message = "")
    {
        // Only existence is checked, not the lever's state.
        if (!Serializer.Instance.LeverExistsAlready(_leverPreconditionId))
        {
            _dialogBeta.SetActive(true);
            return;
        }

        _dialogAlpha.SetActive(true);
    }

    //ITriggerable
    public bool HasAlreadyBeenTriggered()
    {
        // Always reports as triggered so interaction triggers never offer it a second time.
        return true;
    }

    public void SetHasAlreadyBeenTriggeredState(bool value)
    {
    }
}
