/*
 * Drives one floating golem fist. Each frame it flies the fist toward TargetPosition through the
 * entity controller, slows it on the final stretch, and adds an idle bob while no skill is queued.
 * SetNextSkill queues a skill. Update keeps calling ExecuteSkill until HandleSkillStatus sees the
 * controller in an Attack or Skill state, then clears the skill once that state ends. While a
 * skill is pending or running, the fist turns toward RotateTowardsTarget and turns back
 * afterwards. On death it stops moving and plays its death particles once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;

public class GolemFist : MonoBehaviour
{
    /// <summary>
    /// Fly speed is cut only inside the radius _maxSpeedDist * _flyingSpeed around the goal, so the
    /// braking zone grows with the flying speed.
    /// </summary>
    [SerializeField] private float _maxSpeedDist = 2;
    private EntityController.Orientation _golemOrientation = EntityController.Orientation.Right;
    [SerializeField] private EntityController _entityController;
    [SerializeField] private BoxCollider2D _collider;
    [SerializeField] List<ParticleSystem> _deathParticles;
    private AiHelperFunctions _aiHelper;
    private Vector2 _targetPosition;
    private Vector2 _rotateTowardsTarget = Vector2.zero;
    private float _flyingSpeed = 0.1f;
    /// <summary>
    /// Static, so every fist draws from the same generator and gets its own hover phase.
    /// </summary>
    private static Random _rng = new Random();
    public Vector2 TargetPosition
    {
        get => _targetPosition;
        set => _targetPosition = value;
    }
    public Vector2 RotateTowardsTarget
    {
        get => _rotateTowardsTarget;
        set => _rotateTowardsTarget = value;
    }
    public float FlyingSpeed
    {
        get => _flyingSpeed;
        set => _flyingSpeed = value;
    }
    private const float horizontalFloatingFrequence = 1.0f;
    private const float horizontalFloatingAmplitude = 0.3f;
    private const float verticalFloatingFrequence = 1.8f;
    private const float verticalFloatingAmplitude = 0.5f;
    private float _hoverOffset;
    private int _skillStatus = 0; // indicates the state of executions. 0 -> Start executing skill immediately, 1 -> started execution of skill but didnt finish, 2 -> skill is about to be executed
    private FistSkill _nextSkill;
    private Golem.Mode _currentMode;
    private bool _deathAnimPlayed;

    public enum FistSkill
    {
        None,
        Punch,
        FirePunch,
        Claw,
        FireClaw,
        Groundslam,
        FireGroundslam,
        HailOfRocks,
        FireHoming
    }

    void Start()
    {
        // Starting at its own position keeps the fist in place until someone assigns
        // TargetPosition.
        _targetPosition = transform.position;
        if (!_entityController.IsMovingRight())
        {
            _golemOrientation = EntityController.Orientation.Left;
        }
        if (_aiHelper == null)
        {
            _aiHelper = new AiHelperFunctions(GameObject.FindGameObjectWithTag("Player"), GetComponent<BoxCollider2D>().size);
        }
        _entityController.CurrentOrientation = _golemOrientation;
        // A random phase in [0, 1.8) seconds keeps several fists from bobbing in sync.
        _hoverOffset = (float)_rng.NextDouble() * Mathf.Max(1.0f, verticalFloatingFrequence);
    }
    private void Update()
    {
        if (_entityController.IsDead)
        {
            // The death branch returns early, so none of the movement, skill or rotation code runs
            // after death.
            _collider.isTrigger = false;
            _entityController.Move(0);
            _entityController.StopMoving();
            // The latch keeps the particles from restarting every frame while dead.
            if (!_deathAnimPlayed)
            {
                foreach (var deathParticle in _deathParticles)
                {
                    deathParticle.Play();
                }
                _deathAnimPlayed = true;
            }
            return;
        }
        Vector2 targetPosOffset = CalcTargetPosOffset();
        // Status runs before execution, so on the frame the controller enters Attack or Skill the
        // status drops to 1 and Attack is not called again.
        HandleSkillStatus();
        if (_nextSkill != FistSkill.None && _skillStatus ==2)
        {
            ExecuteSkill(_nextSkill);
        }
        // try to fly to target position with speed
        Vector2 diffToTargetPos = _targetPosition + targetPosOffset - (Vector2)transform.position;
        // With defaults 2 * 0.1 = 0.2 units. At a distance of 0.1 the ratio is 0.5 and the fist
        // flies at 0.05, so speed falls linearly to zero at the goal.
        var dist = _maxSpeedDist * _flyingSpeed;
        var magnitude = diffToTargetPos.magnitude;
        if (magnitude > dist)
        {
            _entityController.Fly(diffToTargetPos, _flyingSpeed);
        }
        else
        {
            var ratio = magnitude / dist;
            _entityController.Fly(diffToTargetPos, _flyingSpeed * ratio);
        }
        // Layer 0 for Normal mode and layer 1 for any other mode, reapplied every frame.
        _entityController.AnimLayer = _currentMode == Golem.Mode.Normal ? 0 : 1;
        // handle rotation
        var orientation = _golemOrientation;
        if (orientation == EntityController.Orientation.Default) // if golem has no predefined orientation, face towards target pos
        {
            orientation = _rotateTowardsTarget.x - transform.position.x > 0 ? EntityController.Orientation.Right : EntityController.Orientation.Left;
        }
        // Both coordinates must be non-zero for the fist to turn toward the target; otherwise it
        // eases back to identity rotation.
        if (_rotateTowardsTarget.x != 0 && _rotateTowardsTarget.y != 0)
        {
            if (_skillStatus == 1 || _skillStatus == 2) // if skill is still being executed or about to be executed, turn towards target point
            {
                var diffToTarget = _rotateTowardsTarget - new Vector2(transform.position.x, transform.position.y);
                var dir = diffToTarget.normalized;
                // The reference axis follows the facing side, so a left-facing fist measures the
                // turn from its own forward direction.
                var q = Quaternion.FromToRotation(orientation == EntityController.Orientation.Right ? Vector3.right : Vector3.left, dir);
                // The turn is limited to 90 degrees per second, so aiming and returning are
                // gradual.
                transform.rotation = Quaternion.RotateTowards(transform.rotation, q, 90 * Time.deltaTime);
            }
            else // rotate back to normal
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.identity, 90 * Time.deltaTime);
        }
        else
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.identity, 90 * Time.deltaTime);
        _entityController.CurrentOrientation = orientation;
    }
    /// <summary>
    /// Returns a bobbing offset only while idle (status 0, no skill). For example, sin(t·π/1.0)·0.3
    /// repeats every 2 s and sin(t·π/1.8)·0.5 every 3.6 s, tracing a non-repeating-looking loop.
    /// </summary>
    private Vector2 CalcTargetPosOffset()
    {
        if (_skillStatus == 0 && _nextSkill == FistSkill.None) // stand still and float on spot
        {
            // make the hand bob on different frequences on different axis
            var horizontalOffset = Mathf.Sin((Time.time + _hoverOffset) * Mathf.PI / horizontalFloatingFrequence) * horizontalFloatingAmplitude;
            var verticalOffset = Mathf.Sin((Time.time + _hoverOffset) * Mathf.PI / verticalFloatingFrequence) * verticalFloatingAmplitude;
            return new Vector2(horizontalOffset, verticalOffset);
        }
        return Vector2.zero;
    }
    /// <summary>
    /// Moves the status 2 → 1 when the controller's state becomes Attack or Skill, and 1 → 0 with
    /// the skill cleared when the state leaves both. Status 2 waits indefinitely for the state
    /// change.
    /// </summary>
    private void HandleSkillStatus()
    {
        var currentState = _entityController.GetCurrentState();
        if (_skillStatus == 2) // next skill is about to be executed
        {
            if (currentState == StateType.Attack || currentState == StateType.Skill) // execution has started
                _skillStatus = 1;
        }else if(_skillStatus ==1)
        {
            if (currentState != StateType.Attack && currentState != StateType.Skill) // all executions are done
            {
                _skillStatus = 0;
                _nextSkill = FistSkill.None;
            }
        }
    }
    /// <summary>
    /// FistSkill.None and any value without a case do nothing.
    /// </summary>
    private void ExecuteSkill(FistSkill skill)
    {
        switch (skill)
        {
            case FistSkill.Punch:
                _entityController.Attack<Punch>();
                break;
            case FistSkill.FirePunch:
                _entityController.Attack<FirePunch>();
                break;
            case FistSkill.HailOfRocks:
                _entityController.Attack<HailOfRocks>();
                break;
            case FistSkill.Claw:
                _entityController.Attack<Claw>();
                break;
            case FistSkill.FireClaw:
                _entityController.Attack<FireClaw>();
                break;
            case FistSkill.Groundslam:
                _entityController.Attack<Groundslam>();
                break;
            case FistSkill.FireGroundslam:
                _entityController.Attack<FireGroundslam>();
                break;
            case FistSkill.FireHoming:
                _entityController.Attack<FireHoming>();
                break;
        }
    }
    /// <summary>
    /// A call during a running skill resets the status to 2, so the new skill fires on the next
    /// frame.
    /// </summary>
    public void SetNextSkill(FistSkill skill)
    {
        _skillStatus = 2;
        _nextSkill = skill;
    }

    public void SetNextMode(Golem.Mode mode)
    {
        // The early return keeps repeated calls with the same mode from restarting the "Move"
        // animation.
        if (_currentMode == mode)
            return;
        _currentMode = mode;

        _entityController.AnimLayer = _currentMode == Golem.Mode.Normal ? 0 : 1;
        _entityController.Play("Move");
    }
    public void SetParentOrientation(EntityController.Orientation orientation)
    {
        _golemOrientation = orientation;
    }
}
