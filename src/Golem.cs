/*
 * Runs a two-fisted boss enemy as a per-frame state machine. Update resets the default fist
 * commands, reads the player position and body state, and advances the behaviour: Awake first,
 * then Dance and PrepareAttack, with Attack following each preparation. It then runs the current
 * behaviour, moves the body, sends the collected commands to both fist objects, and finally
 * recomputes which mode health calls for. Attacks are drawn by relative weight among those whose
 * preconditions hold, but a pending mode switch and then a pending initial fist spawn come first.
 * Behaviour timing is measured from a timestamp that only Start and ChangeBehaviourTo set, and
 * front and back fist are re-derived from the facing direction every frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// <summary>
// The Golem has 2 modes(= 2 different states):
//      1. Normal (with stone body and stone fists - for the start of the fight)
//      2. Fire (uses fire fists and has a fire body)
// Each mode has its own set of skills and behaviours which can be executed depending on the situation.
// Mode is changed during the fight via <see cref="_whenLowerThanSwitchTo"/>, based on the golem's health.
// </summary>
public class Golem : MonoBehaviour
{
    /// <summary>
    /// Facing direction of the body. It decides which fist counts as front, the sign of the Move
    /// input, and the default orientation sent to both fists. Start and the Turn movement set it.
    /// </summary>
    private bool _moveRight = true;

    #region Inspector Fields

    [Header("References")]
    [SerializeField] private BoxCollider2D _collider;
    [SerializeField] private EntityController _entityController;
    [SerializeField] private GolemStoneFeet _feet;
    [SerializeField] private GameObject _fistPrefab;
    [SerializeField] private GameObject _fistCreationEffect;
    [SerializeField] private Transform _enemyContainer;
    [SerializeField] private ShakeCam _shakeCamHandle;
    /// <summary>
    /// Activated when the HailOfRocks command is issued; it is null-checked there, so the reference
    /// may stay empty.
    /// </summary>
    [SerializeField] private TimedDeactivator _shelterFromHailOfRocks;
    /// <summary>
    /// Disabled by CheckForDeath once the body is dead.
    /// </summary>
    [SerializeField] private Hover _bodyHover;

    [Header("Child and Position References")]
    [SerializeField] private GolemFist _fistRight;
    [SerializeField] private GolemFist _fistLeft;
    /// <summary>
    /// Shoulder transforms are the idle target positions the fists return to every frame. They are
    /// also the reference for the readiness check: a fist within 1 unit of its shoulder counts as
    /// ready.
    /// </summary>
    [SerializeField] private Transform _frontShoulderPosition;
    [SerializeField] private Transform _backShoulderPosition;
    /// <summary>
    /// SetAttackCommand repositions the front punch transform onto the player before each punch.
    /// The back punch transform is only read, so double punches send the back fist to wherever it
    /// sits in the scene.
    /// </summary>
    [SerializeField] private Transform _punchPosFrontFist;
    [SerializeField] private Transform _punchPosBackFist;
    [SerializeField] private Transform _shockwavePosFrontFistDown;
    [SerializeField] private Transform _shockwavePosBackFistDown;
    [SerializeField] private Transform _shockwavePosFrontFistUp;
    [SerializeField] private Transform _shockwavePosBackFistUp;
    [SerializeField] private Transform _hailOfRocksPosFrontFist;
    [SerializeField] private Transform _hailOfRocksPosBackFist;
    [SerializeField] private Transform _clawPosFrontFist;
    [SerializeField] private Transform _homingPosFrontFist;
    [SerializeField] private Transform _homingPosBackFist;
    /// <summary>
    /// The level bounds limit movement near the edges and are also handed to the HailOfRocks
    /// component of every spawned fist.
    /// </summary>
    [SerializeField] private Transform _leftLevelBounds;
    [SerializeField] private Transform _rightLevelBounds;


    [Header("Move Behaviour")]
    [SerializeField] private float _minMovementDuration = 1f;
    /// <summary>
    /// Movement and stand durations are drawn uniformly between their min and max each time
    /// ChooseNextMovement picks that kind of movement.
    /// </summary>
    [SerializeField] private float _maxMovementDuration = 2f;

    [SerializeField] private float _minStandDuration = 1f;
    [SerializeField] private float _maxStandDuration = 2f;

    /// <summary>
    /// These are relative weights for ChooseNextMovement. Standing gets 1 minus their sum, so the
    /// two should add up to at most 1 to keep the stand weight non-negative.
    /// </summary>
    [SerializeField][Range(0, 1)] private float _moveForewardProbability = 0.5f;
    [SerializeField][Range(0, 1)] private float _moveBackwardProbability = 0.25f;
    [SerializeField] private float _attackRange = 2.5f;

    /// <summary>
    /// Seconds spent in the Awake behaviour before the first Dance.
    /// </summary>
    [SerializeField] private float _awakeDuration = 2.5f;

    /// <summary>
    /// Default FlyingSpeed sent to both fists each frame unless an attack overrides it. Attacks use
    /// 0.1, 0.5 or 1.
    /// </summary>
    [SerializeField] private float _idleFistFlyingSpeed = 0.1f;


    [Header("Attacks")]
    [SerializeField][Range(0, 1)] private float _attackProbability = 0.333f;
    /// <summary>
    /// Chance, rolled when an attack ends, that the next attack is prepared immediately instead of
    /// dancing first.
    /// </summary>
    [SerializeField][Range(0, 1)] private float _consecutiveAttackProbability = 0.35f;
    /// <summary>
    /// Copied into the three lookup dictionaries in Start. Every attack that can become current,
    /// including SpawnFist, SwitchToFire and SwitchToNormal, needs an entry. Otherwise the
    /// dictionary lookups in GatherInformation, SwitchBehaviour or ChooseNextAttack throw
    /// KeyNotFoundException.
    /// </summary>
    [SerializeField] private List<AttackConfiguration> _attackConfigurations = new List<AttackConfiguration>();

    /// <summary>
    /// Filled from _attackConfigurations in Start; a later configuration of the same type
    /// overwrites an earlier one.
    /// </summary>
    private Dictionary<Attack, float> _atkDurations = new Dictionary<Attack, float>();
    private Dictionary<Attack, float> _atkProbabilities = new Dictionary<Attack, float>();
    private Dictionary<Attack, bool> _atkHasBodySkill = new Dictionary<Attack, bool>();

    // Specific attack configurations //
    // Settings if an attack is allowed to be executed consecutively more than once in a row //
    [SerializeField] private bool _consecutivePunchPossible = true;
    /// <summary>
    /// Here a repeat means the same attack, or its fire variant, finished less than 0.2 s before
    /// the new choice. Since chained attacks are chosen right after the previous one ends, these
    /// flags mainly affect chains from _consecutiveAttackProbability.
    /// </summary>
    [SerializeField] private bool _consecutiveDoublePunchPossible = true;
    [SerializeField] private bool _consecutiveClawPossible = true;
    [SerializeField] private bool _consecutiveShockwavePossible = true;
    [SerializeField] private bool _consecutiveHomingPossible = true;
    [SerializeField] private bool _consecutiveThrowStonesPossible = true;
    [SerializeField] private bool _consecutiveHailOfRocksPossible = false;

    /// <summary>
    /// Besides the self-damage per spawned fist, IsSpawnFistPossible requires health above 1.5
    /// times this value; with 5, health must exceed 7.5.
    /// </summary>
    [SerializeField] private int _lifeLossWhenSpawningFist = 5; // amount of life subtracted from entity when fist is spawned

    // Used to choose attacks - range for the short range attacks (Punch, Claw)
    [SerializeField] private float _shortRangeAttackRange = 8f; 
    /// <summary>
    /// ChooseNextMovement drops the weight of a direction once the golem is within this many units
    /// of the level bound on that side.
    /// </summary>
    [SerializeField] private float _maintainDistToLevelBoundaries = 2f;
    #endregion


    #region Different State Trackers
    /// <summary>
    /// Created once in Start from the player object and this object's BoxCollider2D size.
    /// </summary>
    private AiHelperFunctions _aiHelper;

    private GolemBehaviour _currentBehaviour;
    private Attack _currentAttack;
    private Attack _lastAttack;
    /// <summary>
    /// Compared against Time.time by the 0.2 s repetition checks in the Is…Possible methods.
    /// </summary>
    private float _lastAttackFinishedTimeStamp = 0f;

    private Movement _currentMovement = Movement.StandStill;

    /// <summary>
    /// Set by Start and ChangeBehaviourTo; GatherInformation turns it into
    /// _timeDuringCurrentBehaviour, which every timed step reads.
    /// </summary>
    private float _startBehaviourTimestamp;
    /// <summary>
    /// Refreshed every frame from _atkDurations, and 0 while no attack is current. It is the
    /// minimum time the Attack behaviour lasts and the base for the halfway point of mode switches.
    /// </summary>
    private float _currentAttackDuration;
    private float _currentMovementDuration;
    private float _timeDuringCurrentBehaviour;

    /// <summary>
    /// True while the body controller reports an Attack or Skill state. It lets skill-driven
    /// attacks hold PrepareAttack and Attack open.
    /// </summary>
    private bool _isInAttackState;
    /// <summary>
    /// Set while PrepareAttack has issued a command and cleared on entering Attack. Attacks without
    /// a body skill use it to leave PrepareAttack.
    /// </summary>
    private bool _attackCommandGiven = false;

    private bool _isInFireMode;

    /// <summary>
    /// _nextMode is recomputed from health every frame. _currentMode only changes halfway through a
    /// SwitchToFire or SwitchToNormal attack, so the gap between them is what triggers a switch
    /// attack.
    /// </summary>
    private Mode _currentMode;
    private Mode _nextMode;

    private Vector2 _playerPos = Vector2.zero;

    #endregion

    #region Fist Command Trackers
    private GolemFist _frontFist;
    private GolemFist _backFist;

    // For dynamical skills, each frame, the skill of each fist has to be reset
    // (= set .SkillToPerform to FistSkill.None), otherwise each fist will use the last
    // skill they had, for example a fist would use charge attack on each frame.
    // Because of that , most skills will be put in .SkillToPerformNext,
    // except skills which should be dynamic like .SkillToPerform
    private Vector2 _targetPosFrontFist = Vector2.zero;
    /// <summary>
    /// Target positions default to the shoulders every frame and are overwritten only by the
    /// running attack.
    /// </summary>
    private Vector2 _targetPosBackFist = Vector2.zero;

    private Vector2 _targetRotPosFrontFist = Vector2.zero;
    /// <summary>
    /// Rotation targets are not reset each frame; they persist until an attack overwrites them or
    /// ChangeBehaviourTo zeroes them.
    /// </summary>
    private Vector2 _targetRotPosBackFist = Vector2.zero;

    /// <summary>
    /// Sent to a fist only when not None, so a frame without a new skill leaves the fist's queued
    /// skill untouched.
    /// </summary>
    private GolemFist.FistSkill _skillForFrontFist = GolemFist.FistSkill.None;
    private GolemFist.FistSkill _skillForBackFist = GolemFist.FistSkill.None;

    private EntityController.Orientation _frontFistOrientation = EntityController.Orientation.Right;
    private EntityController.Orientation _backFistOrientation = EntityController.Orientation.Right;

    /// <summary>
    /// Both fists are told the golem's current mode every frame.
    /// </summary>
    private Mode _modeForFrontFist;
    private Mode _modeForBackFist;

    private float _frontFistSpeed;
    private float _backFistSpeed;

    // used to know which fist hit the player with a shockwave.
    // Fist that was ready at time of shockwave attack will go back down.
    // (If it is not ready, it is physically unable to do so, because something is blocking it)
    private bool _frontFistWasReady;
    private bool _backFistWasReady;
    #endregion

    #region SFX Related Parameters

    [SerializeField][FMODUnity.EventRef] private string _spawnFistSound;

    /// <summary>
    /// Guards the collider shutdown in Update so it runs only on the first frame with health at or
    /// below zero.
    /// </summary>
    private bool _turnOffColliderWhenDead = false;
    [SerializeField][FMODUnity.EventRef] private List<string> _fireHomingSounds = new List<string>();
    /// <summary>
    /// Period in seconds of the homing cycle. Each fist commits to a new target once per period,
    /// with the back fist offset by half a period.
    /// </summary>
    private float _homingPunchIntervall = 3f;
    /// <summary>
    /// Counts down in PerformHomingDuringAttack. Once a sound plays it is set to a quarter period,
    /// so one launch window spanning several frames plays one sound.
    /// </summary>
    private float _homingSoundCooldown = 0f;
    #endregion

    #region Modes and Attacks

    // Behaviours
    public enum GolemBehaviour
    {
        Awake, PrepareAttack, Attack, Dance, Disscaperar
    }

    // Modes
    public enum Mode
    {
        Normal, Fire
    }

    /// <summary>
    /// Evaluated every frame in HandleCurrentMode; an empty list keeps the golem in Normal mode.
    /// </summary>
    [SerializeField] private List<ModeLifeThreshold> _whenLowerThanSwitchTo = new List<ModeLifeThreshold>();

    /// <summary>
    /// Defines in which mode the golem should be based on his lifepoints.
    /// Threshold: number between 0 and 1, state which should be activated when the relative health of
    ///            the golem is lower than the specified threshold.
    /// </summary>
    [Serializable]
    private struct ModeLifeThreshold
    {
        /// <summary>
        /// Compared with health divided by max health. Among all entries whose threshold is at or
        /// above that ratio, the lowest one decides the mode.
        /// </summary>
        public float threshold;
        public Mode mode;
    }


    [SerializeField] private float _minPunchLength = 2f;

    // Attacks
    private enum Attack
    {
        /// <summary>
        /// In fire mode the fire variants replace Punch, DoublePunch, Claw and Shockwave.
        /// FireHoming is offered only in fire mode, HailOfRocks and ThrowStones only in normal
        /// mode.
        /// </summary>
        None, Punch, FirePunch, DoublePunch, FireDoublePunch, Claw, FireClaw, Shockwave, FireShockwave,
        HailOfRocks, FireHoming, ThrowStones, SpawnFist, SwitchToFire, SwitchToNormal
    }
    [Serializable]
    private struct AttackConfiguration
    {
        /// <summary>
        /// duration is the minimum time spent in the Attack behaviour, and probability is a
        /// relative weight rather than a share of 1. hasBodySkill true makes PrepareAttack wait
        /// until the body controller enters an Attack or Skill state instead of advancing once a
        /// command was given.
        /// </summary>
        public Attack type;
        public float duration;
        public float probability;
        public bool hasBodySkill;
    }


    #endregion

    #region CodeTests & Excessive Testing AREA

    [SerializeField][Range(42.187f, 42.187f)] private float _beiDaDriddnGreizungHoibRechtsBeimBam = 42.187f;
    private enum Movement
    {
        /// <summary>
        /// Turn faces the player for one frame and then becomes None. During Dance, None makes
        /// ExecuteBehaviour pick the next timed movement.
        /// </summary>
        None, StandStill, MoveForeward, MoveBackward, Turn
    }

    #endregion

    # region Unity Methods

    private void Start()
    {
        // Looked up by tag once and handed to the AI helper, which supplies the player position
        // from then on.
        GameObject player = GameObject.FindGameObjectWithTag("Player");

        // Starts facing right, with the right fist in front. It flips left only when the
        // controller is not moving right and _alwaysLookRight is off.
        _entityController.CurrentOrientation = EntityController.Orientation.Right;
        _moveRight = true;
        _frontFist = _fistRight;
        _backFist = _fistLeft;
        if (!_entityController.IsMovingRight() && !_alwaysLookRight)
        {
            _entityController.CurrentOrientation = EntityController.Orientation.Left;
            _moveRight = false;
            _frontFist = _fistLeft;
            _backFist = _fistRight;
        }

        // Only built when missing, so an existing helper survives.
        if (_aiHelper == null)
        {
            _aiHelper = new AiHelperFunctions(player, GetComponent<BoxCollider2D>().size);
        }

        _currentBehaviour = GolemBehaviour.Awake;
        _currentMovement = Movement.StandStill;

        _startBehaviourTimestamp = Time.time;

        // Sets current durations for attacks //
        foreach (var config in _attackConfigurations)
        {
            // Indexer assignment, so duplicate types in the list keep the values of the last
            // entry.
            _atkDurations[config.type] = config.duration;
            _atkProbabilities[config.type] = config.probability;
            _atkHasBodySkill[config.type] = config.hasBodySkill;
        }
        
        // Presets SpawnFist so that the first PrepareAttack uses it without choosing. Because
        // _fistsSpawnedAtStart stays false until ChooseNextAttack runs, the following choice
        // returns SpawnFist again, giving two spawns, one per empty shoulder.
        if (!_fistsSpawnedAtStart)
        {
            _currentAttack = Attack.SpawnFist;
        }
    }

    private void Update()
    {
        // The order matters. Defaults are reset first so the behaviour steps can overwrite them.
        // Move handles a Turn before SetFistCommands sends orientations. The mode is recomputed
        // last, so the next frame's attack choice sees the latest health.
        ResetFistCommands();
        GatherInformation();

        SwitchBehaviour();
        CheckForDeath();

        ExecuteBehaviour();

        Move();
        SetFistCommands();

        HandleCurrentMode();

        // Disables the collider once health drops to zero or below, independent of the death
        // handling in CheckForDeath.
        if (_entityController.Stats.Health <= 0 && !_turnOffColliderWhenDead)
        {
            _turnOffColliderWhenDead = true;
            _collider.enabled = false;
        }

    }
    #endregion

    #region Modes
    /// <summary>
    /// <br> Sets the next mode.</br>
    /// <br>
    /// The golem modes are defined via 'whenLowerThanSwitchTo'.
    /// </br>
    /// <br> If threshold isn't "activated" the next mode is NORMAL </br>
    /// </summary>
    private void HandleCurrentMode()
    {
        // If threshold is not crossed, default mode is normal //
        Mode newMode = Mode.Normal;

        // Casts keep the ratio fractional. Example with entries 0.5→Fire and 0.2→Normal: at 30/100
        // = 0.3 only 0.5 qualifies, so the mode is Fire. At 15/100 both qualify and the lower 0.2
        // wins, giving Normal. At 60/100 none qualify, so Normal is the default.
        float normalizedHealth = (float)_entityController.Stats.Health / (float)_entityController.Stats.MaxHealth;
        // Starting above 1 means the first qualifying threshold always replaces it.
        float currentClosestThresholdInNormRange = 2f; // larger than 1 means, it definetely won't be triggered
        for (int i = 0; i < _whenLowerThanSwitchTo.Count; i++)
        {
            float threshold = _whenLowerThanSwitchTo[i].threshold;
            if (threshold >= normalizedHealth && threshold < currentClosestThresholdInNormRange)
            {
                currentClosestThresholdInNormRange = threshold;
                newMode = _whenLowerThanSwitchTo[i].mode;
            }
        }

        _nextMode = newMode;

        // The animation layer follows _currentMode, so the body visuals change at the halfway
        // point of a switch attack rather than when health crosses a threshold.
        if (_currentMode == Mode.Normal)
        {
            _entityController.AnimLayer = 0;
        }
        else
        {
            _entityController.AnimLayer = 1;
        }
    }

    #endregion

    #region GatherInformation

    private void GatherInformation()
    {
        // Cached once per frame; every range check, punch point and turn decision reads this copy.
        _playerPos = _aiHelper.GetPlayerPos();

        _timeDuringCurrentBehaviour = Time.time - _startBehaviourTimestamp;

        _isInAttackState =
            (_entityController.GetCurrentState() == StateType.Attack || _entityController.GetCurrentState() == StateType.Skill);

        _isInFireMode = _currentMode == Mode.Fire ? true : false;

        // A current attack missing from the configurations throws here, every frame, including
        // while SpawnFist is preset in Start.
        if (_currentAttack == Attack.None) _currentAttackDuration = 0f;
        else _currentAttackDuration = _atkDurations[_currentAttack];

        // Re-derived every frame so that after a Turn the fist on the facing side is treated as
        // front. A destroyed or missing fist leaves the slot null.
        if (_moveRight)
        {
            _frontFist = _fistRight;
            _backFist = _fistLeft;
        }
        else
        {
            _frontFist = _fistLeft;
            _backFist = _fistRight;
        }
    }

    #endregion

    #region Behaviour Handling

    /// <summary>
    /// Checks in each frame if a new attack should be prepared based on the probability _attackProbability
    /// and if the time of the current movement has exceeded _currentMovementDuration.
    /// </summary>
    private void SwitchBehaviour()
    {
        // Transitions: Awake goes to Dance after _awakeDuration. PrepareAttack goes to Attack once
        // the attack is under way. Attack goes to PrepareAttack or Dance when finished. Dance goes
        // to PrepareAttack or another Dance when a movement period ends. Every switch goes through
        // ChangeBehaviourTo, which restarts the behaviour timer.
        switch (_currentBehaviour)
        {
            case GolemBehaviour.Awake:
                if (_timeDuringCurrentBehaviour > _awakeDuration)
                {
                    ChangeBehaviourTo(GolemBehaviour.Dance);
                    // Turn makes Move face the player and then set None, which ChooseNextMovement
                    // replaces on the next frame.
                    _currentMovement = Movement.Turn;
                }
                break;

            case GolemBehaviour.PrepareAttack:
                // With no attack chosen, the golem stays here and ExecuteBehaviour retries
                // ChooseNextAttack every frame. The attack-state check still lets a body skill
                // pull it into Attack.
                bool haveAttackForExecution = _currentAttack != Attack.None;
                if (_isInAttackState ||
                    (haveAttackForExecution && !_atkHasBodySkill[_currentAttack] && _attackCommandGiven))
                {
                    ChangeBehaviourTo(GolemBehaviour.Attack);
                    _attackCommandGiven = false;
                }
                break;

            case GolemBehaviour.Attack:
                // Attack Finished //
                if (!_isInAttackState && _timeDuringCurrentBehaviour > _currentAttackDuration)
                {
                    // Finishes only when both the body has left its attack state and the
                    // configured duration has passed, so skill-driven attacks can outlast their
                    // duration.
                    _lastAttack = _currentAttack;
                    _lastAttackFinishedTimeStamp = Time.time;
                    if (((float)_rng.NextDouble()) < _consecutiveAttackProbability)
                    {
                        ChangeBehaviourTo(GolemBehaviour.PrepareAttack);
                    }
                    else
                    {
                        ChangeBehaviourTo(GolemBehaviour.Dance);
                    }
                    
                    // Clearing the attack lets PrepareAttack choose afresh. Turn faces the player
                    // before the next command is issued.
                    _currentAttack = Attack.None;
                    _currentMovement = Movement.Turn;

                    // Forgets which fists took part in a shockwave so the next shockwave checks
                    // readiness again.
                    ResetAttackVariables();
                }
                break;

            case GolemBehaviour.Dance:
                // Only timed movements end a Dance period. A pending Turn or None is first
                // resolved by Move and ChooseNextMovement, so the period is measured from when the
                // movement was picked, about one frame after the behaviour started.
                if (_currentMovement != Movement.Turn && _currentMovement != Movement.None &&
                    _timeDuringCurrentBehaviour > _currentMovementDuration)
                {
                    if (((float)_rng.NextDouble()) < _attackProbability)
                    {
                        ChangeBehaviourTo(GolemBehaviour.PrepareAttack);
                    }
                    else
                    {
                        ChangeBehaviourTo(GolemBehaviour.Dance);
                    }

                    _currentMovement = Movement.Turn;
                    // Zeroing the duration is harmless because the Turn set here blocks the check
                    // until a new movement and duration are picked.
                    _currentMovementDuration = 0f;
                }
                break;

            default:
                Debug.Log("You are dumb!");
                break;
        }
    }

    private void ExecuteBehaviour()
    {
        switch (_currentBehaviour)
        {
            case GolemBehaviour.Awake:
                // Keeps the body still every frame during Awake, overriding any Turn.
                _currentMovement = Movement.StandStill;
                break;

            case GolemBehaviour.PrepareAttack:
                if (_currentAttack == Attack.None)
                {
                    // An attack already set, such as the SpawnFist preset from Start, is kept.
                    _currentAttack = ChooseNextAttack();
                }

                // Waits one frame after entering PrepareAttack. The Turn is resolved by Move, and
                // the next GatherInformation reassigns front and back fist before commands are
                // aimed.
                if (_currentMovement != Movement.Turn)
                {
                    SetAttackCommand();
                    _attackCommandGiven = true;
                }
                break;

            case GolemBehaviour.Attack:
                // Per-frame, time-scripted fist steering for the running attack.
                ExecuteAttack();
                break;

            case GolemBehaviour.Dance:
                if (_currentMovement == Movement.None)
                {
                    ChooseNextMovement();
                }
                break;

            default:
                Debug.LogError("You are dumb!");
                break;
        }
    }

    private void ResetFistCommands()
    {
        // reset SkillToPerformNext //
        _skillForFrontFist = GolemFist.FistSkill.None;
        // Idle defaults rebuilt each frame: fists fly back to their shoulders at idle speed, face
        // the body's direction and take the current mode. Attacks only override what they need.
        _skillForBackFist = GolemFist.FistSkill.None;
        
        _targetPosFrontFist = _frontShoulderPosition.position;
        _targetPosBackFist = _backShoulderPosition.position;
        _frontFistSpeed = _idleFistFlyingSpeed;
        _backFistSpeed = _idleFistFlyingSpeed;
        EntityController.Orientation defaultOrientation =
            _moveRight == true ? EntityController.Orientation.Right : EntityController.Orientation.Left;
        _frontFistOrientation = defaultOrientation;
        _backFistOrientation = defaultOrientation;

        

        _modeForFrontFist = _currentMode;
        _modeForBackFist = _currentMode;
    }
    #endregion

    #region Next Attack and Movement

    /// <summary>
    /// Chooses next attack from list according to probability. Probabilities dont add up to one in this case,
    /// instead they are treated as relative weights.
    /// According to the sum of all probabilities the next attack is chosen.
    /// </summary>
    /// <returns>chosen next attack</returns>
    private Attack ChooseNextAttack()
    {
        // A pending mode switch beats every other attack, and the initial fist spawn comes next.
        if (_nextMode != _currentMode)
        {
            if (_nextMode == Mode.Fire) return Attack.SwitchToFire;
            else return Attack.SwitchToNormal;
        }

        if (!_fistsSpawnedAtStart)
        {
            _fistsSpawnedAtStart = true;
            return Attack.SpawnFist;
        }

        // Collects only attacks whose preconditions hold this frame, picking the fire or normal
        // variant from the current mode.
        List<Attack> possibleAttacks = new List<Attack>();

        // create list of possible attacks //
        if (IsPunchPossible())
        {
            if (_isInFireMode) possibleAttacks.Add(Attack.FirePunch);
            else possibleAttacks.Add(Attack.Punch);
        }
        if (IsDoublePunchPossible())
        {
            if (_isInFireMode) possibleAttacks.Add(Attack.FireDoublePunch);
            else possibleAttacks.Add(Attack.DoublePunch);
        }
        if (IsClawPossible())
        {
            if (_isInFireMode) possibleAttacks.Add(Attack.FireClaw);
            else possibleAttacks.Add(Attack.Claw);
        }
        if (IsShockwavePossible())
        {
            if (_isInFireMode) possibleAttacks.Add(Attack.FireShockwave);
            else possibleAttacks.Add(Attack.Shockwave);
        }
        if (IsHomingPossible()) possibleAttacks.Add(Attack.FireHoming);
        if (IsThrowStonesPossible()) possibleAttacks.Add(Attack.ThrowStones);
        if (IsHailOfRocksPossible()) possibleAttacks.Add(Attack.HailOfRocks);
        if (IsSpawnFistPossible()) possibleAttacks.Add(Attack.SpawnFist);

        // choose next Attack with regard to probability //
        float randomFloat = (float)_rng.NextDouble();

        // Weights are normalized by their sum. Example: Punch 0.3 and Shockwave 0.6 sum to 0.9,
        // giving shares of 1/3 and 2/3. A draw of 0.5 fails Punch (0.5 ≥ 0.333) and passes
        // Shockwave (0.5 < 1.0).
        float accumulatedAttackProbability = 0f;
        foreach (Attack nextAttack in possibleAttacks)
        {
            accumulatedAttackProbability += _atkProbabilities[nextAttack];
        }

        float accumulated = 0f;
        foreach (Attack nextAttack in possibleAttacks)
        {
            float relativeProbabilityofAttack = _atkProbabilities[nextAttack] / accumulatedAttackProbability;
            if (randomFloat < accumulated + relativeProbabilityofAttack)
            {
                return nextAttack;
            }
            accumulated += relativeProbabilityofAttack;
        }

        // Reached when no attack qualifies, when all weights are zero (the shares become NaN and
        // every comparison fails), or when rounding leaves the draw just above the last cumulative
        // bound.
        return Attack.None; // else //
    }
    private bool IsChangeToFirePossible()
    {
        if (_isInFireMode) return false;
        else return true;
    }
    private bool IsChangeToNormalPossible()
    {
        if (!_isInFireMode) return false;
        else return true;
    }
    private bool IsSpawnFistPossible()
    {
        // A destroyed fist compares equal to null in Unity, so a killed fist counts as missing.
        // The health margin keeps the self-damage from spawning from getting close to killing the
        // golem.
        if ((_frontFist == null || _backFist == null) && _entityController.Stats.Health > _lifeLossWhenSpawningFist * 1.5f)
        {
            return true;
        }
        return false;
    }
    private bool IsPunchPossible()
    {
        bool lastAttackWasSeamAsThis = 
            ((Time.time - _lastAttackFinishedTimeStamp) < 0.2f) &&
            (_lastAttack == Attack.Punch || _lastAttack == Attack.FirePunch);
        if (!_consecutivePunchPossible && lastAttackWasSeamAsThis) return false;

        // Range is measured from the golem's own position to the player, not from the fist.
        if ((_playerPos - (Vector2)transform.position).magnitude > _shortRangeAttackRange) return false;
        // The front fist must be back at its shoulder, within 1 unit.
        if (!IsFrontFistReady()) return false;
        
        return true;
    }
    private bool IsDoublePunchPossible()
    {
        bool lastAttackWasSeamAsThis =
            Time.time - _lastAttackFinishedTimeStamp < 0.2f &&
            (_lastAttack == Attack.DoublePunch || _lastAttack == Attack.FireDoublePunch);
        if (!_consecutiveDoublePunchPossible && lastAttackWasSeamAsThis) return false;

        // No range check: both fists only need to be resting at their shoulders.
        if (!AreFistsReady()) return false;
        return true;
    }
    private bool IsClawPossible()
    {
        bool lastAttackWasSeamAsThis =
            Time.time - _lastAttackFinishedTimeStamp < 0.2f &&
            (_lastAttack == Attack.Claw || _lastAttack == Attack.FireClaw);
        if (!_consecutiveClawPossible && lastAttackWasSeamAsThis) return false;

        if ((_playerPos - (Vector2)transform.position).magnitude > _shortRangeAttackRange) return false;
        if (!IsFrontFistReady()) return false;
        return true;
    }
    private bool IsShockwavePossible()
    {
        // The body skill of the matching mode must be able to execute. The fists need not be
        // ready; only the ready ones slam.
        if (!_isInFireMode && !_entityController.SkillSet.GetSkillOfType<MultipleShockwaves>().CanExecute())
        {
            return false;
        }
        if (_isInFireMode && !_entityController.SkillSet.GetSkillOfType<FireMultipleShockwave>().CanExecute())
        {
            return false;
        }

        bool lastAttackWasSeamAsThis =
            Time.time - _lastAttackFinishedTimeStamp < 0.2f &&
            (_lastAttack == Attack.Shockwave || _lastAttack == Attack.FireShockwave);
        if (!_consecutiveShockwavePossible && lastAttackWasSeamAsThis) return false;

        return true;
    }
    private bool IsHailOfRocksPossible()
    {
        bool lastAttackWasSeamAsThis = 
            Time.time - _lastAttackFinishedTimeStamp < 0.2f &&
            _lastAttack == Attack.HailOfRocks;
        if (!_consecutiveHailOfRocksPossible && lastAttackWasSeamAsThis) return false;

        // Normal mode only, and it needs both fists at their shoulders.
        if (!AreFistsReady()) return false;
        if (_isInFireMode) return false;
        return true;
    }
    private bool IsHomingPossible()
    {
        bool lastAttackWasSeamAsThis =
            Time.time - _lastAttackFinishedTimeStamp < 0.2f &&
            _lastAttack == Attack.FireHoming;

        if (!_consecutiveHomingPossible && lastAttackWasSeamAsThis) return false;

        // Fire mode only, and it needs both fists at their shoulders.
        if (!AreFistsReady()) return false;
        if (!_isInFireMode) return false;
        return true;
    }
    private bool IsThrowStonesPossible()
    {
        bool lastAttackWasSeamAsThis =
            Time.time - _lastAttackFinishedTimeStamp < 0.2f &&
            _lastAttack == Attack.ThrowStones;

        if (!_consecutiveThrowStonesPossible && lastAttackWasSeamAsThis) return false;
        // Normal mode only. The body skill throws, so no fist needs to be ready.
        if (_isInFireMode) return false;
        return true;
    }

    /// <summary>
    /// When set, Start and every Turn face right regardless of the player's side.
    /// </summary>
    [SerializeField] private bool _alwaysLookRight;
    private void ChooseNextMovement()
    {
        float relativeProbabilityForeward = 0f;
        float relativeProbabilityBackward = 0f;

        // Positive while the golem is inside the bounds; these distances are checked against the
        // margin on each side.
        float distMid2Right = _rightLevelBounds.position.x - transform.position.x;
        float distMid2Left = transform.position.x - _leftLevelBounds.position.x;

        // Forward means the side the golem faces. When facing right, the right bound gates forward
        // and the left bound gates backward; when facing left, the mapping swaps.
        if (_moveRight)
        {
            if (distMid2Right > _maintainDistToLevelBoundaries) relativeProbabilityForeward = 1f;
            if (distMid2Left > _maintainDistToLevelBoundaries) relativeProbabilityBackward = 1f;
        }
        else
        {
            if (distMid2Right > _maintainDistToLevelBoundaries) relativeProbabilityBackward = 1f;
            if (distMid2Left > _maintainDistToLevelBoundaries) relativeProbabilityForeward = 1f;
        }

        // Example with weights 0.5 forward and 0.25 backward: the stand weight is 0.25. Facing
        // right within the margin of the right bound makes the forward weight 0 and the sum 0.5. A
        // draw below 0.25 moves backward, anything from 0.25 to 0.5 stands, and forward cannot be
        // picked.
        float weightedProbForeward = _moveForewardProbability * relativeProbabilityForeward;
        float weightedProbBackward = _moveBackwardProbability * relativeProbabilityBackward;
        // The stand weight ignores the bounds, so near both edges only standing remains possible.
        float weightedProbabilityStand = (1 - (_moveForewardProbability + _moveBackwardProbability));
        float sum = weightedProbForeward + weightedProbBackward + weightedProbabilityStand;

        // probabilities are considered to be relative to each other //
        float rndNmb = (float)_rng.NextDouble() * sum;
        // The draw is scaled by the sum, so the weights need not add up to 1 after the bounds
        // removed some of them.
        if (rndNmb < weightedProbForeward)
        {
            _currentMovementDuration =
                _minMovementDuration + (float)_rng.NextDouble() * (_maxMovementDuration - _minMovementDuration);
            _currentMovement = Movement.MoveForeward;
        }
        else if (rndNmb < weightedProbForeward + weightedProbBackward)
        {
            _currentMovementDuration =
                _minMovementDuration + (float)_rng.NextDouble() * (_maxMovementDuration - _minMovementDuration);
            _currentMovement = Movement.MoveBackward;
        }
        else
        {
            _currentMovementDuration =
                _minStandDuration + (float)_rng.NextDouble() * (_maxStandDuration - _minStandDuration);
            _currentMovement = Movement.StandStill;
        }
    }

    #endregion

    #region Attack Handling

    /// <summary>
    /// Sets Attack Command. Executed once per Attack (first frame of attacking)
    /// Commands are sent to fist (Position, Skill)
    /// </summary>
    private void SetAttackCommand()
    {
        // Called every frame of PrepareAttack once the turn is done. For attacks without a body
        // skill, the next frame's SwitchBehaviour moves on to Attack, so the command goes out
        // once. Attacks with a body skill reissue it each frame until the body controller reports
        // an Attack or Skill state.
        switch (_currentAttack)
        {
            case Attack.Punch:
                _skillForFrontFist = GolemFist.FistSkill.Punch;
                // The punch point is the player's position, with z set to -2 so the punch is drawn
                // in front.
                Vector3 point = _playerPos; // punchPoint //
                point.z = -2; // to make sure punch_ is in front of everything //
                _punchPosFrontFist.position = point;

                // Distance has to be at least this value to visually distinguish charge and punch.
                // Otherwise they look the same.
                if (_frontFist != null)
                {
                    // The distance includes any z difference. Example with a minimum of 2: fist at
                    // (0,0,-2) and point at (0.5,0,-2) are 0.5 apart, so the target is pushed to
                    // (2,0,-2) along the same direction.
                    Vector3 originToPoint_ = point - _frontFist.transform.position;
                    if (originToPoint_.magnitude < _minPunchLength)
                    {
                        _punchPosFrontFist.position = _frontFist.transform.position + originToPoint_.normalized * _minPunchLength;
                    }
                }
                break;

            case Attack.FirePunch:
                _skillForFrontFist = GolemFist.FistSkill.FirePunch;
                Vector3 firePoint = _playerPos; // fireballPoint //
                firePoint.z = -2; // ensures fireball is directed towards players body
                _punchPosFrontFist.position = firePoint;

                // Distance has to be at least this value to visually distinguish charge and punch.
                // Otherwise they look the same.
                if (_frontFist != null)
                {
                    Vector3 originToFirePoint = firePoint - _frontFist.transform.position;
                    if (originToFirePoint.magnitude < _minPunchLength)
                    {
                        _punchPosFrontFist.position = _frontFist.transform.position + originToFirePoint.normalized * _minPunchLength;
                    }
                }
                break;

            case Attack.DoublePunch:
                _skillForFrontFist = GolemFist.FistSkill.Punch;
                _skillForBackFist = GolemFist.FistSkill.Punch;
                Vector3 pointDouble = _playerPos;
                pointDouble.z = -2f;
                // Only the front punch point is moved to the player; the back fist aims at the
                // back punch transform where it stands.
                _punchPosFrontFist.position = pointDouble;

                // Distance has to be at least this value to visually distinguish charge and punch.
                // Otherwise they look the same.
                if (_frontFist != null)
                {
                    Vector3 originToPointDoubleP_ = pointDouble - _frontFist.transform.position;
                    if (originToPointDoubleP_.magnitude < _minPunchLength)
                    {
                        _punchPosFrontFist.position = _frontFist.transform.position + originToPointDoubleP_.normalized * _minPunchLength;
                    }
                }
                break;

            case Attack.FireDoublePunch:
                _skillForFrontFist = GolemFist.FistSkill.FirePunch;
                _skillForBackFist = GolemFist.FistSkill.FirePunch;
                Vector3 pointDoubleFire = _playerPos;
                pointDoubleFire.z = -2f;
                _punchPosFrontFist.position = pointDoubleFire;

                // Distance has to be at least this value to visually distinguish charge and punch.
                // Otherwise they look the same.
                if (_frontFist != null)
                {
                    Vector3 originToPointDoubleF_ = pointDoubleFire - _frontFist.transform.position;
                    if (originToPointDoubleF_.magnitude < _minPunchLength)
                    {
                        _punchPosFrontFist.position = _frontFist.transform.position + originToPointDoubleF_.normalized * _minPunchLength;
                    }
                }
                break;

            case Attack.Claw:
                // Only the skill is queued here; ExecuteAttack moves the fist to the claw
                // position.
                _skillForFrontFist = GolemFist.FistSkill.Claw;
                break;

            case Attack.FireClaw:
                // Only the skill is queued; ExecuteAttack adds no steering for FireClaw.
                _skillForFrontFist = GolemFist.FistSkill.FireClaw;
                break;

            case Attack.Shockwave:

                // Only fists already resting at their shoulders slam and are remembered.
                // PerformShockwaveDuringAttack steers only those, so a blocked fist is left out.
                if (IsFrontFistReady())
                {
                    _skillForFrontFist = GolemFist.FistSkill.Groundslam;
                    _frontFistWasReady = true;
                }
                if (IsBackFistReady())
                {
                    _skillForBackFist = GolemFist.FistSkill.Groundslam;
                    _backFistWasReady = true;
                }
                _entityController.Attack<MultipleShockwaves>();

                break;

            case Attack.FireShockwave:
                if (IsFrontFistReady())
                {
                    _skillForFrontFist = GolemFist.FistSkill.FireGroundslam;
                    _frontFistWasReady = true;
                }
                if (IsBackFistReady())
                {
                    _skillForBackFist = GolemFist.FistSkill.FireGroundslam;
                    _backFistWasReady = true;
                }
                _entityController.Attack<FireMultipleShockwave>();
                break;

            case Attack.HailOfRocks:
                // Only the front fist is commanded here; ExecuteAttack gives the back fist the
                // same skill about a third of a second later.
                _skillForFrontFist = GolemFist.FistSkill.HailOfRocks;
                if (_shelterFromHailOfRocks != null)
                {
                    _shelterFromHailOfRocks.Activate();
                }

                break;

            case Attack.FireHoming:
                _skillForFrontFist = GolemFist.FistSkill.FireHoming;
                _skillForBackFist = GolemFist.FistSkill.FireHoming;
                // Both current and next homing targets start at the anchor points.
                // PerformHomingDuringAttack then advances the next target past the player whenever
                // a fist comes within 2 units of it.
                _homingFrontFistCurrentTargetPos = _homingPosFrontFist.position;
                _homingBackFistCurrentTargetPos = _homingPosBackFist.position;
                _homingFrontFistNextTargetPos = _homingFrontFistCurrentTargetPos;
                _homingBackFistNextTargetPos = _homingBackFistCurrentTargetPos;
                break;

            case Attack.ThrowStones:
                // Handled entirely by the body skill; the fists keep their idle commands.
                _entityController.Attack<ThrowRocks>();
                break;

            case Attack.SpawnFist:
                // The creation effect is spawned even when both fists exist. In that case nothing
                // is spawned and the effect stays at the world origin.
                GameObject creationEffect = Instantiate(_fistCreationEffect);
                Vector3 position = Vector3.zero;

                // Play SFX //
                if (!string.IsNullOrEmpty(_spawnFistSound))
                {
                    // Attached to this object, so the sound follows the golem.
                    FMODUnity.RuntimeManager.PlayOneShotAttached(_spawnFistSound, gameObject);
                }

                // Spawn fist at shoulder pos that is free //
                if (_moveRight)
                {

                    // The empty slot nearest the facing side is filled first. Facing right, a
                    // missing right fist goes to the front shoulder, otherwise a missing left fist
                    // goes to the back shoulder; facing left mirrors this.
                    if (_fistRight == null)
                    {
                        position = _frontShoulderPosition.position;
                        _fistRight = SpawnGolemFist(position);
                    }
                    else if (_fistLeft == null)
                    {
                        position = _backShoulderPosition.position;
                        _fistLeft = SpawnGolemFist(position);
                    }
                }
                else
                {
                    if (_fistLeft == null)
                    {
                        position = _frontShoulderPosition.position;
                        _fistLeft = SpawnGolemFist(position);
                    }
                    else if (_fistRight == null)
                    {
                        position = _backShoulderPosition.position;
                        _fistRight = SpawnGolemFist(position);
                    }
                }

                creationEffect.transform.position = position;

                break;

            case Attack.SwitchToFire:
                // Only the body skill starts here; ExecuteAttack changes _currentMode at the
                // halfway point.
                _entityController.Attack<SwitchToFireMode>();
                break;

            case Attack.SwitchToNormal:
                _entityController.Attack<SwitchToNormalMode>();
                break;
            
            case Attack.None:
                break;

            default:
                Debug.LogError("Bist du deppad?");
                break;
        }
    }

    private GolemFist SpawnGolemFist(Vector3 position)
    {
        // The fist is created under the enemy container and kept inactive until ExecuteAttack
        // activates it after 1.08 s.
        GameObject fist = Instantiate(_fistPrefab, _enemyContainer);
        GolemFist fistScript = fist.GetComponent<GolemFist>();
        fistScript.gameObject.SetActive(false);
        fistScript.transform.position = position;

        // The search includes inactive children. The prefab must contain a HailOfRocks component,
        // or the following assignments fail with a null reference.
        HailOfRocks hail = fistScript.GetComponentInChildren<HailOfRocks>(true);
        hail._spawnPosLeft = _leftLevelBounds;
        hail._spawnPosRight = _rightLevelBounds;
        hail._shakeCameraHandle = _shakeCamHandle;
        // Spawning costs the golem _lifeLossWhenSpawningFist health per fist.
        _entityController.ReceiveDamage(_lifeLossWhenSpawningFist);

        return fistScript;
    }
    private void ExecuteAttack()
    {
        switch (_currentAttack)
        {
            case Attack.Punch:
                // For the first second the fist stays at its shoulder, where the reset defaults
                // send it, and only turns toward the punch point. Afterwards it flies to the point
                // at speed 1.
                if (_timeDuringCurrentBehaviour < 1.0f)
                {
                    _targetRotPosFrontFist = _punchPosFrontFist.position;
                    
                }
                else
                {
                    _targetPosFrontFist = _punchPosFrontFist.position;
                    _frontFistSpeed = 1f;
                }
                break;

            case Attack.FirePunch:
                if (_timeDuringCurrentBehaviour < 1.0f)
                {
                    _targetRotPosFrontFist = _punchPosFrontFist.position;
                }
                else
                {
                    _targetPosFrontFist = _punchPosFrontFist.position;
                    _frontFistSpeed = 1f;
                }
                break;

            case Attack.DoublePunch:
                if (_timeDuringCurrentBehaviour < 1.0f)
                {
                    _targetRotPosFrontFist = _punchPosFrontFist.position;
                    _targetRotPosBackFist = _punchPosBackFist.position;
                }
                else
                {
                    _targetPosFrontFist = _punchPosFrontFist.position;
                    _targetPosBackFist = _punchPosBackFist.position;
                    _frontFistSpeed = 1f;
                    _backFistSpeed = 1f;
                }
                break;
            
            
            case Attack.FireDoublePunch:
                if (_timeDuringCurrentBehaviour < 1.0f)
                {
                    _targetRotPosFrontFist = _punchPosFrontFist.position;
                    _targetRotPosBackFist = _punchPosBackFist.position;
                }
                else
                {
                    _targetPosFrontFist = _punchPosFrontFist.position;
                    _targetPosBackFist = _punchPosBackFist.position;
                    _frontFistSpeed = 1f;
                    _backFistSpeed = 1f;
                }
                break;

            case Attack.Claw:
                // For 1.8 s the front fist is sent to the claw position; after that the reset
                // defaults pull it back to the shoulder.
                if (_timeDuringCurrentBehaviour < 1.8f)
                {
                    _targetPosFrontFist = _clawPosFrontFist.position;
                }
                break;

            case Attack.Shockwave:
                PerformShockwaveDuringAttack();
                break;

            case Attack.FireShockwave:
                PerformShockwaveDuringAttack();
                break;

            case Attack.HailOfRocks:

                // The back fist receives its hail skill only in a window from about 0.33 s to 0.4
                // s, so it starts after the front fist. Both fists are driven to their hail
                // positions after 1 s.
                if (_timeDuringCurrentBehaviour > 0.33333f && _timeDuringCurrentBehaviour < 0.4f)
                {
                    _skillForBackFist = GolemFist.FistSkill.HailOfRocks;
                }
                if (_timeDuringCurrentBehaviour > 1.0f)
                {
                    _targetPosFrontFist = _hailOfRocksPosFrontFist.position;
                    _targetPosBackFist = _hailOfRocksPosBackFist.position;
                    _frontFistSpeed = 1f;
                    _backFistSpeed = 1f;
                }
                break;

            case Attack.FireHoming:
                PerformHomingDuringAttack();
                break;

            case Attack.SpawnFist:
                // Activates whichever fists exist after 1.08 s, which reveals the fist spawned
                // inactive by SpawnGolemFist. A fist that is already active is unaffected.
                if (_timeDuringCurrentBehaviour > 1.08f)
                {
                    if (_frontFist != null) _frontFist.gameObject.SetActive(true);
                    if (_backFist != null) _backFist.gameObject.SetActive(true);
                }
                break;

            case Attack.SwitchToFire:
                // The mode flips once more than half the attack duration has passed. With a 2 s
                // duration that happens after 1 s, and the animation layer follows the same frame.
                if (_timeDuringCurrentBehaviour / _currentAttackDuration > 0.5f)
                {
                    _currentMode = _nextMode;
                }
                break;

            case Attack.SwitchToNormal:
                if (_timeDuringCurrentBehaviour / _currentAttackDuration > 0.5f)
                {
                    _currentMode = _nextMode;
                }
                break;

            case Attack.None:
                break;

            case Attack.FireClaw:
                break;

            case Attack.ThrowStones:
                break;

            default:
                Debug.LogError("Bist du deppad?");
                break;
        }
    }

    /// <summary>
    /// For the first 1.4 s the fists that were ready rise slowly, at speed 0.1, to the upper points
    /// while turning toward the lower points. After that they slam down to the lower points at
    /// speed 1. Each faces the side of the body it is on.
    /// </summary>
    private void PerformShockwaveDuringAttack()
    {
        // Rotation targets aim down for both fists even if a fist was not ready, since a fist that
        // was not ready keeps its shoulder position target.
        if (_timeDuringCurrentBehaviour < 1.4f)
        {
            float upwardsShockwaveFlyingSpeed = 0.1f;
            _targetRotPosFrontFist = _shockwavePosFrontFistDown.position;
            _targetRotPosBackFist = _shockwavePosBackFistDown.position;
            if (_frontFistWasReady && _frontFist != null)
            {
                _targetPosFrontFist = _shockwavePosFrontFistUp.position;
                _frontFistSpeed = upwardsShockwaveFlyingSpeed;

                EntityController.Orientation orientation =
                    _frontFist.transform.position.x < transform.position.x ? EntityController.Orientation.Left : EntityController.Orientation.Right;
                _frontFistOrientation = orientation;
            }

            if (_backFistWasReady && _backFist != null)
            {
                _targetPosBackFist = _shockwavePosBackFistUp.position;
                _backFistSpeed = upwardsShockwaveFlyingSpeed;

                EntityController.Orientation orientation =
                    _backFist.transform.position.x < transform.position.x ? EntityController.Orientation.Left : EntityController.Orientation.Right;
                _backFistOrientation = orientation;
            }

        }
        else
        {
            if (_frontFistWasReady && _frontFist != null)
            {
                _targetPosFrontFist = _shockwavePosFrontFistDown.position;
                _frontFistSpeed = 1f;
                EntityController.Orientation orientation =
                    _frontFist.transform.position.x < transform.position.x ? EntityController.Orientation.Left : EntityController.Orientation.Right;
                _frontFistOrientation = orientation;
            }

            if (_backFistWasReady && _backFist != null)
            {
                _targetPosBackFist = _shockwavePosBackFistDown.position;
                _backFistSpeed = 1f;

                EntityController.Orientation orientation =
                    _backFist.transform.position.x < transform.position.x ? EntityController.Orientation.Left : EntityController.Orientation.Right;
                _backFistOrientation = orientation;
            }
        }
    }
    private void PerformHomingDuringAttack()
    {
        // The cooldown runs down every frame of the attack, including the first second.
        if (_homingSoundCooldown > 0f)
        {
            _homingSoundCooldown -= Time.deltaTime;
        }

        // Target distance check
        if (_frontFist != null)
        {
            // When a fist gets within 2 units of its next target, a new next target is projected
            // through the player from the fist's current committed target.
            float distFrontFistToTarget =
            ((Vector2)_frontFist.transform.position - _homingFrontFistNextTargetPos).magnitude;

            if (distFrontFistToTarget < 2)
            {
                _homingFrontFistNextTargetPos = FindNextHomingTargetPosition(_homingFrontFistCurrentTargetPos);
            }
        }
        if (_backFist != null)
        {
            float distBackFistToTarget = 
            ((Vector2)_backFist.transform.position - _homingBackFistNextTargetPos).magnitude;

            if (distBackFistToTarget < 2)
            {
                _homingBackFistNextTargetPos = FindNextHomingTargetPosition(_homingBackFistCurrentTargetPos);
            }
        }

        // Set fist position for next homing attack //
        if (_timeDuringCurrentBehaviour  < 1f)
        {
            // No launches during the first second. The cooldown is held at zero so the first
            // launch plays its sound, and each fist faces the side of the body it is on.
            _homingSoundCooldown = 0f;

            if (_frontFist != null)
            {
                EntityController.Orientation orientation =
                    _frontFist.transform.position.x < transform.position.x ? EntityController.Orientation.Left : EntityController.Orientation.Right;
                _frontFistOrientation = orientation;
            }

            if (_backFist != null)
            {
                EntityController.Orientation orientation =
                    _backFist.transform.position.x < transform.position.x ? EntityController.Orientation.Left : EntityController.Orientation.Right;
                _backFistOrientation = orientation;
            }
        }
        else
        {
            // Set correct FistTargetPositions and countdown till next homing //
            float newTime = (_timeDuringCurrentBehaviour - 1f);
            // The cycle starts after the first second. With a 3 s period the front fist commits to
            // its next target whenever t falls below 0.05 s, at 0, 3, 6 s and so on.
            float t = newTime % _homingPunchIntervall;
            if (t < 0.05f)
            {
                _homingFrontFistCurrentTargetPos = _homingFrontFistNextTargetPos;

                if (_homingSoundCooldown <= 0f)
                {
                    // Set to a quarter period (0.75 s), which is longer than the 0.05 s window, so
                    // a launch spanning several frames plays one sound.
                    _homingSoundCooldown = _homingPunchIntervall * 0.25f;
                    // Play SFX //
                    string sound = "";
                    sound = SelectRandomSoundOfList(_fireHomingSounds);

                    if (!string.IsNullOrEmpty(sound))
                    {
                        FMODUnity.RuntimeManager.PlayOneShotAttached(sound, gameObject);
                    }
                }

            }
            if (t < 0.3f)
            {
                // Speed 0.5 for the first 0.3 s of each launch; otherwise the idle speed from the
                // reset applies.
                _frontFistSpeed = 0.5f;
            }
            // Offset by half a period, so the back fist launches 1.5 s after the front one.
            // Example: newTime 1.52 gives (1.52 + 1.5) % 3 = 0.02, which triggers the back fist.
            float t2 = ((newTime + _homingPunchIntervall * 0.5f) % _homingPunchIntervall);
            if (t2 < 0.05f)
            {
                _homingBackFistCurrentTargetPos = _homingBackFistNextTargetPos;

                if (_homingSoundCooldown <= 0f)
                {
                    _homingSoundCooldown = _homingPunchIntervall * 0.25f;
                    // Play SFX //
                    string sound = "";
                    sound = SelectRandomSoundOfList(_fireHomingSounds);

                    if (!string.IsNullOrEmpty(sound))
                    {
                        FMODUnity.RuntimeManager.PlayOneShotAttached(sound, gameObject);
                    }
                }

            }
            if (t2 < 0.3f)
            {
                _backFistSpeed = 0.5f;
            }
        }

        // Set Commands //
        _targetPosFrontFist = _homingFrontFistCurrentTargetPos;
        _targetPosBackFist = _homingBackFistCurrentTargetPos;

        // Each fist flies toward its committed current target while turning toward its upcoming
        // next target. Dynamic orientation replaces the side-based orientation set above.
        _targetRotPosFrontFist = _homingFrontFistNextTargetPos;
        _targetRotPosBackFist = _homingBackFistNextTargetPos;

        _frontFistOrientation = EntityController.Orientation.Dynamic;
        _backFistOrientation = EntityController.Orientation.Dynamic;
    }

    private Vector2 _homingFrontFistNextTargetPos = Vector2.zero;
    private Vector2 _homingBackFistNextTargetPos = Vector2.zero;

    private Vector2 _homingFrontFistCurrentTargetPos = Vector2.zero;
    private Vector2 _homingBackFistCurrentTargetPos = Vector2.zero;

    private Vector2 FindNextHomingTargetPosition(Vector2 currentTargetPos)
    {
        // A player standing exactly on the current target gives a zero vector, whose normalized
        // form is zero, so the current target is returned unchanged.
        Vector2 targetToPlayer = _playerPos - currentTargetPos;
        float targetDistToPlayer = targetToPlayer.magnitude;
        // The overshoot past the player is capped at 4 and keeps the total jump at 12 once the
        // player is 8 or more units away. At 10 units the jump is 12, landing 2 past the player.
        // At 5 units it is 9, landing 4 past. At 15 units it is 12, stopping 3 short of the
        // player.
        float distFurtherThanPlayer = Mathf.Min(12f - targetDistToPlayer, 4f);

        return currentTargetPos + targetToPlayer.normalized * (targetDistToPlayer + distFurtherThanPlayer);
    }


    private void Move()
    {
        switch (_currentMovement)
        {
            case Movement.None:
                // None and StandStill both stop the body.
                _entityController.Move(0);
                _entityController.StopMoving();
                break;
            case Movement.StandStill:
                _entityController.Move(0);
                _entityController.StopMoving();
                break;
            case Movement.MoveForeward:
                // Forward and backward are relative to the facing. The flag tells the controller
                // which of the two is happening.
                _entityController.IsEntityMovingForeward = true;
                _entityController.Move(_moveRight ? 1 : -1);
                break;
            case Movement.MoveBackward:
                _entityController.IsEntityMovingForeward = false;   
                _entityController.Move(_moveRight ? -1 : 1);
                break;
            case Movement.Turn:

                // A Turn lasts one frame: it faces the player, or right when _alwaysLookRight is
                // set, then becomes None.
                if (_alwaysLookRight)
                {
                    _entityController.CurrentOrientation = EntityController.Orientation.Right;
                    _moveRight = true;
                }
                else if (_playerPos.x < transform.position.x)
                {
                    _entityController.CurrentOrientation = EntityController.Orientation.Left; // Left
                    _moveRight = false;
                }
                else
                {
                    _entityController.CurrentOrientation = EntityController.Orientation.Right; // Right
                    _moveRight = true;
                }
                _currentMovement = Movement.None;
                break;
            default:
                Debug.Log("A sechana Depp...");
                break;
        }
    }
    /// <summary>
    /// Pushes the frame's collected commands to the fists that exist. A skill is sent only when one
    /// was set this frame; position, rotation target, speed, orientation and mode are sent every
    /// frame.
    /// </summary>
    private void SetFistCommands()
    {
        if (_frontFist != null)
        {
            if (_skillForFrontFist != GolemFist.FistSkill.None)
            {
                _frontFist.SetNextSkill(_skillForFrontFist);
            }
            
            _frontFist.TargetPosition = _targetPosFrontFist;
            _frontFist.RotateTowardsTarget = _targetRotPosFrontFist;
            _frontFist.FlyingSpeed = _frontFistSpeed;
            _frontFist.SetParentOrientation(_frontFistOrientation);
            
            _frontFist.SetNextMode(_modeForFrontFist);
        }

        if (_backFist != null)
        {
            if (_skillForBackFist != GolemFist.FistSkill.None)
            {
                _backFist.SetNextSkill(_skillForBackFist);
            }
            
            _backFist.TargetPosition = _targetPosBackFist;
            _backFist.RotateTowardsTarget = _targetRotPosBackFist;
            _backFist.FlyingSpeed = _backFistSpeed;
            _backFist.SetParentOrientation(_backFistOrientation);

            _backFist.SetNextMode(_modeForBackFist);
        }
    }
    private bool AreFistsReady()
    {
        return IsFrontFistReady() && IsBackFistReady();
    }

    private bool IsFrontFistReady()
    {
        return IsFistReady(_frontFist, _frontShoulderPosition);
    }
    private bool IsBackFistReady()
    {
        return IsFistReady(_backFist, _backShoulderPosition);
    }
    /// <summary>
    /// Ready means the fist is within 1 unit of its shoulder in the x/y plane, with z ignored. A
    /// missing fist is never ready.
    /// </summary>
    private bool IsFistReady(GolemFist fist, Transform shoulderPos)
    {
        if (fist == null)
        {
            return false;
        }

        Vector2 dirFistToPos =
            new Vector2(shoulderPos.position.x, shoulderPos.position.y) -
            new Vector2(fist.transform.position.x, fist.transform.position.y);

        // Draws the fist-to-shoulder line in the Scene view as a visual aid for the readiness
        // check.
        Debug.DrawLine(shoulderPos.position, fist.transform.position, Color.cyan);

        if (dirFistToPos.magnitude < 1f)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
    #endregion

    #region Internal function/variable resetters

    private void ResetAttackVariables()
    {
        _frontFistWasReady = false;
        _backFistWasReady = false;
    }
    #endregion

    #region Behaviour Changer

    /// <summary>
    /// Method should always be used when changing golem behaviour and explicitly NEVER manually, 
    /// so that the rotation target positions of the fists are reset.
    /// </summary>
    /// <param name="nextBehaviour">golemBehaviour to switch to</param>
    private void ChangeBehaviourTo(GolemBehaviour nextBehaviour)
    {
        // Restarts the behaviour timer and zeroes the rotation targets. Without this, the next
        // behaviour would inherit the previous attack's aim and elapsed time.
        _startBehaviourTimestamp = Time.time;
        _currentBehaviour = nextBehaviour;
        _targetRotPosFrontFist = Vector2.zero;
        _targetRotPosBackFist = Vector2.zero;
    }
    #endregion

    #region Death

    /// <summary>
    /// When the golem is dead, its fists are killed as well and the body stops hovering.
    /// </summary>
    private void CheckForDeath()
    {
        // Runs every frame while dead and deals 1000 damage to each fist that still exists, so the
        // fists die with the body.
        if (_entityController.IsDead)
        {
            if (_frontFist != null)
            {
                EntityController frontFistEntity = _frontFist.gameObject.GetComponent<EntityController>();
                frontFistEntity.ReceiveDamage(1000);
            }
            if (_backFist != null)
            {
                EntityController backFistEntity = _backFist.gameObject.GetComponent<EntityController>();
                backFistEntity.ReceiveDamage(1000);
            }

            _bodyHover.enabled = false;
        }
    }
    #endregion

    #region Getter

    /// <summary>
    ///  Gets the CurrentBehaviour, can be used to be used for dissolve effect
    /// </summary>
    /// <returns>CurrentBehaviour</returns>
    public GolemBehaviour GetCurrentBehaviour()
    {
        return _currentBehaviour;
    }
    #endregion

    /// <summary>
    /// Static, so one random sequence is shared by all golems. It drives every behaviour, attack,
    /// movement and sound draw.
    /// </summary>
    private static System.Random _rng = new System.Random();
    
    #region FMOD

    /// <summary>
    /// When false, the fight opens with two SpawnFist attacks: one preset in Start and one from
    /// ChooseNextAttack, which then sets this flag.
    /// </summary>
    [SerializeField] private bool _fistsSpawnedAtStart;

    /// <summary>
    /// Returns an empty string for an empty list, and callers skip playing it. Otherwise it picks a
    /// uniform index, since Next excludes its upper bound.
    /// </summary>
    private string SelectRandomSoundOfList(List<string> sounds)
    {
        if (sounds.Count == 0)
        {
            return "";
        }
        if (sounds.Count == 1)
        {
            return sounds[0];
        }
        int index = _rng.Next(0, sounds.Count);
        return sounds[index];
    }

    #endregion
}
