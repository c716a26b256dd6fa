/*
 * Runs one dialog as a command step, using either a given dialog container or the one StoryManager
 * returns for a mission id and type. Updates wait while the menu or map canvas is open, then start
 * the dialog once, and the step finishes as soon as the game state leaves Dialog.
 */
using UnityEngine;

public class DialogCommand : ICommand
{
	private string _missionId;
	private MissionType _missionType;
	private bool _finished;
	private bool _startedDialog;
	private EntityController _entityController;
	
	private DialogContainer _dialogContainer;

	public DialogCommand(string missionId, MissionType missionType, GameObject entity)
	{
		this._missionId = missionId;
		this._missionType = missionType;
		this._entityController = entity.GetComponent<EntityController>();
		// The mission is started when the command is built, not when it first runs. A null result
		// ends the step without showing a dialog.
		this._dialogContainer = StoryManager.Instance.StartMission(_missionId, _missionType);
	}

    public DialogCommand(DialogContainer dialogContainer, GameObject entity)
    {
		this._entityController = entity.GetComponent<EntityController>();
        this._dialogContainer = dialogContainer;
    }
    public bool FinsihedCommand()
	{
		return _finished;
	}

	public void UpdateCommand()
	{
		if (!_startedDialog)
		{
            if (GameManager.Instance.menuCanvas.activeSelf || GameManager.Instance.mapCanvas.activeSelf)
            {
                return;
            }
            _startedDialog = true;
			this._entityController.StopMoving(true);
			if(_dialogContainer == null)
            {
				return;
            }
			InputManager.Instance.ChangeStateTo(GameState.Dialog);

			DialogManager.Instance.StartDialog(_dialogContainer);
		}
		
		if(InputManager.Instance.CurrentGameState != GameState.Dialog)
        {
			_finished = true;
        }
	}
}
