using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Talkable dialog that advances one entry per trigger, saves its progress and can drop hearts once
/// after a chosen entry.
/// </summary>
public class Dialog : MonoBehaviour, ITriggerable
{
    //indicates which dialog function to use MissionTyp.Dialog will generate a dialog the other types will use
    //the mission system to create missions
    [SerializeField]
    private MissionType _missionType;

    //Mission id is also used for dialogContainer ids
    [SerializeField]
    private string _missionId;
    // set the amount of hearts spawned by the dialog
    [SerializeField]
    private int _dropAmount = 5;
    // set if the dialog drops a heart on end
    [SerializeField]
    private bool _dropHeart;
    // set the dialog number to drop a heart after
    [SerializeField]
    private int _dialogIndexWhenDropHeart;

    private bool _hasAlreadyBeenTriggered = false;

    private bool _dialogStarted = false;

    private bool _spawn = false;

    private bool _alreadySpawned = false;

    List<DialogContainer> _dialogContainers;

    int _currentIndex = 0;

    private bool _isLookingInRightDirection = false;
    private float _lookUpDelay = 0;

    GameObject _tabea;

    // determine the position of the drop(heart)
    [SerializeField]
    Transform _dropPoint;
    // Start is called before the first frame update
    void Start()
    {
        _dialogContainers = StoryManager.Instance.GetFullDialog(_missionId, _missionType);
        // Resumes saved progress; a counter of zero or below keeps the start at the first entry.
        if (Serializer.Instance.GetMissionCounter(_missionId) > 0)
        {
            _currentIndex = Serializer.Instance.GetMissionCounter(_missionId);
        }
    }

    public void Trigger(string message)
    {
        // Ignores interaction while the menu or map canvas is open.
        if (GameManager.Instance.menuCanvas.activeSelf || GameManager.Instance.mapCanvas.activeSelf)
        {
            return;
        }
        if(_dialogContainers[_currentIndex] == null)
        {
            return;
        }

        InputManager.Instance.ChangeStateTo(GameState.Dialog);
        DialogManager.Instance.StartDialog(_dialogContainers[_currentIndex]);
        _dialogStarted = true;
        _hasAlreadyBeenTriggered = true;

        //check if we need to spawn a drop on the dialog end
        if (!_alreadySpawned && _dialogIndexWhenDropHeart == _currentIndex)
        {
            _alreadySpawned = true;
            _spawn = true;
        }



        // Stays on the last entry once reached, so further triggers repeat it and the saved
        // counter stops increasing.
        if (_currentIndex < _dialogContainers.Count - 1)
        {
            _currentIndex++;

            Serializer.Instance.UpdateMissionCounter(_missionId, 1);
        }
        _tabea = GameObject.FindGameObjectWithTag("Player");
        _isLookingInRightDirection = false;

        TabeaLookAt();
    }

    /// <summary>
    /// lets tabea look at the trigger of the dialog
    /// </summary>
    private void TabeaLookAt()
    {
        // A tiny move in the player's direction only turns the character to face this object.
        if(_tabea.transform.position.x > gameObject.transform.position.x)
        {
            _tabea.GetComponent<EntityController>().Move(-0.01f);
        }
        else
        {
            _tabea.GetComponent<EntityController>().Move(0.01f);
        }
    }

    private void Update()
    {
        if(_dialogStarted && !_isLookingInRightDirection)
        {
            // Repeats the facing nudge for 0.1 seconds so it is not overridden by other movement
            // in those frames.
            TabeaLookAt();

            _lookUpDelay += Time.deltaTime;

            if(_lookUpDelay >= 0.1f)
            {
                _isLookingInRightDirection = true;
                _lookUpDelay = 0;
            }
        }

        //check is a heart need to spawn
        if (!_dropHeart)
        {
            return;
        }

        // Waits for the dialog to end before dropping, so hearts do not appear mid-conversation.
        if (_dialogStarted && _spawn && DialogManager.Instance.DialogFinished)
        {
            _dialogStarted = false;
            _spawn = false;
            EventManager.Instance.SpawnDrop(_dropPoint.position, 1, _dropAmount, Drop.Heart);
        }

    }

    //ITriggerable
    public bool HasAlreadyBeenTriggered()
    {
        return _hasAlreadyBeenTriggered;
    }

    public void SetHasAlreadyBeenTriggeredState(bool value)
    {
        _hasAlreadyBeenTriggered = value;
    }
    //ITriggerable Ende
}
