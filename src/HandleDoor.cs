/*
 * Moves a door between two local positions and keeps its state as a lever in the Serializer, where
 * true means closed. Awake either records the inspector's starting state for a lever seen for the
 * first time, or snaps the door to the end position that matches the saved state. Each accepted
 * Trigger message calls Execute, which flips the saved state, plays the sound and sets a unit
 * direction toward the other end. Update then slides the door along that direction until it passes
 * the target and snaps it onto it.
 */
using UnityEngine;
using FMODUnity;

/// <summary>
/// This class is used to handle the opening and the closing of a door
/// It may be that this door opens or closes on trigger depending on its preset state
/// The state of the door is represented by the saved lever state
/// </summary>
public class HandleDoor : MonoBehaviour, ITriggerable
{
    private enum Direction
    {
        //horizontal opening
        Horizontal,
        //vertical openeing
        Vertical
    }

    /// <summary>
    /// Selects which axis Update compares to decide that the door has reached its end position.
    /// </summary>
    [SerializeField]
    private Direction _direction = Direction.Vertical;
    [SerializeField]
    private string _leverId;
    [SerializeField]
    private Vector2 _endPosOpened;
    [SerializeField]
    private Vector2 _endPosClosed;
    /// <summary>
    /// Speed is in units per second along the normalized move vector, so a speed of 2 over a 3-unit
    /// path takes about 1.5 seconds.
    /// </summary>
    [SerializeField]
    private float _speed;
    /// <summary>
    /// This starting state is used only the first time the lever is recorded; after that the saved
    /// lever state wins.
    /// </summary>
    [SerializeField]
    private bool _closed;
    [SerializeField]
    [EventRef] private string _openChestSound;

    private bool _triggered = false;
    /// <summary>
    /// Holds the state from before the latest toggle, so during a move true means the door is
    /// opening and false means it is closing.
    /// </summary>
    private bool _isClosed;
    private Vector3 _moveVector;
    private bool _hasAlreadyBeenTriggered = false;
    private void Awake()
    {
        //if the door wasnt serialized before
        Serializer serializer = Serializer.Instance;
        // On the first load the door keeps its placed scene position, and only the inspector state
        // is saved.
        if (!serializer.LeverExistsAlready(_leverId))
        {
            serializer.LoadLeverIfNotExists(_leverId);
            _isClosed = _closed;
            serializer.LeverChanged(_leverId, _isClosed);
            return;
        }

        //if the door is already serialized
        _isClosed = serializer.GetLeverState(_leverId);

        //take initial opened/closed state according to the current state of the door
        switch (_direction)
        {
            case Direction.Horizontal:
                if (_isClosed)
                {
                    transform.localPosition = _endPosClosed;
                }
                else
                {
                    transform.localPosition = _endPosOpened;
                }
                break;
            case Direction.Vertical:
                if (_isClosed)
                {
                    transform.localPosition = _endPosClosed;
                }
                else
                {
                    transform.localPosition = _endPosOpened;
                }
                break;
        }

    }

    private void Update()
    {
        if (_triggered)
        {
            switch (_direction)
            {
                case Direction.Horizontal:
                    // The end checks assume horizontal doors open toward smaller x and close
                    // toward larger x. The door moves until it crosses the target coordinate and
                    // is then snapped onto it, which ends the move.
                    if (_isClosed)
                    {
                        if (transform.localPosition.x > _endPosOpened.x)
                        {
                            transform.localPosition += _moveVector * Time.deltaTime * _speed;
                        }
                        else
                        {
                            transform.localPosition = _endPosOpened;
                            _triggered = false;
                        }
                    }
                    else
                    {
                        if (transform.localPosition.x < _endPosClosed.x)
                        {
                            transform.localPosition += _moveVector * Time.deltaTime * _speed;
                        }
                        else
                        {
                            transform.localPosition = _endPosClosed;
                            _triggered = false;
                        }
                    }
                    break;
                case Direction.Vertical:
                    // Vertical doors open upward and close downward, and only y is checked.
                    if (_isClosed)
                    {
                        if (transform.localPosition.y < _endPosOpened.y)
                        {
                            transform.localPosition += _moveVector * Time.deltaTime * _speed;
                        }
                        else
                        {
                            transform.localPosition = _endPosOpened;
                            _triggered = false;
                        }
                    }
                    else
                    {
                        if (transform.localPosition.y > _endPosClosed.y)
                        {
                            transform.localPosition += _moveVector * Time.deltaTime * _speed;
                        }
                        else
                        {
                            transform.localPosition = _endPosClosed;
                            _triggered = false;
                        }
                    }
                    break;
            }
        }
    }

    //ITriggerable
    public bool HasAlreadyBeenTriggered()
    {
        return _hasAlreadyBeenTriggered;
    }

    public void SetHasAlreadyBeenTriggeredState(bool value)
    {
        // Trigger never sets the flag, so doors stay reusable.
        _hasAlreadyBeenTriggered = value;
    }

    public void Trigger(string message = "")
    {
        // All three messages toggle the door, and any other message is ignored.
        switch (message)
        {
            case "execute":
                Execute();
                break;
            case "awake":
                Execute();
                break;
            case "increment":
                Execute();
                break;
            default:
                break;
        }
    }
    //ITriggerable Ende

    /// <summary>
    /// behaviour of the door
    /// </summary>
    private void Execute()
    {
        // The state is read fresh from the Serializer and its inverse saved at once, so the saved
        // state already shows the target while the door is still moving.
        _isClosed = Serializer.Instance.GetLeverState(_leverId);
        Serializer.Instance.LeverChanged(_leverId, !_isClosed);
        RuntimeManager.PlayOneShotAttached(_openChestSound, gameObject);

        switch (_direction)
        {
            case Direction.Horizontal:
                if (_isClosed)
                {
                    // The direction is normalized so that _speed alone sets the pace; for example,
                    // from (0,0) to an open end at (0,3) it is (0,1).
                    _moveVector = new Vector3(_endPosOpened.x - transform.localPosition.x, _endPosOpened.y - transform.localPosition.y, 0).normalized;
                }
                else
                {
                    _moveVector = new Vector3(_endPosClosed.x - transform.localPosition.x, _endPosClosed.y - transform.localPosition.y, 0).normalized;
                }
                break;
            case Direction.Vertical:
                if (_isClosed)
                {
                    _moveVector = new Vector3(_endPosOpened.x - transform.localPosition.x, _endPosOpened.y - transform.localPosition.y, 0).normalized;
                }
                else
                {
                    _moveVector = new Vector3(_endPosClosed.x - transform.localPosition.x, _endPosClosed.y - transform.localPosition.y, 0).normalized;
                }
                break;
        }
        // Setting this last starts the slide on the next Update. A toggle during a move recomputes
        // the direction from the current position.
        _triggered = true;
    }
}
