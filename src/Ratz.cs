/*
 * Runs a small ground enemy that patrols, chases or flees depending on whether it sees the player
 * and whether it was just hit. Each frame Update perceives the player in GatherInformation and
 * picks one of three behaviours in SwitchBehaviour. It tries a close or jump attack when the
 * player is seen and it stands on ground. Otherwise it moves, unless the controller is already
 * attacking. Move uses wall and abyss probes from AiHelperFunctions both to turn around and,
 * through JumpIfNecessary, to jump up steps or across gaps. OnValidate draws the same probe
 * geometry in the editor so the tuning values can be checked visually.
 */
using UnityEngine;

public class Ratz : MonoBehaviour
{
    [Header("References")]
    [SerializeField] EntityController _entityController;
    [SerializeField] BoxCollider2D _collider;
    [SerializeField] SpriteRenderer _spriteRenderer;

    [Header("Movement")]
    [SerializeField] float _jumpStartDistanceToWall = 2.5f;
    [SerializeField] float _jumpGapDistance = 4.2f;
    /// <summary>
    /// Caps how tall a step the entity will jump and how deep a drop it accepts before turning; 0.1
    /// is added as tolerance where it is used.
    /// </summary>
    [SerializeField] float _maxTileHeightToJump = 2;
    [SerializeField] float _wallDistToTurn = 0.4f;
    [SerializeField] float _waitTimeDuringIdle = 2f;
    [SerializeField][Range(0, 1)] float _waitTimeDuringIdleRandomness = 0.25f;
    [SerializeField] float _moveTimeDuringIdle = 10f;
    [SerializeField][Range(0, 1)] float _moveTimeDuringIdleRandomness = 0.25f;

    /// <summary>
    /// Chasing continues for this many seconds after the player was last seen.
    /// </summary>
    [SerializeField] float _followTimeAfterPlayerEscaped = 5;
    [SerializeField] float _runFromPlayerTime = 5;

    [Header("Attack and Skills")]
    [SerializeField] float _jumpAttackRange = 4;
    [SerializeField] float _jumpAttackHeight = 1.9f;
    [SerializeField] float _attackRange = 1.5f;

    [Header("Perception")]
    [SerializeField] float _perceptionRangeFront = 10;
    /// <summary>
    /// The perception range is used when the entity faces away from the player, and the front range
    /// when it faces the player.
    /// </summary>
    [SerializeField] float _perceptionRangeBack = 5;

    [Header("Debug")]
    [SerializeField] float _visibleTimeOnChange = 0.5f;
    bool _grounded = true;
    bool _moveRight = true;

    AiHelperFunctions _aiHelper;
    /// <summary>
    /// Last frame's controller state, used to notice the single frame on which the Hit state
    /// begins.
    /// </summary>
    StateType _previousState;
    /// <summary>
    /// Target height at which an ongoing jump is released; float.MaxValue means the jump is never
    /// cut short.
    /// </summary>
    float _wantToJumpHeight;

    public enum RatzBehaviour { Normal, ChasingPlayer, RunFromPlayer }
    RatzBehaviour _currentBehaviour;

    float _behaviourStartedAt;
    static System.Random rng = new System.Random();

    bool _playerDetected = false;
    /// <summary>
    /// float.MinValue makes the time-since-seen check count as a long time ago until the player is
    /// first seen.
    /// </summary>
    float _playerLastPerceptedTimeStamp = float.MinValue;

    /// <summary>
    /// Time at which the idle patrol switches between waiting and moving; it starts at 0, so the
    /// first Normal frame starts a move phase.
    /// </summary>
    float _nextNormalPhaseAt;
    bool _waiting = true;

    private void Awake()
    {
        // Note: Not ideal, there could be lots of childs
        _spriteRenderer = gameObject.GetComponentInChildren<SpriteRenderer>();

        if (!_entityController.IsMovingRight())
        {
            _moveRight = false;
        }

        if (_aiHelper == null)
        {
            // The helper is created once with the player found by tag and this entity's collider
            // size, and it answers every later perception and terrain query.
            _aiHelper = new AiHelperFunctions(GameObject.FindGameObjectWithTag("Player"), _collider.size);
        }

    }
    /// <summary>
    /// The order matters: perception feeds the behaviour switch, the switch feeds Attack and Move,
    /// and _previousState is stored last so the next frame can detect a new Hit.
    /// </summary>
    void Update()
    {
        GatherInformation();
        SwitchBehaviour();

        bool hasJumpAttacked = false;
        if (_playerDetected && _grounded)
        {
            hasJumpAttacked = Attack();
        }

        // Movement is suppressed while the controller is in its Attack state so the attack
        // animation is not interrupted by walking.
        if (_entityController.GetCurrentState() != StateType.Attack && !hasJumpAttacked)
        {
            Move();
        }
        _previousState = _entityController.GetCurrentState();
    }
    private void GatherInformation()
    {
        // Ground contact alone is not enough; vertical speed must also be below 0.1, so the rising
        // part of a jump counts as airborne.
        _grounded = _entityController.IsGrounded() && _entityController.GetVelocity().y < 0.1f;

        // Facing the player uses the longer front range, facing away the shorter back range.
        float rangePerceptionPlayer = _aiHelper.IsLookingInPlayerDirection(_moveRight, transform.position) ? _perceptionRangeFront : _perceptionRangeBack;
        Vector3 ratzPosition = transform.position;
        // The head point sits a full collider height above the pivot and is passed with the pivot
        // to the helper's sight check.
        Vector3 ratzHeadPosition = transform.position + new Vector3(0.0f, _collider.size.y, 0.0f);
        _playerDetected = _aiHelper.IsPlayerInSight(rangePerceptionPlayer, ratzPosition, ratzHeadPosition);
        if (_playerDetected)
        {
            _playerLastPerceptedTimeStamp = Time.time;
        }
    }

    private void SwitchBehaviour()
    {
        // Ratz usually does not draw agro when he is hit
        if (_previousState != StateType.Hit && _entityController.GetCurrentState() == StateType.Hit)
        {
            ChangeBehaviourTo(RatzBehaviour.RunFromPlayer);
        }

        switch (_currentBehaviour)
        {
            case RatzBehaviour.Normal:
                if (_playerDetected)
                {
                    ChangeBehaviourTo(RatzBehaviour.ChasingPlayer);
                }
                break;
            case RatzBehaviour.RunFromPlayer:
                // After _runFromPlayerTime seconds of fleeing, the entity chases again if it sees
                // the player and patrols otherwise.
                if (Time.time - _behaviourStartedAt > _runFromPlayerTime)
                {
                    if (_playerDetected)
                    {
                        ChangeBehaviourTo(RatzBehaviour.ChasingPlayer);
                    }

                    else
                    {
                        ChangeBehaviourTo(RatzBehaviour.Normal);
                    }
                }
                break;
            case RatzBehaviour.ChasingPlayer:
                if (!_playerDetected)
                {
                    // With the default 5, the chase is dropped only after the player has been out
                    // of sight for more than 5 seconds in a row.
                    if (Time.time - _playerLastPerceptedTimeStamp > _followTimeAfterPlayerEscaped)
                    {
                        ChangeBehaviourTo(RatzBehaviour.Normal);
                    }
                }
                break;
        }
    }

    private bool Attack()
    {
        // A melee attack fires when the helper's forward check finds the player within
        // _attackRange, or when the straight-line distance is already below that range.
        if (_aiHelper.CheckForPlayer(_moveRight, _attackRange, transform.position)
            || _aiHelper.GetPositionToPlayer(transform.position).magnitude < _attackRange)
        {
            _entityController.Attack<NormalAttack>();
        }
        else
        {
            float dirFactor = _moveRight ? 1 : -1;

            float ratzWidthOffset = _collider.size.x * 0.5f;

            // the jump attack starts at this offsets from spawnpoint of the entity
            Vector2 startingPoint_MidHeight_Offset = new Vector2((ratzWidthOffset + _attackRange) * dirFactor, _jumpAttackHeight / 2);
            Vector2 mid_high_Offset = new Vector2(((ratzWidthOffset) + _attackRange + ((_jumpAttackRange - _attackRange) / 2)) * dirFactor, _jumpAttackHeight);
            Vector2 highest_Offset = new Vector2(((ratzWidthOffset) + _jumpAttackRange) * dirFactor, _jumpAttackHeight);

            Vector2 currentPosition = new Vector2(transform.position.x, transform.position.y);

            Vector2 JAttackSegment1Start = currentPosition + startingPoint_MidHeight_Offset;
            Vector2 JAttackSegment1End = currentPosition + mid_high_Offset;

            Vector2 JAttackSegment2Start = currentPosition + mid_high_Offset;
            Vector2 JAttackSegment2End = currentPosition + highest_Offset;

            RaycastHit2D hit, hit2;

            // The || short-circuits, so the second segment is only checked when the first finds
            // nothing.
            bool foundPlayerInLine = _aiHelper.CheckForPlayerLine(JAttackSegment1Start, JAttackSegment1End, out hit)
                || _aiHelper.CheckForPlayerLine(JAttackSegment2Start, JAttackSegment2End, out hit2);

            if (foundPlayerInLine)
            {
                _entityController.Attack<JumpAttack>();
            }
        }

        return false;
    }

    private void Move()
    {
        // Both probes look in the facing direction and are taken before any turn, so a turn
        // decided this frame acts on the next frame's probes.
        float wallDistance = _aiHelper.CheckForWall(_moveRight, transform.position);
        float abyssDepth = _aiHelper.CheckForAbysm(_moveRight, transform.position);

        bool hasJumped = false;
        if (_grounded)
        {
            hasJumped = JumpIfNecessary(wallDistance, abyssDepth);
        }

        // Releasing the jump once the entity rises above _wantToJumpHeight keeps step jumps just
        // high enough; gap jumps set that height to float.MaxValue and so are never released here.
        if (!_grounded && transform.position.y > _wantToJumpHeight)
        {
            _entityController.ReleaseJump();
        }

        // With the default max height 2, a drop deeper than 2.1 units that was not jumped over
        // makes the entity turn back.
        bool turnAtAbyss = _grounded
            && !hasJumped && abyssDepth > (_maxTileHeightToJump + 0.1f);

        bool turnAtWall = _grounded
            && !hasJumped && wallDistance < _wallDistToTurn;
        bool turnAround = turnAtAbyss || turnAtWall;

        switch (_currentBehaviour)
        {
            case RatzBehaviour.Normal:
                if (turnAround)
                {
                    _moveRight = !_moveRight;
                }

                // time for waiting or moving at least one time in idle before waiting
                if (_nextNormalPhaseAt < Time.time)
                {
                    if (_waiting)
                    {
                        float randomness1 = (((float)rng.NextDouble() * 2 - 1) * _moveTimeDuringIdleRandomness);
                        _nextNormalPhaseAt = Time.time + _moveTimeDuringIdle + _moveTimeDuringIdle * randomness1;
                        _waiting = false;
                    }
                    else
                    {
                        float randomness = (((float)rng.NextDouble() * 2 - 1) * _waitTimeDuringIdleRandomness);
                        _nextNormalPhaseAt = Time.time + _waitTimeDuringIdle + _waitTimeDuringIdle * randomness;
                        _waiting = true;
                    }
                }

                // Waiting only stops the entity on ground, so a wait phase that begins mid-air
                // keeps the horizontal movement until landing.
                if (_waiting && _grounded)
                {
                    _entityController.Move(0);
                    _entityController.StopMoving(false);
                }
                else
                {
                    _entityController.Move(_moveRight ? 1 : -1);
                }
                break;
            case RatzBehaviour.ChasingPlayer:
                float toMove = 1;
                // While chasing, the entity re-faces the player every frame it sees them, but does
                // not turn on its own at walls or drops.
                if (_playerDetected && !_aiHelper.IsLookingInPlayerDirection(_moveRight, transform.position))
                {
                    _moveRight = !_moveRight;
                }

                if (turnAtWall)
                {
                    toMove = 0;
                }
                else if (turnAtAbyss)
                {
                    // At a deep drop it keeps going only while the player is in sight; otherwise
                    // it halts at the edge.
                    if (_playerDetected)
                    {
                        toMove = 1;
                    }
                    else
                    {
                        toMove = 0;
                    }
                }

                // Stop distance: with attack range 1.5 and width 1 it halts within 1.5 + 0.5 + 0.4
                // = 2.4 units of the player.
                float minDist = (_attackRange + (_collider.size.x / 2)) + 0.4f;

                if (_aiHelper.GetPositionToPlayer(transform.position).magnitude < minDist)
                {
                    _entityController.Move(0);
                    _entityController.StopMoving(false);
                }
                else
                {
                    _entityController.Move(_moveRight ? toMove : -toMove);
                }
                break;
            case RatzBehaviour.RunFromPlayer:
                // Fleeing always faces away from the player and runs at full speed, with no wall
                // or drop checks.
                if (_aiHelper.IsLookingInPlayerDirection(_moveRight, transform.position))
                {
                    _moveRight = !_moveRight;
                }

                _entityController.Move(_moveRight ? 1 : -1);
                break;
        }
    }

    /// <summary>
    /// Returns true when a jump was started this frame, which tells Move not to turn at the same
    /// wall or drop.
    /// </summary>
    private bool JumpIfNecessary(float distanceToNextWall, float abyssDepth)
    {
        // jump if wall or tile next
        if (distanceToNextWall < _jumpStartDistanceToWall && distanceToNextWall > _jumpStartDistanceToWall / 2)
        {
            // The helper reports whether the rise ahead is within the allowed height, and writes
            // the height to reach into _wantToJumpHeight, which Move uses to release the jump.
            if (_aiHelper.IsJumpableRisingAhead(_moveRight, _jumpStartDistanceToWall + 0.01f, _maxTileHeightToJump + 0.1f
                , transform.position, out _wantToJumpHeight))
            {
                _entityController.Jump();
                return true;
            };
        }

        // / if tile ahead is in _jumpGapDistance away
        // = jump and fall down tile
        if (abyssDepth > 0.7f)
        {
            float entityY = transform.position.y;
            float toBorderX = _jumpGapDistance + _collider.size.x / 2;
            float checkPositionX = _moveRight ? transform.position.x + toBorderX : transform.position.x - toBorderX;
            float y;
            if (_aiHelper.IsGroundInYRangeAt(checkPositionX, entityY, _maxTileHeightToJump / 2, out y)
                && y > entityY - abyssDepth + 0.5f)
            {
                _wantToJumpHeight = float.MaxValue;
                _entityController.Jump();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The start time is reset only on a real change, which is what the flee and chase timers
    /// measure from.
    /// </summary>
    private void ChangeBehaviourTo(RatzBehaviour newBehaviour)
    {
        if (_currentBehaviour != newBehaviour)
        {
            _behaviourStartedAt = Time.time;
            _currentBehaviour = newBehaviour;
        }
    }

    // for debbuging
    void OnValidate()
    {
        // Every drawing below needs the collider size, so nothing is drawn until both references
        // are assigned.
        if (_entityController == null || _collider == null)
        {
            return;
        }

        // Yellow: the gap landing probe, drawn downward from max height / 2 + 0.1 above the pivot
        // for max height + 0.2 units.
        float toBorderX = _jumpGapDistance + _collider.size.x / 2;
        float checkPositionX = _moveRight ? transform.position.x + toBorderX : transform.position.x - toBorderX;
        Vector2 entityBorderTop = new Vector2(checkPositionX, transform.position.y + _maxTileHeightToJump / 2 + 0.1f);
        Debug.DrawRay(entityBorderTop, Vector2.down.normalized * (_maxTileHeightToJump + 0.2f), Color.yellow, _visibleTimeOnChange);

        // jumpStartDistance
        toBorderX = _moveRight ? _collider.size.x * 0.5f + _jumpStartDistanceToWall + 0.01f : -(_collider.size.x * 0.5f) - (_jumpStartDistanceToWall + 0.01f);
        Vector2 checkJumpStartPositionLowestPoint = new Vector2(transform.position.x + toBorderX, transform.position.y + _maxTileHeightToJump + 0.1f + 0.1f);
        Debug.DrawRay(checkJumpStartPositionLowestPoint, Vector2.down.normalized * (_maxTileHeightToJump + 0.1f), Color.blue, _visibleTimeOnChange);


        // wallDisctTurn
        Vector2 currentPosition = new Vector2(transform.position.x, transform.position.y);
        // Red: the two short turn probes at 0.1 and 0.2 above the feet, each _wallDistToTurn long.
        toBorderX = _moveRight ? _collider.size.x * 0.5f : -(_collider.size.x * 0.5f);
        Vector2 wallDistTurnLower = currentPosition + new Vector2(toBorderX, 0.1f);
        Vector2 wallDistTurnHigher = currentPosition + new Vector2(toBorderX, 0.2f);
        Vector2 directionWallDistTurn = (_moveRight ? Vector2.right : Vector2.left);
        Debug.DrawRay(wallDistTurnLower, directionWallDistTurn.normalized * _wallDistToTurn, Color.red, _visibleTimeOnChange);
        Debug.DrawRay(wallDistTurnHigher, directionWallDistTurn.normalized * _wallDistToTurn, Color.red, _visibleTimeOnChange);

        // attack range
        toBorderX = _moveRight ? _collider.size.x * 0.5f : -(_collider.size.x * 0.5f);
        // Cyan ray: the melee reach, drawn from half the collider height at the front edge.
        Vector2 attackStart = currentPosition + new Vector2(toBorderX, _collider.size.y * 0.5f);
        Vector2 attackDirection = _moveRight ? Vector2.right : Vector2.left;
        Debug.DrawRay(attackStart, attackDirection.normalized * _attackRange, Color.cyan, _visibleTimeOnChange);


        // / JumpAttack
        float dirFactor = _moveRight ? 1 : -1;

        float ratzWidthOffset = _collider.size.x * 0.5f;

        // the jump attack starts at this offsets from spawnpoint of the entity
        Vector2 startingPoint_MidHeight_Offset = new Vector2((ratzWidthOffset + _attackRange) * dirFactor, _jumpAttackHeight / 2);
        Vector2 mid_high_Offset = new Vector2(((ratzWidthOffset) + _attackRange + ((_jumpAttackRange - _attackRange) / 2)) * dirFactor, _jumpAttackHeight);
        Vector2 highest_Offset = new Vector2(((ratzWidthOffset) + _jumpAttackRange) * dirFactor, _jumpAttackHeight);

        currentPosition = new Vector2(transform.position.x, transform.position.y);

        Vector2 JAttackSegment1Start = currentPosition + startingPoint_MidHeight_Offset;
        Vector2 JAttackSegment1End = currentPosition + mid_high_Offset;

        Vector2 JAttackSegment2Start = currentPosition + mid_high_Offset;
        Vector2 JAttackSegment2End = currentPosition + highest_Offset;
        Debug.DrawLine(JAttackSegment1Start, JAttackSegment1End, Color.cyan, _visibleTimeOnChange);
        // The second line starts at segment one's end, which equals segment two's start, so
        // together the lines draw the same arc that Attack tests.
        Debug.DrawLine(JAttackSegment1End, JAttackSegment2End, Color.cyan, _visibleTimeOnChange);

    }
}
