/*
 * Moves a camera point a fixed distance along one axis, holds it there, then brings it back to
 * where it started. This happens as one step, driven by repeated UpdateCommand calls until
 * FinsihedCommand reports true. The constructor fixes the start position and picks the direction
 * from the sign of the move value. The first update only halts the entity; later updates run a
 * MoveTo phase (move, then wait) and then a MoveBack phase, moving speed units per second scaled
 * by frame time.
 */
using UnityEngine;

public class CameraPointCommand : ICommand
{
    private float _moveValue;
    private float _speed;
    private float _duration;
    private GameObject _camPoint;
    private bool _finished;
    private CamPointDirection _direction = CamPointDirection.Vertical;
    private Vector3 _moveVector;
    private bool _initialized;
    private float _durationTimeStamp;
    private EntityController _entityController;
    private Behaviour _behaviour;
    /// <summary>
    /// _finishedMove marks the end of the outward trip and the start of the hold, while _finished
    /// is set only when the return trip ends.
    /// </summary>
    private bool _finishedMove;

    /// <summary>
    /// MoveTo is the first member and therefore the default, so every command begins with the
    /// outward trip.
    /// </summary>
    private enum Behaviour
    {
        MoveTo,
        MoveBack
    }

    private Vector3 _startPos = Vector3.zero;

    public CameraPointCommand(float speed, float moveValue, CamPointDirection direction, float timeTillMoveBack, GameObject camPoint, GameObject entity)
    {
        this._moveValue = moveValue;
        this._speed = speed;
        this._duration = timeTillMoveBack;
        this._camPoint = camPoint;
        this._direction = direction;
        // The start position is read when the command is built, not when it first runs, so the
        // return trip ends where the point was at construction.
        _startPos = _camPoint.transform.localPosition;
        this._entityController = entity.GetComponent<EntityController>();

        // The sign of moveValue picks the unit direction: Horizontal with -2 gives Vector3.left,
        // and Vertical with 3 gives Vector3.up. The distance per frame comes from speed, not from
        // moveValue.
        switch (_direction)
        {
            case CamPointDirection.Horizontal:
                if (_moveValue > 0.0f)
                {
                    _moveVector = Vector3.right;
                }
                else if (_moveValue < 0.0f)
                {
                    _moveVector = Vector3.left;
                }
                break;
            case CamPointDirection.Vertical:
                if (_moveValue > 0.0f)
                {
                    _moveVector = Vector3.up;
                }
                else if (_moveValue < 0.0f)
                {
                    _moveVector = Vector3.down;
                }
                break;
        }
    }
    public bool FinsihedCommand()
    {
        return _finished;
    }

    public void UpdateCommand()
    {
        // The first call only halts the entity and moves nothing, so camera motion begins on the
        // second update.
        if (!_initialized)
        {
            _initialized = true;
            this._entityController.StopMoving(false);
        }
        else
        {
            switch (_behaviour)
            {
                case Behaviour.MoveTo:
                    if (!_finishedMove)
                    {
                        switch (_direction)
                        {
                            case CamPointDirection.Horizontal:

                                if (_moveValue > 0.0f)
                                {
                                    // Steps toward startPos.x + moveValue until the point reaches
                                    // or passes it. The last step is not clamped, so the point can
                                    // overshoot by up to one frame's step. On arrival the vector
                                    // is reversed for the return and the hold deadline is set to
                                    // now plus the duration.
                                    if (_startPos.x + _moveValue > _camPoint.transform.localPosition.x)
                                    {

                                        _camPoint.transform.localPosition += _moveVector * Time.deltaTime * _speed;
                                    }
                                    else
                                    {
                                        _finishedMove = true;
                                        _durationTimeStamp = Time.time + _duration;
                                        _moveVector = Vector3.left;
                                    }
                                }
                                else if (_moveValue < 0.0f)
                                {
                                    if (_startPos.x + _moveValue < _camPoint.transform.localPosition.x)
                                    {

                                        _camPoint.transform.localPosition += _moveVector * Time.deltaTime * _speed;
                                    }
                                    else
                                    {
                                        _finishedMove = true;
                                        _durationTimeStamp = Time.time + _duration;
                                        _moveVector = Vector3.right;
                                    }
                                }
                                break;
                            case CamPointDirection.Vertical:
                                // The same rule applies on the y axis. Example: speed 2 and
                                // moveValue 3 from y = 0 move 2 units a second and arrive after
                                // about 1.5 seconds, at 3 or slightly beyond.
                                if (_moveValue > 0.0f)
                                {
                                    if (_startPos.y + _moveValue > _camPoint.transform.localPosition.y)
                                    {

                                        _camPoint.transform.localPosition += _moveVector * Time.deltaTime * _speed;
                                    }
                                    else
                                    {
                                        _finishedMove = true;
                                        _durationTimeStamp = Time.time + _duration;
                                        _moveVector = Vector3.down;
                                    }
                                }
                                else if (_moveValue < 0.0f)
                                {
                                    if (_startPos.y + _moveValue < _camPoint.transform.localPosition.y)
                                    {

                                        _camPoint.transform.localPosition += _moveVector * Time.deltaTime * _speed;
                                    }
                                    else
                                    {
                                        _finishedMove = true;
                                        _durationTimeStamp = Time.time + _duration;
                                        _moveVector = Vector3.up;
                                    }
                                }
                                break;
                        }
                    }
                    else
                    {
                        // The hold is checked only on later calls; once Time.time passes the
                        // deadline, the next call begins the return trip.
                        if (Time.time > _durationTimeStamp)
                        {
                            _behaviour = Behaviour.MoveBack;
                        }
                    }

                    break;
                case Behaviour.MoveBack:
                    // The return moves with the reversed vector until the point reaches or passes
                    // the start on the moved axis. It then snaps exactly to the start position,
                    // which removes any overshoot, and marks the command finished.
                    switch (_direction)
                    {
                        case CamPointDirection.Horizontal:

                            if (_moveValue > 0.0f)
                            {
                                if (_startPos.x < _camPoint.transform.localPosition.x)
                                {

                                    _camPoint.transform.localPosition += _moveVector * Time.deltaTime * _speed;
                                }
                                else
                                {
                                    _finished = true;
                                    _camPoint.transform.localPosition = _startPos;
                                }
                            }
                            else if (_moveValue < 0.0f)
                            {
                                if (_startPos.x > _camPoint.transform.localPosition.x)
                                {

                                    _camPoint.transform.localPosition += _moveVector * Time.deltaTime * _speed;
                                }
                                else
                                {
                                    _finished = true;
                                    _camPoint.transform.localPosition = _startPos;
                                }
                            }
                            break;
                        case CamPointDirection.Vertical:
                            if (_moveValue > 0.0f)
                            {
                                if (_startPos.y < _camPoint.transform.localPosition.y)
                                {

                                    _camPoint.transform.localPosition += _moveVector * Time.deltaTime * _speed;
                                }
                                else
                                {
                                    _finished = true;
                                    _camPoint.transform.localPosition = _startPos;
                                }
                            }
                            else if (_moveValue < 0.0f)
                            {
                                if (_startPos.y > _camPoint.transform.localPosition.y)
                                {

                                    _camPoint.transform.localPosition += _moveVector * Time.deltaTime * _speed;

                                }
                                else
                                {
                                    _finished = true;
                                    _camPoint.transform.localPosition = _startPos;
                                }
                            }
                            break;
                    }
                    break;

            }

        }
    }
}
