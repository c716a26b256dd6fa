/*
 * Holds the serializable settings for a camera move to a free 2D target, and runs that move as a
 * command. The point glides in a straight line to the target, waits, and then either returns to
 * where it was or ends there. While the command runs, PauseManager's cut-scene pause flag is set.
 * Pressing the Menu button of the Rewired player named Player0 during the outward phase skips
 * ahead.
 */
using System;
using UnityEngine;

[System.Serializable]
public class CameraPointCommandConatinerAdvanced : CommandContainer

{
    public Vector2 Target;
    public float Speed;
    public float Duration;
    /// <summary>
    /// When false, the command ends at the target after the hold instead of returning.
    /// </summary>
    public bool MoveBack = true;

    public CameraPointCommandConatinerAdvanced() : base()
    {
        this._commandType = CommandType.CameraPointAdvanced;
    }
}

public class AdvancedCamPointCommand : ICommand
{
    private Vector2 _target;
    private float _speed;
    private float _duration;
    private GameObject _camPoint;
    private bool _finished;
    private Vector3 _moveVector;
    private bool _initialized;
    private float _durationTimeStamp;
    private EntityController _entityController;
    private Behaviour _behaviour;
    private bool _finishedMove;
    private Rewired.Player _player0Input;

    private enum Behaviour
    {
        MoveTo,
        MoveBack
    }

    private bool _moveBack = true;

    private Vector3 _startPos = Vector3.zero;

    public AdvancedCamPointCommand(float speed, Vector2 target, float timeTillMoveBack, GameObject camPoint, GameObject entity, bool moveBack = true)
    {
        this._target = target;
        this._speed = speed;
        this._duration = timeTillMoveBack;
        this._camPoint = camPoint;
        this._moveBack = moveBack;
        if (_player0Input == null)
        {
            _player0Input = Rewired.ReInput.players.GetPlayer("Player0");
        }
        this._entityController = entity.GetComponent<EntityController>();
    }
    public bool FinsihedCommand()
    {
        if (_finished)
        {
            // The flag is cleared here as well as where _finished is set, so the cut-scene pause
            // ends whichever path finished the command.
            PauseManager.Instance.IsPausedInCutScene = false;
        }
        return _finished;
    }

    public void UpdateCommand()
    {
        if (!_initialized)
        {
            PauseManager.Instance.IsPausedInCutScene = true;
            _initialized = true;
            this._entityController.StopMoving(false);
            // The start is read on the first update, so it is the position the point has when the
            // command actually runs.
            _startPos = _camPoint.transform.localPosition;

            // The direction is a unit vector toward the target; for example, from (0, 0) to (3, 4)
            // it is (0.6, 0.8).
            _moveVector = new Vector2(_target.x - _startPos.x, _target.y - _startPos.y).normalized;
        }
        else
        {
            switch (_behaviour)
            {
                case Behaviour.MoveTo:
                    if (!_finishedMove)
                    {
                        float dist = Vector2.Distance(_target, _camPoint.transform.localPosition);

                        // Each step is clamped to the remaining distance, so the point never
                        // overshoots. Within 0.1 units it snaps onto the target, and assigning the
                        // Vector2 target sets the local z to 0.
                        if (dist > 0.1f)
                        {
                            Vector2 moveValue = _moveVector * Time.deltaTime * _speed;
                            if (moveValue.magnitude > dist)
                            {
                                moveValue = moveValue.normalized * dist;
                            }
                            _camPoint.transform.localPosition += new Vector3(moveValue.x, moveValue.y, 0);
                        }
                        else
                        {
                            _camPoint.transform.localPosition = _target;
                            _finishedMove = true;
                            _durationTimeStamp = Time.time + _duration;
                        }
                    }
                    else
                    {
                        if (Time.time > _durationTimeStamp)
                        {
                            if (_moveBack)
                            {
                                _behaviour = Behaviour.MoveBack;

                                _moveVector = new Vector2(_startPos.x - _target.x, _startPos.y - _target.y).normalized;
                            }
                            else
                            {
                                _finished = true;
                                PauseManager.Instance.IsPausedInCutScene = false;
                            }
                        }
                    }

                    //Skipable
                    if (_player0Input.GetButtonDown("Menu") && PauseManager.Instance.IsPausedInCutScene)
                    {
                        if (_moveBack)
                        {
                            _behaviour = Behaviour.MoveBack;

                            _moveVector = new Vector2(_startPos.x - _camPoint.transform.localPosition.x, _startPos.y - _camPoint.transform.localPosition.y).normalized;
                        }
                        else
                        {
                            _finished = true;
                            PauseManager.Instance.IsPausedInCutScene = false;
                        }
                    }
                    break;
                case Behaviour.MoveBack:

                    var dist2 = Vector2.Distance(_startPos, _camPoint.transform.localPosition);

                    if (dist2 > 0.1f)
                    {
                        var moveValue = _moveVector * Time.deltaTime * _speed;
                        if (moveValue.magnitude > dist2)
                        {
                            moveValue = moveValue.normalized * dist2;
                        }

                        _camPoint.transform.localPosition += new Vector3(moveValue.x, moveValue.y, 0);

                    }
                    else
                    {
                        _finished = true;
                        // The final snap also restores the start's z, which the Vector2 distance
                        // check ignores.
                        _camPoint.transform.localPosition = _startPos;
                    }
                    break;

            }

        }
    }
}
