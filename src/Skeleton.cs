/*
 * Drives a ground enemy that patrols back and forth and switches to melee attacks when the player
 * is close. Update runs only while the entity is grounded and steps a two-state machine. Idle
 * walks and turns at walls or drops. Attack turns to face the player and requests attacks through
 * the EntityController. Facing is tracked locally in _moveRight and passed to AiHelperFunctions
 * for direction checks, so it must stay in step with the direction last given to Move.
 */
using System;
using UnityEngine;

public class Skeleton : MonoBehaviour
{
    #region EnumStuff
    private enum SkeletonBehaviour
    {
        Idle,
        Attack
    }
    #endregion

    #region SerializedFields
    [Header("References")]
    [SerializeField] private BoxCollider2D _collider;
    [SerializeField] private EntityController _entityController;

    [Header("RayStats")]
    [SerializeField] private float _rayVerticalLength = 1f;
    [SerializeField] private float _rayHorizontalLength = 0.4f;

    [Header("Stats")]
    [SerializeField] private float _attackRange = 2.5f;

    [Header("Time Stats")]
    [SerializeField] private float _waitTimeDuringIdle = 2f;
    [SerializeField, Range(0f,1f)] private float _waitTimeDuringIdleRandomness = 0.25f;
    [SerializeField] private float _moveTimeDuringIdle = 10f;
    [SerializeField, Range(0f, 1f)] private float _moveTimeDuringIdleRandomness = 0.25f;
    #endregion

    #region Fields
    private AiHelperFunctions _aiHelper;
    private float _nextNormalPhaseAt;

    private bool _moveRight = true;
    private bool _waiting = true;

    private bool _playerInAttackRange = false;
    private SkeletonBehaviour _currentBehaviour = SkeletonBehaviour.Idle;

    private GameObject _player;
    private static System.Random rng = new System.Random();

    /// <summary>
    /// Health seen on the previous grounded frame. Any difference from the current value counts as
    /// a hit, which lets the skeleton react to the player even when facing away.
    /// </summary>
    private int _lastHealth;

    #endregion

    #region UnityMethods
    void Awake()
    {
        _player = GameObject.FindGameObjectWithTag("Player");

        // Starts the local facing flag from the controller so direction checks match the entity
        // from the first frame.
        if (!_entityController.IsMovingRight())
        {
            _moveRight = false;
        }
        
        if (_aiHelper == null)
        {
            _aiHelper = new AiHelperFunctions(_player, GetComponent<BoxCollider2D>().size);
        }

        _lastHealth = _entityController.Stats.Health;
    }

    // Update is called once per frame
    void Update()
    {
        // While airborne nothing updates, including _lastHealth, so a hit taken mid-air is still
        // noticed on the first grounded frame.
        if (_entityController.IsGrounded())
        {
            bool hasBeenHit = _lastHealth == _entityController.Stats.Health ? false : true;
            _lastHealth = _entityController.Stats.Health;

            switch (_currentBehaviour)
            {
                case SkeletonBehaviour.Idle:
                    Idle();
                    // The player counts as in range only when closer than _attackRange and less
                    // than 1.5 units above the skeleton's position, so a player on a high ledge is
                    // ignored.
                    _playerInAttackRange = _aiHelper.GetPositionToPlayer(transform.position).magnitude < _attackRange && _player.transform.position.y < transform.position.y + 1.5f;
                    if (_playerInAttackRange && (_aiHelper.IsLookingInPlayerDirection(_moveRight, transform.position) || hasBeenHit))
                    {
                        _currentBehaviour = SkeletonBehaviour.Attack;
                        _entityController.StopMoving(true);
                    }

                    break;
                case SkeletonBehaviour.Attack:
                    _playerInAttackRange = _aiHelper.GetPositionToPlayer(transform.position).magnitude < _attackRange && _player.transform.position.y < transform.position.y + 1.5f;
                    bool isLookingTowardsPlayer = _aiHelper.IsLookingInPlayerDirection(_moveRight, transform.position);

                    if (!_playerInAttackRange)
                    {
                        _currentBehaviour = SkeletonBehaviour.Idle;
                        return;
                    }
                    else if (!isLookingTowardsPlayer && _entityController.GetCurrentState() != StateType.Attack)
                    {
                        // Facing away and not mid-attack: flip facing and send a tiny move, which
                        // turns the entity with almost no travel; the attack is then requested in
                        // the same frame.
                        _moveRight = !_moveRight;
                        _entityController.Move(_moveRight ? 0.01f : -0.01f);
                    }
                    else if(_entityController.GetCurrentState() == StateType.Attack)
                    {
                        // While an attack is playing, no new attack is requested and facing is
                        // left unchanged.
                        return;
                    }

                    if (_playerInAttackRange)
                    {
                        _entityController.Attack<NormalAttack>();
                    }
                    
                    break;
            }
        }
    }

    #endregion

    #region Methods

    private void Idle()
    {
        // A wall value below _rayHorizontalLength or an abysm value above _rayVerticalLength turns
        // the skeleton around before it moves this frame.
        bool wallDetected = _aiHelper.CheckForWall(_moveRight, transform.position) < _rayHorizontalLength;
        bool abysmDetected = _aiHelper.CheckForAbysm(_moveRight, transform.position) > _rayVerticalLength;
        
        if (wallDetected || abysmDetected)
        {
            _moveRight = !_moveRight;
        }

        _entityController.Move(_moveRight ? 1 : -1);
    }

    #endregion
}
