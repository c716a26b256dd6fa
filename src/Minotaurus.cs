/*
 * Drives a boss enemy through two behaviours: a timed wake-up pause, then an endless loop that
 * alternates short movement phases with attacks. Each frame Update refreshes position facts about
 * the player and the room centre in GatherInformation. It then lets PlanAttackBehaviour decide
 * what to do next and lets ExecuteAttackBehaviour send moves and attacks to the EntityController.
 * The planner and the executor share _attackProgress, _currentMovement, _moveRight and the two
 * timers. The executor advances _attackProgress as the controller enters and leaves its Attack or
 * Skill state, and the planner only acts again once that value returns to 0.
 */
using System;
using UnityEngine;

public class Minotaurus : MonoBehaviour
{
    [Header("References")]
    [SerializeField] BoxCollider2D _collider;
    [SerializeField] EntityController _entityController;
    [SerializeField] GameObject _roomCenterMarker;

    [Header("RayStats")]
    [Header("Time Stats")]
    [SerializeField] float _waitTimeAfterWakingUp = 2;
    [SerializeField] float _waitTimeBetweenAttacks = 2;
    /// <summary>
    /// Each randomness value r scales its base time by a factor drawn from [1 - r, 1 + r), so 0
    /// keeps the time fixed.
    /// </summary>
    [SerializeField][Range(0, 1)] float _randomnessOfTimeBetweenAttacks = 0.5f;
    [SerializeField] float _moveTime = 1;
    [SerializeField][Range(0, 1)] float _randomnessOfMoveTime = 0.8f;
    [SerializeField] float _standTime = 0.7f;
    [SerializeField][Range(0, 1)] float _randomnessOfStandTime = 0.8f;
    [Header("Move Behaviour")]
    [SerializeField] float _attackRange = 2.5f;
    /// <summary>
    /// Both values are compared against NextDouble in [0, 1), so 1 or more always passes and 0
    /// passes almost never.
    /// </summary>
    [SerializeField] float _probabilityOfWalking = 0.6667f;
    [SerializeField] float _probabilityMoveTowardsPlayer = 0.6667f;
    [SerializeField] float _walkingSpeed = 0.2f;
    [Header("Attack Behaviour")]
    [SerializeField][Range(0, 1)] float _chanceOfConsecutivAttack = 0.5f;
    [SerializeField] float _centerAreaRadius = 15;
    /// <summary>
    /// These four integers are weights for the attack roll in ChooseNextAttack; OnValidate reports
    /// an error unless they add up to exactly 100.
    /// </summary>
    [SerializeField][Range(0, 100)] int _probabilityOfNormalAttack = 34;
    [SerializeField][Range(0, 100)] int _probabilityOfShockwave = 33;
    [SerializeField][Range(0, 100)] int _probabilityOfSideSlash = 33;
    [SerializeField][Range(0, 100)] int _probabilityOfChargeAttack;
    /// <summary>
    /// Subtracted from the collider height while the charge runs; half of it is also subtracted
    /// from the offset so the bottom edge stays put.
    /// </summary>
    [SerializeField] float _chargeAttackColliderReduction = 1.5f;

    /// <summary>
    /// Facing direction; WalkForeward moves along it and WalkBackward moves against it without
    /// turning.
    /// </summary>
    bool _moveRight = true;
    // phase when attacking. 0: standing still (waiting for a new Attack), 1: in progress (attacking), 2: in preparation (ready for Attack)(turning)
    int _attackProgress = 1;
    Vector2 _entityToPlayer = Vector2.zero;
    /// <summary>
    /// These start values are overwritten by the first GatherInformation call before anything reads
    /// them.
    /// </summary>
    bool _isWithinCenterArea = true;
    bool _playerIsCornered = true;
    bool _turningAllowed = true;
    enum Movement { StandStill, WalkForeward, WalkBackward }
    enum MinotaurusBehaviour { Awake, Attack }
    enum Attack { NormalAttack, Shockwave, SideSlash, ChargeAttack }
    // progress in attack behaviour
    // start in awake
    MinotaurusBehaviour _currentBehaviour;

    AiHelperFunctions _aiHelper;

    /// <summary>
    /// One static generator is shared by every instance of this component.
    /// </summary>
    static System.Random _rng = new System.Random();
    /// <summary>
    /// Captured in Awake so the collider can be restored exactly after the charge attack shrinks
    /// it.
    /// </summary>
    Vector2 _origCollSize;
    Vector2 _origCollOffset;

    /// <summary>
    /// 0 means the wake-up timer has not started yet; later it holds when the current movement or
    /// stand phase ends.
    /// </summary>
    float _nextNormalPhaseAt;
    Movement _currentMovement;

    /// <summary>
    /// Earliest time the planner may start another attack; until then it only picks movement
    /// phases.
    /// </summary>
    float _nextAttackAt;
    Attack _currentAttack;
    bool _wasInAttackState;
    bool _isInAttackState;

    bool _playerInAttackRange;

    bool _entityRightOfRoomCenter;
    bool _entityRightOfPlayer;
    private void Awake()
    {
        _origCollSize = _collider.size;
        _origCollOffset = _collider.offset;

        GameObject player = GameObject.FindGameObjectWithTag("Player");

        // Copies the controller's starting facing so turning logic agrees with the sprite from the
        // first frame.
        if (!_entityController.IsMovingRight())
        {
            _moveRight = false;
        }

        if (_aiHelper == null)
        {
            // The helper is given the player object and this object's collider size, and is reused
            // for every later position and facing query.
            _aiHelper = new AiHelperFunctions(player, GetComponent<BoxCollider2D>().size);
        }
    }
    /// <summary>
    /// Recomputes the facts that planning reads this frame; it must run before PlanAttackBehaviour,
    /// which relies on the range and cornered flags being current.
    /// </summary>
    private void GatherInformation()
    {
        _entityToPlayer = _aiHelper.GetPositionToPlayer(transform.position);

        // Only horizontal distance counts, so a player directly above within 2.5 units is still in
        // range.
        _playerInAttackRange = Mathf.Abs(_entityToPlayer.x) <= _attackRange;

        Vector3 entityToRoomCenter = _roomCenterMarker.transform.position - transform.position;

        _isWithinCenterArea = Mathf.Abs(entityToRoomCenter.x) <= _centerAreaRadius;

        // The offset points from the entity to the centre, so a negative x means the entity stands
        // right of the centre.
        _entityRightOfRoomCenter = entityToRoomCenter.x < 0;

        _entityRightOfPlayer = _entityToPlayer.x < 0;

        // True when the entity is outside the centre band and its side of the centre disagrees
        // with the player-offset sign; e.g. centre x 0, radius 15, entity at x 20 (right of
        // centre) with a positive offset to the player gives true.
        _playerIsCornered = !_isWithinCenterArea && _entityRightOfRoomCenter != _entityRightOfPlayer;

        // dirty fix for incorrect attackStateName
        _isInAttackState = _entityController.GetCurrentState() == StateType.Attack || _entityController.GetCurrentState() == StateType.Skill;


        // DEBUG DRAWING
        Vector3 offset = new Vector3(_centerAreaRadius, 0, 0);

        // Scene-view debug lines only: the blue line marks the centre band, and the short vertical
        // rays show which flags are set.
        Debug.DrawLine(_roomCenterMarker.transform.position - offset, _roomCenterMarker.transform.position + offset, Color.blue);

        if (_playerIsCornered)
        {
            Debug.DrawRay(transform.position + new Vector3(0.1f, 0, 0), Vector3.up * 5, Color.yellow);
        }
        if (_isWithinCenterArea)
        {
            Debug.DrawRay(transform.position + new Vector3(0, 0, 0), Vector3.up * 5, Color.blue);
        }
        if (_playerInAttackRange)
        {
            Debug.DrawRay(transform.position + new Vector3(-0.1f, 0, 0), Vector3.up * 5, Color.green);
        }

    }
    /// <summary>
    /// Gather runs first so that both behaviours read fresh flags during the same frame.
    /// </summary>
    void Update()
    {
        GatherInformation();

        // Forward animation and direction are reset every frame, and only the WalkBackward case
        // later in this frame overrides them.
        _entityController.SetAnimationSpeed(1);
        _entityController.IsEntityMovingForeward = true;


        switch (_currentBehaviour)
        {
            case MinotaurusBehaviour.Awake:
                AwakeBehaviour();
                break;
            case MinotaurusBehaviour.Attack:
                PlanAttackBehaviour();
                ExecuteAttackBehaviour();
                break;
        }

        _wasInAttackState = _isInAttackState;
    }

    /// <summary>
    /// Holds the boss still, and hands over to the Attack behaviour once _waitTimeAfterWakingUp has
    /// elapsed.
    /// </summary>
    void AwakeBehaviour()
    {
        // waitTime after awaking
        if (_nextNormalPhaseAt == 0)
        {
            // The first call starts the timer; the early return skips the elapsed check for this
            // frame.
            _nextNormalPhaseAt = Time.time + _waitTimeAfterWakingUp;
            _entityController.Move(0);
            _entityController.StopMoving(false);
            return;
        }
        else if (_nextNormalPhaseAt < Time.time)
        {
            // The switch takes effect next frame, and the entity still stands still for this one.
            _currentBehaviour = MinotaurusBehaviour.Attack;
        }

        _entityController.Move(0);
        _entityController.StopMoving(false);
    }

    /// <summary>
    /// Decides the next movement phase or attack, but only while _attackProgress is 0 or -1; any
    /// positive value means an attack is still being run by ExecuteAttackBehaviour.
    /// </summary>
    void PlanAttackBehaviour()
    {

        // Besides the phases listed above, -1 means free movement between attacks, and 4 and 3 are
        // the opening bite stages of the charge attack. Progress starts at 1, so the first Attack
        // frame ends the NormalAttack default at once and sets 0.
        if (_attackProgress == 0)
        {
            _attackProgress = -1;
            _nextNormalPhaseAt = Time.time;
            // NextDouble * 2 - 1 lies in [-1, 1); with wait 2 and randomness 0.5 the gap lands
            // between 1 and 3 seconds.
            float randomness = ((float)(_rng.NextDouble() * 2 - 1)) * _randomnessOfTimeBetweenAttacks;
            float timeBetweenAttacks = _waitTimeBetweenAttacks + (_waitTimeBetweenAttacks * randomness);
            // With _chanceOfConsecutivAttack 0.5, half of the rolls make the next attack due
            // immediately and skip the wait.
            _nextAttackAt = ((float)_rng.NextDouble() < _chanceOfConsecutivAttack) ? Time.time : Time.time + timeBetweenAttacks;
        }

        // Setting _nextNormalPhaseAt to now in the block above lets this branch run in the same
        // frame the attack ends.
        if (_attackProgress == -1 && _nextNormalPhaseAt <= Time.time)
        {
            if (_nextAttackAt <= Time.time)
            {
                // An attack starts from a standing pose, so backward walking is cancelled here and
                // the facing flag is flipped.
                if (_currentMovement == Movement.WalkBackward)
                {
                    _moveRight = !_moveRight;
                    _currentMovement = Movement.StandStill;
                }
                // A cornered player always gets the charge attack, whatever the weight rolls would
                // pick, and the attack starts at stage 4.
                if (_playerIsCornered)
                {
                    _attackProgress = 4;
                    _currentAttack = Attack.ChargeAttack;
                }
                else if (_playerInAttackRange)
                {
                    ChooseNextAttack();
                }
                else
                {
                    // Out of range: walk towards the player and check again in 0.2 s instead of
                    // attacking.
                    _nextAttackAt = Time.time + 0.2f;
                    _currentMovement = Movement.WalkForeward;
                }
            }
            else
            {
                // Remembers backward walking so the facing flag can be flipped if the new choice
                // is anything else.
                bool changeDirection = false;
                if (_currentMovement == Movement.WalkBackward)
                {
                    changeDirection = true;
                }
                if (_playerInAttackRange)
                {
                    ChooseNextNormalBehaviour();
                }
                else
                {
                    _currentMovement = Movement.WalkForeward;
                }
                if (changeDirection && _currentMovement != Movement.WalkBackward)
                {
                    _moveRight = !_moveRight;
                }
            }

            // Each new decision lets ExecuteAttackBehaviour turn towards the player once more
            // before it acts.
            _turningAllowed = true;
        }
    }
    /// <summary>
    /// Nested rolls: with both defaults near 2/3, walking forward is about 44 %, walking backward
    /// about 22 % and standing about 33 %.
    /// </summary>
    void ChooseNextNormalBehaviour()
    {
        if (_rng.NextDouble() <= _probabilityOfWalking)
        {
            if (_rng.NextDouble() <= _probabilityMoveTowardsPlayer)
            {
                _currentMovement = Movement.WalkForeward;
            }
            else
            {
                _currentMovement = Movement.WalkBackward;
            }
            float randomness = ((float)(_rng.NextDouble() * 2 - 1)) * _randomnessOfMoveTime;
            // With move time 1 and randomness 0.8 the phase lasts between 0.2 and 1.8 seconds.
            float duration = _moveTime + (_moveTime * randomness);
            _nextNormalPhaseAt = Time.time + duration;
        }
        else
        {
            _currentMovement = Movement.StandStill;
            float randomness = ((float)(_rng.NextDouble() * 2 - 1)) * _randomnessOfStandTime;
            float duration = _standTime + (_standTime * randomness);
            _nextNormalPhaseAt = Time.time + duration;
        }
    }
    /// <summary>
    /// Rolls a value in [0, total weight) and picks the first attack whose cumulative weight
    /// exceeds it; with 34/33/33/0 a roll of 50 passes 34 but not 67, so Shockwave is chosen.
    /// </summary>
    void ChooseNextAttack()
    {
        // If all four weights are 0 the roll is 0, every strict comparison fails and ChargeAttack
        // is chosen.
        float maxProbability = _probabilityOfNormalAttack + _probabilityOfShockwave + _probabilityOfSideSlash + _probabilityOfChargeAttack;
        float rngValue = (float)(_rng.NextDouble() * maxProbability);
        if (rngValue < _probabilityOfNormalAttack)
        {
            _attackProgress = 2;
            _currentAttack = Attack.NormalAttack;
        }
        else if (rngValue < _probabilityOfNormalAttack + _probabilityOfShockwave)
        {
            _attackProgress = 2;
            _currentAttack = Attack.Shockwave;
        }
        else if (rngValue < _probabilityOfNormalAttack + _probabilityOfShockwave + _probabilityOfSideSlash)
        {
            _attackProgress = 2;
            _currentAttack = Attack.SideSlash;
        }
        else
        {
            // The charge attack starts at stage 4 so that the bite stages run before the charge
            // itself.
            _attackProgress = 4;
            _currentAttack = Attack.ChargeAttack;
        }
    }

    /// <summary>
    /// Turns the boss towards the player when turning is allowed, then either advances the running
    /// attack or carries out the current movement.
    /// </summary>
    void ExecuteAttackBehaviour()
    {
        if (_turningAllowed)
        {
            // While not facing the player it flips and nudges ±0.1 so the controller turns, then
            // returns and does nothing else this frame.
            if (!_aiHelper.IsLookingInPlayerDirection(_moveRight, transform.position))
            {
                _moveRight = !_moveRight;
                _entityController.Move(_moveRight ? 0.1f : -0.1f);
                return;
            }
            else
            {
                // Turning is then blocked until the planner's next decision, so walking backward
                // does not turn the boss around.
                _turningAllowed = false;
            }
        }

        if (_attackProgress > 0)
        {
            // The boss stays in place for every attack stage; only the charge stage later
            // overrides this with its own move.
            _entityController.Move(0);
            _entityController.StopMoving(false);
            switch (_currentAttack)
            {
                case Attack.NormalAttack:
                    // Each stage keeps requesting the attack until the controller reports an
                    // Attack or Skill state. It then drops to 1, and reaches 0 once that state
                    // ends, which lets the planner pick again.
                    if (_attackProgress == 2)
                    {
                        if (!_isInAttackState)
                        {
                            _entityController.Attack<NormalAttack>();
                        }
                        else
                        {
                            _attackProgress = 1;
                        }
                    }
                    else if (_attackProgress == 1 && !_isInAttackState)
                    {
                        _attackProgress = 0;
                    }
                    break;

                case Attack.Shockwave:
                    if (_attackProgress == 2)
                    {
                        if (!_isInAttackState)
                        {
                            _entityController.Attack<Shockwave>();
                        }
                        else
                        {
                            _attackProgress = 1;
                        }
                    }
                    else if (_attackProgress == 1 && !_isInAttackState)
                    {
                        _attackProgress = 0;
                    }
                    break;

                case Attack.SideSlash:
                    if (_attackProgress == 2)
                    {
                        if (!_isInAttackState)
                        {
                            _entityController.Attack<SideSlash>();
                        }
                        else
                        {
                            _attackProgress = 1;
                        }
                    }
                    else if (_attackProgress == 1 && !_isInAttackState)
                    {
                        _attackProgress = 0;
                    }
                    break;

                case Attack.ChargeAttack:
                    // The charge runs in order: stage 4 bites until the Chomp state starts, 3
                    // waits for it to end, 2 starts ChargeAttack, and 1 drives the charge.
                    if (_attackProgress == 4)
                    {
                        if (!_isInAttackState)
                        {
                            _entityController.Attack<Chomp>();
                        }
                        else
                        {
                            _attackProgress = 3;
                        }
                    }
                    else if (_attackProgress == 3)
                    {
                        if (!_isInAttackState)
                        {
                            _attackProgress = 2;
                        }
                    }
                    else if (_attackProgress == 2)
                    {
                        if (!_isInAttackState)
                        {
                            _entityController.Attack<ChargeAttack>();
                        }
                        else
                        {
                            _attackProgress = 1;

                            // shrink collider size during ChargeAttack
                            _collider.size = new Vector2(_origCollSize.x, _origCollSize.y - _chargeAttackColliderReduction);
                            // E.g. height 3 and reduction 1.5 give height 1.5 with the centre 0.75
                            // lower, so the bottom stays at offset - 1.5 as before.
                            _collider.offset = new Vector2(_origCollOffset.x, _origCollOffset.y - _chargeAttackColliderReduction / 2);
                        }
                    }
                    else if (_attackProgress == 1)
                    {
                        if (_isInAttackState)
                        {
                            // Full-speed movement in the facing direction for as long as the
                            // controller stays in the charge state.
                            _entityController.Move(_moveRight ? 1 : -1);
                        }
                        else
                        {
                            // Once the charge state ends, the collider is restored from the stored
                            // values, and the next frame's plan starts a new cycle.
                            _attackProgress = 0;
                            // expand collider size to original
                            _collider.size = new Vector2(_origCollSize.x, _origCollSize.y);
                            _collider.offset = new Vector2(_origCollOffset.x, _origCollOffset.y);
                        }
                    }
                    break;
            }
        }
        else
        {
            // Movement runs only between attacks; the speed passed to Move is signed by facing.
            switch (_currentMovement)
            {
                case Movement.StandStill:

                    _entityController.Move(0);
                    _entityController.StopMoving(false);
                    break;

                case Movement.WalkForeward:

                    _entityController.Move(_moveRight ? _walkingSpeed : -_walkingSpeed);
                    break;

                case Movement.WalkBackward:

                    // Backward walking plays the walk animation in reverse and moves against the
                    // facing direction.
                    _entityController.SetAnimationSpeed(-1);
                    _entityController.IsEntityMovingForeward = false;
                    _entityController.Move(_moveRight ? -_walkingSpeed : _walkingSpeed);
                    break;
            }
        }

    }
    /// <summary>
    /// Called when inspector values change; the check covers only the attack weights summing to
    /// 100.
    /// </summary>
    void OnValidate()
    {
        if (_probabilityOfNormalAttack + _probabilityOfShockwave + _probabilityOfSideSlash + _probabilityOfChargeAttack != 100)
        {
            Debug.LogError("Probability exception: A sechana depp!");
        }
    }

}
