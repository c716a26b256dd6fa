/*
 * Moves an entity a set horizontal distance through its EntityController. Each UpdateCommand call
 * moves one step, and the command stops the entity and reports finished at the target. The target
 * x comes from the entity's position on the first update, not when the command is built.
 */
using UnityEngine;

public class MoveCommand : ICommand
{
    public MoveCommand(float distance, float moveValue, GameObject entity)
    {
        _distance = distance;
        _moveValue = moveValue;
        _entity = entity;
        _entityController = entity.GetComponent<EntityController>();
    }

    private float _distance;
    private float _moveValue;
    private GameObject _entity;
    private EntityController _entityController;
    private float _wantedEndPosX;
    private bool _finished = false;
    private bool _init = false;

    public bool FinsihedCommand()
    {
        return _finished;
    }

    public void UpdateCommand()
    {
        // init once
        if (_init == false)
        {
            _init = true;

            // The sign of _moveValue sets the direction. For example, distance 3 and moveValue -1
            // starting at x=5 give a target x of 2.
            float distanceValue = _moveValue > 0 ? _distance : _distance * -1f;
            _wantedEndPosX = _entity.transform.position.x + distanceValue;
        }

        // Check if action is already done
        if (_finished == false)
        {
            // Negative move value means left
            if (_moveValue < -0.1f && _entity.transform.position.x > _wantedEndPosX)
            {
                _entityController.Move(_moveValue);
            }
            // Positiv move value means right
            else if (_moveValue > 0.1f && _entity.transform.position.x < _wantedEndPosX)
            {
                _entityController.Move(_moveValue);
            }
            // Else
            else
            {
                // This is reached once the target is reached or passed, or on the first call when
                // _moveValue is between -0.1 and 0.1.
                _finished = true;

                // Stop moving
                _entityController.StopMoving(true);
            }
        }
    }
}
