using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A dropped pickup: it glides out from its spawn point, waits, then homes in on the player once
/// the player walks away from the spawn point.
/// </summary>
public class Heart : MonoBehaviour
{
    [SerializeField]
    private string _keywordToreplace = "#amount";

    [SerializeField]
    private List<DialogCommandConatiner> _dialogCommands = new List<DialogCommandConatiner>();

    [SerializeField]
    private List<DialogSentence> _customDialogCommands = new List<DialogSentence>();

    [SerializeField]
    public float _speed = 1.0f;

    [SerializeField]
    private float _moveX = 2.0f;
    [SerializeField]
    private float _moveY = 1.0f;

    [SerializeField]
    private float _distanceWhenFollowPlayer = 10.0f;

    [SerializeField]
    private float _followPlayerSpeed = 10.0f;

    private int _hp;
    private Drop _drop;
    public Animator Anim;

    private GameObject _player;
    private EntityController _entityController;

    private bool _animationFinished = false;
    private bool _moveRight = false;

    private bool _startFollowing = false;

    /// <summary>
    /// the time when the drop started following the player
    /// </summary>
    private float _followStartTime;

    /// <summary>
    /// the time when the drop spawned and the intro animation started
    /// </summary>
    private float _startTime;

    /// <summary>
    /// journey length means the distance between start and end point which the drop will play during the intro animation
    /// </summary>
    private float _journeyLength;

    /// <summary>
    /// The drop will stop at this point at the end of the intro animation
    /// </summary>
    private Vector2 _endPos;
    
    /// <summary>
    /// The drop will start at this point of the intro animation
    /// </summary>
    private Vector2 _startPos;

    [SerializeField, FMODUnity.EventRef]
    private string _spawnHeartSound;

    [SerializeField, FMODUnity.EventRef]
    private string _collectHeartSound;

    public void SetHpAmount(int amount)
    {
        _hp = amount;
    }

    public void SetDropType(Drop drop)
    {
        _drop = drop;
    }

    private void Awake()
    {
        // Requires an object tagged Player in the scene at spawn; otherwise GetComponent throws.
        _player = GameObject.FindGameObjectWithTag("Player");
        _entityController = _player.GetComponent<EntityController>();

        _moveRight = _entityController.IsMovingRight();

        if (!_moveRight)
        {
            // The pop-out goes in the player's facing direction, e.g. moveX 2 becomes -2 when the
            // player faces left.
            _moveX *= -1.0f;
        }

        _startTime = Time.time;
        _endPos = new Vector2(transform.position.x + _moveX, transform.position.y + _moveY);
        _startPos = transform.position;
        _journeyLength = Vector2.Distance(_startPos, _endPos);

        FMODUnity.RuntimeManager.PlayOneShotAttached(_spawnHeartSound, this.gameObject);
    }

    private void Update()
    {
        if (_animationFinished == false)
        {
            // smooth move animation
            float distCovered = (Time.time - _startTime) * _speed;
            // Lerp fraction grows with elapsed time: with speed 1 and journey length about 2.24
            // (from 2 by 1), the end point is reached after about 2.24 seconds. A zero-length
            // journey divides by zero.
            float fractionOfJourney = distCovered / _journeyLength;

            // Set our position as a fraction of the distance between the markers.
            transform.position = Vector2.Lerp(_startPos, _endPos, fractionOfJourney);

            // Lerp clamps at the end point, so this threshold is always eventually met.
            if (Vector2.Distance(transform.position, _endPos) < 0.1f)
            {
                // Intro animation finished
                _animationFinished = true;
            }
        }
        else
        {
            // Check if we should start following the player
            if (Vector2.Distance(_startPos, _player.transform.position) > _distanceWhenFollowPlayer && _startFollowing == false)
            {
                _startFollowing = true;
                _followStartTime = Time.time;
            }

            // The heart should follow the player
            if (_startFollowing)
            {
                transform.position = Vector3.MoveTowards(transform.position, _player.transform.position, _followPlayerSpeed * Time.deltaTime);
            }
        }
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        // Collection is blocked during the pop-out so the heart is not picked up at the player's
        // feet the instant it spawns.
        if (_animationFinished == false)
        {
            return;
        }

        // Player collected hp heart
        if (collision.CompareTag("Player"))
        {
            FMODUnity.RuntimeManager.PlayOneShotAttached(_collectHeartSound, this.gameObject);

            switch (_drop)
            {
                case Drop.Heart:
                    EntityController entityController = collision.gameObject.GetComponent<EntityController>();
                    entityController.ReceiveHp(_hp);
                    break;
                case Drop.HeartPiece:
                    // Send event
                    if (_dialogCommands.Count > 0 || _customDialogCommands.Count > 0)
                    {
                        RegisterCommands();
                    }
                    EntityController entityControllerHp = collision.gameObject.GetComponent<EntityController>();
                    entityControllerHp.ReceiveHeartPiece(1);
                    break;
            }

            // Deactivating ends further trigger calls, so each heart is collected once; an
            // unhandled Drop value still hides it without any effect.
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Builds and registers the dialog for a heart piece. It runs before ReceiveHeartPiece, so the
    /// piece count read here does not yet include this piece.
    /// </summary>
    private void RegisterCommands()
    {
        if (_player == null)
        {
            Debug.Log("No Player found!");
            return;
        }

        EventManager eventManager = EventManager.Instance;

        // Subscribe existing commands
        foreach (DialogCommandConatiner item in _dialogCommands)
        {
            eventManager.RegisterDialogCommand(item.MissionId, item.MissionType, _player);
        }

        // Subscribe custom command
        if (_customDialogCommands.Count == 0)
        {
            return;
        }

        // Update command
        EntityController entityController = _player.GetComponent<EntityController>();
        // With fewer than 3 pieces the last custom sentence is dropped; this permanently changes
        // the serialized list for this instance.
        if (entityController.GetCurrentHeartPieceAmount() < 3)
        {
            _customDialogCommands.RemoveAt(_customDialogCommands.Count-1);
        }

        foreach (DialogSentence item in _customDialogCommands)
        {
            string updatedText = item.Text;
            if (updatedText.Contains(_keywordToreplace))
            {
                // Plus one stands for the piece being collected now, e.g. 2 stored pieces show as
                // 3.
                int amount = entityController.GetCurrentHeartPieceAmount() + 1;
                updatedText = updatedText.Replace(_keywordToreplace, amount.ToString());
                // The replacement is written back into the sentence objects themselves, so the
                // keyword is gone for any later reuse of them.
                item.Text = updatedText;
            }
        }

        DialogContainer dialog = new DialogContainer
        {
            Sentences = _customDialogCommands
        };

        eventManager.RegisterCustomDialogCommand(dialog, _player);
    }
}
