/*
 * Drives the left golem fist on a repeating cycle. At fixed times in each cycle it queues a rock
 * throw and a punch. Each frame it sets the fist's goal to the shoulder at low speed, then
 * overrides it during short windows after each skill. The fist's facing comes from the direction
 * the golem was moving at start.
 */
using UnityEngine;

public class GolemStuck : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private BoxCollider2D _collider;
    [SerializeField] private EntityController _entityController;
    [SerializeField] GolemFist _fistLeft;
    [SerializeField] Transform _leftShoulderPosition;
    private AiHelperFunctions _aiHelper;
    [SerializeField] Transform _punchPosition;
    [SerializeField] Transform _hailOfRockPosition;
    [Header("Move Behaviour")]
    [SerializeField] private float _attackRange = 2.5f;
    private bool _moveRight = true;
    [SerializeField] private float _attackIntervall = 20.0f;
    /// <summary>
    /// The −1000 start values make the first windows fire and keep the post-skill overrides
    /// inactive until a skill has been queued.
    /// </summary>
    private float _punchExecutedTimestamp = -1000;
    private float _hailOfRockExecutedTimestamp = -1000;
    private enum Attack
    {
        NormalAttack,
        Shockwave,
        SideSlash,
        ChargeAttack
    }
    private enum Movement
    {
        StandStill,
        WalkForeward,
        WalkBackward
    }
    private enum GolemBehaviour
    {
        Awake,
        Attack
    }
    private static System.Random _rng = new System.Random();
    void Start()
    {
        var player = GameObject.FindGameObjectWithTag("Player");
        if (!_entityController.IsMovingRight())
        {
            _moveRight = false;
        }
        if (_aiHelper == null)
        {
            _aiHelper = new AiHelperFunctions(player, GetComponent<BoxCollider2D>().size);
        }
    }
    void GatherInformation()
    {
    }
    private void Update()
    {
        GatherInformation();

        // With the default 20 s interval, the rock throw falls in the first second of each cycle
        // and the punch between seconds 10 and 11.
        var mod = Time.time % _attackIntervall;
        var delta = Time.time - _punchExecutedTimestamp;
        // Once a skill is queued, its timestamp blocks it for 1 s, which outlasts the 1 s window,
        // so each skill fires once per cycle.
        if (delta > 1.0f)
        {
            if (mod > 10.0f && mod < 11.0f)
            {
                _fistLeft.SetNextSkill(GolemFist.FistSkill.Punch);
                _punchExecutedTimestamp = Time.time;
            }
        }
        var delta2 = Time.time - _hailOfRockExecutedTimestamp;
        if (delta2 > 1.0f)
        {
            if (mod < 1.0f)
            {
                _fistLeft.SetNextSkill(GolemFist.FistSkill.HailOfRocks);
                _hailOfRockExecutedTimestamp = Time.time;
            }
        }

        // The shoulder is the default goal; the later assignments below override it, and the last
        // one to run wins.
        _fistLeft.TargetPosition = _leftShoulderPosition.position;
        _fistLeft.FlyingSpeed = .1f;
        // Between 1 and 2 s after the punch was queued, the fist flies at full speed to the punch
        // position.
        if (delta > 1.0f && delta < 2.0f)
        { // fly to target position after punch: better animation
            _fistLeft.TargetPosition = _punchPosition.position;
            _fistLeft.FlyingSpeed = 1f;
        }
        // For the first half second the fist moves at half speed toward the throw position, then
        // at full speed until 5 s after queueing.
        if (delta2 > 0.0f && delta2 < .5f)
        { // rotate to target: better animation (less rotate) 
            _fistLeft.TargetPosition = _hailOfRockPosition.position;
            _fistLeft.FlyingSpeed = .5f;
        }
        else if (delta2 > .5f && delta2 < 5f)
        { // fly to target position after throwing the rock: better animation (look at golem)
            _fistLeft.TargetPosition = _hailOfRockPosition.position;
            _fistLeft.FlyingSpeed = 1f;
        }

        // Sent every frame, but _moveRight is set only in Start, so the facing never changes.
        _fistLeft.SetParentOrientation(_moveRight ? EntityController.Orientation.Right : EntityController.Orientation.Left);
    }
}
