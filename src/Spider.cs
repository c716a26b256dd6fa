/*
 * Drives a hanging enemy that bobs up and down on a drawn thread, spits at a player below it and
 * retreats upward when hit or touched. Idle alternates downward and upward legs of random length
 * with short randomized pauses. Attack keeps requesting SpitAttack while the player stays in the
 * cone below and in sight. Escape flies back to the starting height. Each leg ends by flipping
 * _downCommand, clearing _initCommand so the next leg picks a new length, and setting the wait
 * stamp for the next leg.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Spider : MonoBehaviour
{
    #region EnumStuff
    private enum SpiderBehaviour
    {
        Idle,
        Attack,
        Escape
    }
    #endregion

    #region SerializedFields
    [Header("References")]
    [SerializeField] private BoxCollider2D _collider;
    [SerializeField] private EntityController _entityController;

    [Header("MoveStats")]
    [SerializeField] private float _attackRange = 10f;
    [SerializeField] private float _moveDownSpeed = 5f;
    [SerializeField] private float _moveUpSpeed = 8f;
    [SerializeField] private float _escapeSpeed = 8f;

    [Header("TimeStats")]
    [SerializeField] private float _waitUntilMoveDown = 2f;
    [SerializeField] private float _waitUntilMoveUp = 2f;

    [Header("RayStats")]
    [SerializeField] private float _rayVertical = 1f;

    [Header("OtherStats")]
    [SerializeField] private float _lineWidth = 0.05f;
    [SerializeField] private float _detectionAngle = 20f;
    [SerializeField] private float _randomMoveMin = 2f;
    [SerializeField] private float _randomMoveMax = 10f;
    [SerializeField] private float _perceptionRange = 10f;
    #endregion

    #region Fields    

    //Random
    private static System.Random rng = new System.Random();

    /// <summary>
    /// MoveDown clears this at the end of a descent; MoveUp and the end of Escape set it again.
    /// </summary>
    private bool _downCommand = true;

    private SpiderBehaviour _currentBehaviour = SpiderBehaviour.Idle;

    /// <summary>
    /// Height ceiling for the patrol: MoveUp never climbs past it and Escape climbs back to it.
    /// </summary>
    private Vector2 _startPosition;
    private Vector2 _tailPosition;

    //Command fields
    private bool _initCommand;
    private float _waitUntilMoveDownTimeStamp;
    private float _waitUntilMoveUpTimeStamp;

    private GameObject _player;

    private LineRenderer _lineRenderer;
    private AiHelperFunctions _aiHelper;

    //Predefinitions
    private float _moveDistance;
    private float _currentPosY;

    private List<Vector2> _storedLinePoints = new();

    #endregion

    #region UnityMethods

    private void Awake()
    {
        _lineRenderer = GetComponent<LineRenderer>();

        _player = GameObject.FindGameObjectWithTag("Player");

        if (_aiHelper == null)
        {
            _aiHelper = new AiHelperFunctions(_player, _collider.size);
        }

        _startPosition = transform.position;
        // Fixed anchor 2 units above the spawn point; Update moves point 1 each frame to the same
        // offset above the spider, so the thread spans anchor to spider.
        _tailPosition = new Vector2(transform.position.x, transform.position.y + 2f);
        _lineRenderer.SetPosition(0, _tailPosition);
        _lineRenderer.startWidth = _lineWidth;
        _lineRenderer.endWidth = _lineWidth;
    }

    private void Update()
    {
        _lineRenderer.SetPosition(1, new Vector2(transform.position.x, transform.position.y + 2f));//Making sure that the endpoint of the line is connected to spider!

        switch (_currentBehaviour)
        {
            case SpiderBehaviour.Idle:
                Idle();
                if (IsPlayerInRange())
                {
                    _currentBehaviour = SpiderBehaviour.Attack;
                    _entityController.StopMoving(true);
                }
                break;

            case SpiderBehaviour.Attack:

                Vector3 footPosition = transform.position;
                Vector3 headPosition = transform.position + new Vector3(0f, _collider.size.y, 0f);

                bool playerInSight = _aiHelper.IsPlayerInSight(_perceptionRange, footPosition, headPosition);

                // Any failed check, including an ongoing Skill state, sends the spider back to
                // Idle, where the unfinished leg resumes.
                if (IsPlayerInRange() && !(_entityController.GetCurrentState() == StateType.Skill) && playerInSight)
                {
                    _entityController.Attack<SpitAttack>();
                }
                else
                {
                    _currentBehaviour = SpiderBehaviour.Idle;
                }
                
                break;
            case SpiderBehaviour.Escape:

                if (transform.position.y < _startPosition.y)
                {
                    _entityController.Fly(Vector2.up, _escapeSpeed);
                }
                else
                {
                    _entityController.StopMoving(true);
                    _downCommand = true;

                    _initCommand = false;
                    _currentBehaviour = SpiderBehaviour.Idle;

                    // NextDouble is in [0, 1), so the pause before the next descent is
                    // _waitUntilMoveDown plus 0 to 0.25 seconds, e.g. 2 to 2.25 seconds with the
                    // defaults.
                    float randomWaitTime = ((float)rng.NextDouble()) / 4f;
                    _waitUntilMoveDownTimeStamp = Time.time + _waitUntilMoveDown + randomWaitTime;

                }
                break;
        }

        // Checked after the switch, so a Hit state overrides whatever behaviour ran this frame.
        if (_currentBehaviour != SpiderBehaviour.Escape && _entityController.GetCurrentState() == StateType.Hit)
            _currentBehaviour = SpiderBehaviour.Escape;
    }

    #endregion

    #region Methods

    private void MoveDown(float distance, bool wait = true)
    {
        if (Time.time < _waitUntilMoveDownTimeStamp && wait)
            return;

        bool collisionDetected = _aiHelper.CheckForTerrain(transform.position, Vector2.down * _rayVertical, out RaycastHit2D _, true);

        // Descent stops at terrain found within _rayVertical below, or once y reaches the target.
        // Starting at y 5 with a leg of 3, it stops at y 2 or earlier.
        if (!collisionDetected && transform.position.y > distance)
        {
            _entityController.Fly(Vector2.down, _moveDownSpeed);
        }
        else
        {
            _entityController.StopMoving(true);
            _downCommand = false;

            _initCommand = false;

            float randomWaitTime = ((float)rng.NextDouble()) / 4f;
            _waitUntilMoveUpTimeStamp = Time.time + _waitUntilMoveUp + randomWaitTime;
        }
    }

    private void MoveUp(float distance, bool wait = true)
    {
        if (Time.time < _waitUntilMoveUpTimeStamp && wait)
            return;

        // Ascent stops at the target or the start height, whichever comes first, so the spider
        // never rises above its spawn.
        if (transform.position.y < _startPosition.y && transform.position.y < distance)
        {
            _entityController.Fly(Vector2.up, _moveUpSpeed);
        }
        else
        {
            _entityController.StopMoving(true);
            _downCommand = true;

            _initCommand = false;

            float randomWaitTime = ((float)rng.NextDouble()) / 4f;
            _waitUntilMoveDownTimeStamp = Time.time + _waitUntilMoveDown + randomWaitTime;
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player") && _currentBehaviour != SpiderBehaviour.Escape)
        {
            _currentBehaviour = SpiderBehaviour.Escape;
        }
    }

    private void Idle()
    {
        if (!_initCommand)
        {
            _initCommand = true;
            // _currentPosY fixes where the leg began, so the target does not drift as the spider
            // moves.
            _moveDistance = UnityEngine.Random.Range(_randomMoveMin, _randomMoveMax);
            _currentPosY = transform.position.y;
        }

        if (_downCommand)
        {
            MoveDown(_currentPosY - _moveDistance);
        }
        else
        {
            MoveUp(_currentPosY + _moveDistance);
        }
    }

    private bool IsPlayerInRange()
    {
        // Rotating Vector3.down by +angle around z tilts it toward +x, so positive yields the
        // right border and negative the left.
        Quaternion positive = Quaternion.AngleAxis(_detectionAngle, Vector3.forward);
        Quaternion negative = Quaternion.AngleAxis(-_detectionAngle, Vector3.forward);

        Debug.DrawRay(transform.position, positive * Vector3.down * _attackRange, Color.red);
        Debug.DrawRay(transform.position, negative * Vector3.down * _attackRange, Color.red);

        Vector3 leftBorder = transform.position + negative * Vector3.down * _attackRange;
        Vector3 rightBorder = transform.position + positive * Vector3.down * _attackRange;

        Debug.DrawLine(leftBorder, rightBorder, Color.black);

        bool playerInHorizontalRange = _player.transform.position.x > leftBorder.x && _player.transform.position.x < rightBorder.x;
        // With _attackRange 10 and _detectionAngle 20, the borders sit about 3.42 units to each
        // side and 9.40 units below. The player must be between them, at least 1.5 units above
        // their height and more than 2 units below the spider.
        bool playerInVerticalRange = (_player.transform.position.y) - 1.5f >= leftBorder.y && _player.transform.position.y < transform.position.y - 2;

        return playerInHorizontalRange && playerInVerticalRange;
    }

    #endregion
}
