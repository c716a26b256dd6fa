/*
 * Runs a given dialog as a command step. It waits while the menu or map canvas is open, then halts
 * the entity, switches input to the dialog state and starts the dialog once. It finishes on the
 * first update that finds the game state is no longer Dialog. With a null container nothing
 * changes the state, so the step ends on the next update unless the state is already Dialog.
 */
using UnityEngine;




public class CustomDialogCommand : ICommand
{
    
	private string _missionId;
	private MissionType _missionType;
	private bool _finished;
	private bool _startedDialog;
	private EntityController _entityController;

	private DialogContainer _dialogContainer;

    public CustomDialogCommand(DialogContainer dialogContainer, GameObject entity)
	{
		this._dialogContainer = dialogContainer;
		this._entityController = entity.GetComponent<EntityController>();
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
			if (_dialogContainer == null)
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
