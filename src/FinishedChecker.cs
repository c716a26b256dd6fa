using UnityEngine;

/// <summary>
/// Enables the end trigger of the room whenever the dialog manager reports a finished dialog.
/// </summary>
public class FinishedChecker : MonoBehaviour
{
    // game object in the end trigger of the room, to set active after the
    // dialog is finished
    [SerializeField]
    private GameObject _endGameObject;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Checked every frame, so any finished dialog, not only a given one, turns the object on.
        if (DialogManager.Instance.DialogFinished)
        {
            _endGameObject.SetActive(true);
        }
    }
}
