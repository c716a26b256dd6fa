/*
 * Slides a door-like object to _endPos when triggered, and saves the lever as changed so the door
 * starts open after a reload. Trigger counts "increment" messages up to _valueToReach, and any
 * other message runs Execute at once. Execute saves the state, plays the sound, works out a unit
 * direction toward _endPos and starts Update moving the object. Awake registers the lever id and,
 * if it is already set, places the object at _endPos straight away.
 */
using FMODUnity;
using UnityEngine;

public class OpenDoorLever : MonoBehaviour, ITriggerable
{
    private enum Direction
    {
        Up,
        Down,
        Right,
        Left
    }

    [SerializeField] private string _leverId;

    [SerializeField] private Vector2 _endPos;
    [SerializeField] private float _speed;

    [SerializeField] private Direction _direction;
    [SerializeField] private int _valueToReach = 1;

    [SerializeField] [EventRef] private string _openChestSound;

    private bool _triggered;
    private Vector3 _moveVector;

    private int _currentValue;
    private bool _hasAlreadyBeenTriggered;

    public void Trigger(string message)
    {
        switch (message)
        {
            case "increment":
                _currentValue++;
                // Execute runs only on the exact count. With _valueToReach 3, the third increment
                // opens the door and a fourth does nothing more.
                if (_currentValue == _valueToReach) Execute();
                break;
            default:
                Execute();
                break;
        }
    }

    private void Execute()
    {
        Serializer.Instance.LeverChanged(_leverId, true);
        _hasAlreadyBeenTriggered = true;
        RuntimeManager.PlayOneShotAttached(_openChestSound, gameObject);
        
        // The direction is normalized, so _speed alone sets the units per second. For example, a
        // start of (0,0) and an end of (0,4) give (0,1).
        _moveVector = new Vector3(_endPos.x - transform.localPosition.x, _endPos.y - transform.localPosition.y, 0).normalized;
        _triggered = true;
    }

    private void Update()
    {
        if (!_triggered) return;

        // _direction only picks which coordinate is compared with _endPos, so it has to match the
        // way the object really moves, or the stop test passes at once or never. Movement stops
        // only after the comparison fails, so the object can pass _endPos by up to one frame's
        // step.
        switch (_direction)
        {
            case Direction.Up:
                if (transform.localPosition.y < _endPos.y)
                {
                    transform.localPosition += _moveVector * Time.deltaTime * _speed;
                }
                else
                {
                    _triggered = false;
                }
                break;
            case Direction.Down:
                if(transform.localPosition.y > _endPos.y)
                {
                    transform.localPosition += _moveVector * Time.deltaTime * _speed;
                }
                else
                {
                    _triggered = false;
                }
                break;

            case Direction.Right:
                if (transform.localPosition.x < _endPos.x)
                {
                    transform.localPosition += _moveVector * Time.deltaTime * _speed;
                }
                else
                {
                    _triggered = false;
                }
                break;
            case Direction.Left:
                if (transform.localPosition.x > _endPos.x)
                {
                    transform.localPosition += _moveVector * Time.deltaTime * _speed;
                }
                else
                {
                    _triggered = false;
                }
                break;
        }
    }

    public bool HasAlreadyBeenTriggered()
    {
        return _hasAlreadyBeenTriggered;
    }

    public void SetHasAlreadyBeenTriggeredState(bool value)
    {
        _hasAlreadyBeenTriggered = value;
    }

    private void Awake()
    {
        _hasAlreadyBeenTriggered = false;
        Serializer.Instance.LoadLeverIfNotExists(_leverId);

        // A saved true state snaps the object to the end without the sound or the slide, and sets
        // the flag for HasAlreadyBeenTriggered.
        if (Serializer.Instance.GetLeverState(_leverId))
        {
            _hasAlreadyBeenTriggered = true;
            transform.localPosition = _endPos;
        }
    }
}
