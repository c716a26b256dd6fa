/*
 * Runs a ground enemy that patrols back and forth and spits at the player when close. It decides
 * only while the controller reports it grounded. In Idle it calls Move to walk and turn at walls
 * or drops, and it switches to Attack when the player is in sight and range. In Attack it keeps
 * facing the player and requests SpitAttack until range or sight is lost.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class CrystalSlime : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private EntityController _entityController;
    [SerializeField] private BoxCollider2D _collider;

    [Header("Ray Stats")]
    [SerializeField] private float _rayVerticalLength;
    [SerializeField] private float _rayHorizontalLength;
    
    [Header("Stats")]
    [SerializeField] private float _attackRange;
    [SerializeField] private float _perceptionRange = 10f;

    private enum SlimeBehaviour
    {
        Idle,
        Attack,
    }

    private bool _moveRight = true;
    private AiHelperFunctions _aiHelper;
    private BoxCollider2D _entityCollider;
    private SlimeBehaviour _currentBehaviour;

    private bool _playerInAttackRange;
    private bool _isPlayerInSight;

    private GameObject _player;

    /// <summary>
    /// Health seen on the last grounded frame; any change counts as a hit.
    /// </summary>
    private int _lastHealth;

    private static System.Random rng = new System.Random();

    void Awake()
    {
        _player = GameObject.FindGameObjectWithTag("Player");
        
        if (!_entityController.IsMovingRight()) _moveRight = false;

        if (_aiHelper == null)
            _aiHelper = new AiHelperFunctions(_player, GetComponent<BoxCollider2D>().size);

        // Seeded from the current health so the first frame is not counted as a hit.
        _lastHealth = _entityController.Stats.Health;
    }

    // Update is called once per frame
    void Update()
    {
        // While airborne this component does nothing, so health lost in the air is noticed only on
        // the next grounded frame.
        if (_entityController.IsGrounded())
        {
            bool isHit = _lastHealth != _entityController.Stats.Health;
            _lastHealth = _entityController.Stats.Health;

            _playerInAttackRange = _aiHelper.GetPositionToPlayer(transform.position).magnitude < _attackRange;
            Vector3 firstPerceptionRay = transform.position;
            // Sight is tested from the slime's origin and from one collider height above it.
            Vector3 secondPerceptionRay = transform.position + new Vector3(0, _collider.size.y, 0);
            _isPlayerInSight = _aiHelper.IsPlayerInSight(_perceptionRange, firstPerceptionRay, secondPerceptionRay);

            switch (_currentBehaviour)
            {
                case SlimeBehaviour.Idle:
                    Move();
                    // Recomputed with a height limit so a player more than 1.5 above cannot
                    // trigger an attack from Idle. The Attack branch uses the value set before the switch,
                    // which has no height limit.
                    _playerInAttackRange = _aiHelper.GetPositionToPlayer(transform.position).magnitude < _attackRange && _player.transform.position.y < transform.position.y + 1.5f;
                    // Entering Attack needs the player in sight and range, plus either facing the
                    // player or a hit this frame, so a hit from behind still starts an attack.
                    if (_isPlayerInSight && _playerInAttackRange && (_aiHelper.IsLookingInPlayerDirection(_moveRight, transform.position) | isHit))
                    {
                        _currentBehaviour = SlimeBehaviour.Attack;
                        _entityController.StopMoving(true);
                    }
                        
                    
                    break;
                case SlimeBehaviour.Attack:
                    bool lookInRightDir = _aiHelper.IsLookingInPlayerDirection(_moveRight, transform.position);

                    // Leaves Attack as soon as range (without the height limit) or sight is lost,
                    // and returning skips the rest of this frame.
                    if ( !_playerInAttackRange || !_isPlayerInSight)
                    {
                        _currentBehaviour = SlimeBehaviour.Idle;
                        return;
                    }
                    
                    // Turning waits while the controller is in its Skill state; a ±0.01 move input
                    // applies the new facing with almost no motion.
                    if (!lookInRightDir && _entityController.GetCurrentState() != StateType.Skill)
                    {
                        _moveRight = !_moveRight;
                        _entityController.Move(_moveRight ? 0.01f : -0.01f);
                    }

                    // The attack is requested every frame that the controller is not already in
                    // its Skill state.
                    if (_playerInAttackRange && _entityController.GetCurrentState() != StateType.Skill)
                    {
                        _entityController.Attack<SpitAttack>();
                    }
                    break;
            }
        }
    }

    private void Move()
    {
        // Turns when the wall distance is below _rayHorizontalLength or the abysm value is above
        // _rayVerticalLength, then walks at full input in the current direction.
        bool wall = _aiHelper.CheckForWall(_moveRight, transform.position) < _rayHorizontalLength;

        bool abysm = _aiHelper.CheckForAbysm(_moveRight, transform.position) > _rayVerticalLength;

        if (wall | abysm)
        {
            _moveRight = !_moveRight;
        }

        _entityController.Move(_moveRight ? 1 : -1);
    }
}
