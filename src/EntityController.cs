using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

/// <summary>
/// The body of every entity: its brain (PlayerController or an enemy script) calls these methods,
/// and they hand on to UnityPhysics, the Animator, the SkillSet, EntityStats and the state
/// machine. Sits on the entity's root beside UnityPhysics, Rigidbody2D, BoxCollider2D and
/// EntityStats; the Animator may sit on a child. Facing is the sign of this object's
/// transform.localScale.x, which every hitbox multiplies its offset by.
/// </summary>
public class EntityController : MonoBehaviour
{
    /// <summary>
    /// Right and Left hold the facing; Dynamic faces the way the entity moves. Default is the same
    /// value as Dynamic.
    /// </summary>
    public enum Orientation
    {
        Right,
        Left,
        Dynamic,
        Default = Dynamic
    }

    [SerializeField] private UnitFaction _unitFaction;
    [SerializeField] private Animator _animator;
    [SerializeField] private SkillSet _skillSet;

    /// <summary>
    /// FMOD event paths played by PlaySound; the index is the SoundType value, an empty entry or a
    /// missing index plays nothing.
    /// </summary>
    [SerializeField] [EventRef] private List<string> _sounds = new List<string>();

    /// <summary>
    /// Pushed in the facing direction by the dash animation's ApplyDashForce event.
    /// </summary>
    [SerializeField] private ForceOverTime _dashForce = new ForceOverTime
    {
        InitialVelocity = new Vector2(15, 0),
        Duration = 0.2f,
        DisableInput = true,
        VelocityFunction = ForceFunction.Linear
    };

    /// <summary>
    /// Knockback from touching an entity of another faction, pushed away from it.
    /// </summary>
    [SerializeField] private ForceOverTime _contactKnockback = new ForceOverTime
    {
        InitialVelocity = new Vector2(6, 0.5f),
        Duration = 0.3f,
        DisableInput = true,
        VelocityFunction = ForceFunction.Linear
    };

    /// <summary>
    /// After contact or spike damage, further contact damage is ignored for this many seconds.
    /// </summary>
    [SerializeField] private float _contactDamageCooldown = 1f;

    private StateMachine _stateMachine;
    private UnityPhysics _unityPhysics;
    private EntityStats _stats;
    private int _lookDirection;
    private float _immobilizedUntil;
    private float _contactDamageTimer;
    private EntityController _lastHitEntity;
    private string _currentMapTileId;
    private bool _deathFinished;
    private int _attackFrame = -1;

    public Orientation CurrentOrientation { get; set; } = Orientation.Dynamic;

    /// <summary>
    /// False while walking backwards: then movement does not turn the entity around.
    /// </summary>
    public bool IsEntityMovingForeward { get; set; } = true;

    /// <summary>
    /// True until a map tile takes the player icon; set again when that tile is left or a room is
    /// loaded.
    /// </summary>
    public bool PlayerIconTileChange { get; set; } = true;

    public int AnimLayer { get; set; }

    public UnityPhysics OurUnityPhysics
    {
        get
        {
            if (_unityPhysics == null)
            {
                _unityPhysics = GetComponent<UnityPhysics>();
            }
            return _unityPhysics;
        }
    }

    public Animator Anim
    {
        get
        {
            if (_animator == null)
            {
                _animator = GetComponentInChildren<Animator>();
            }
            return _animator;
        }
    }

    public SkillSet SkillSet
    {
        get
        {
            if (_skillSet == null)
            {
                _skillSet = GetComponentInChildren<SkillSet>();
            }
            return _skillSet;
        }
    }

    /// <summary>
    /// Read lazily, as SkillSet.Awake may add skills before this component's Awake has run.
    /// </summary>
    public EntityStats Stats
    {
        get
        {
            if (_stats == null)
            {
                _stats = GetComponent<EntityStats>();
            }
            return _stats;
        }
    }

    public bool IsDead => Stats.Health <= 0;

    /// <summary>
    /// Flux above MaxFlux blocks the fire skills until it is cleared.
    /// </summary>
    public bool HasFluxOverflow => Stats.Flux > Stats.MaxFlux;

    private void Awake()
    {
        _stateMachine = new StateMachine(this);
        if (Stats != null)
        {
            LoadStates();
        }
    }

    /// <summary>
    /// Loads the states again once every component of the entity has woken.
    /// </summary>
    private void Start()
    {
        LoadStates();
    }

    private void Update()
    {
        // A death report lasts one frame, and Death cannot replace every state, so it is sent
        // again each frame until the machine takes it.
        if (IsDead)
        {
            _stateMachine.ReportInput(StateType.Death);
        }

        _stateMachine.UpdateCurrentState();
        UpdateFacing();
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        if (IsDead || Time.time < _contactDamageTimer)
        {
            return;
        }

        Spike spike = collision.GetComponent<Spike>();
        if (spike != null)
        {
            ForceOverTime knockback = new ForceOverTime
            {
                InitialVelocity = spike.GetVelocity(),
                Duration = spike.GetDuration(),
                DisableInput = spike.GetDisableInput(),
                VelocityFunction = spike.GetForceFunction()
            };
            ReceiveContactDamage(spike.transform, null, spike.GetDamage(), knockback);
            return;
        }

        EntityController other = collision.GetComponent<EntityController>();
        if (other != null && other != this && !other.IsDead && other.GetUnitFaction() != _unitFaction
            && other.Stats.ContactDamage > 0)
        {
            ReceiveContactDamage(other.transform, other, other.Stats.ContactDamage, _contactKnockback);
        }
    }

    #region Facing

    public bool IsMovingRight()
    {
        return transform.localScale.x >= 0;
    }

    /// <summary>
    /// Walking backwards keeps the facing; the dead zone keeps it for near-zero input.
    /// </summary>
    private void SetLookDirection(float x)
    {
        if (!IsEntityMovingForeward)
        {
            return;
        }
        if (x > .001f)
        {
            _lookDirection = 1;
        }
        else if (x < -.001f)
        {
            _lookDirection = -1;
        }
    }

    private void UpdateFacing()
    {
        if (!_stateMachine.CanCurrentlyFlip())
        {
            return;
        }

        // Until the entity has moved, Dynamic keeps the facing it was placed with.
        bool lookRight = _lookDirection == 0 ? IsMovingRight() : _lookDirection > 0;
        if (CurrentOrientation == Orientation.Right)
        {
            lookRight = true;
        }
        else if (CurrentOrientation == Orientation.Left)
        {
            lookRight = false;
        }

        if (lookRight != IsMovingRight())
        {
            Vector3 scale = transform.localScale;
            scale.x = -scale.x;
            transform.localScale = scale;
        }
    }

    #endregion

    #region Movement

    public Vector2 GetVelocity()
    {
        return OurUnityPhysics.MovementVelocity;
    }

    public bool IsGrounded()
    {
        return OurUnityPhysics.IsGrounded;
    }

    public GameObject GetGround()
    {
        return OurUnityPhysics.Ground;
    }

    /// <summary>
    /// moveAxisValue runs from -1 to 1; while immobilized or dead the entity is held still.
    /// </summary>
    public void Move(float moveAxisValue)
    {
        if (Time.time < _immobilizedUntil || IsDead)
        {
            moveAxisValue = 0;
        }
        SetLookDirection(moveAxisValue);
        OurUnityPhysics.Move(moveAxisValue);
    }

    /// <summary>
    /// Asks for the TakeOff state, which starts the jump; only while the body may jump (on the
    /// ground or within its coyote time) and is not immobilized.
    /// </summary>
    public void Jump()
    {
        if (Time.time < _immobilizedUntil || !OurUnityPhysics.CanJump)
        {
            return;
        }
        _stateMachine.ReportInput(StateType.TakeOff);
    }

    public void ReleaseJump()
    {
        OurUnityPhysics.ReleaseJump();
    }

    /// <summary>
    /// Asks for the Dash state; its animation's ApplyDashForce event pushes the entity.
    /// </summary>
    public void Dash()
    {
        _stateMachine.ReportInput(StateType.Dash);
    }

    public void Fly(Vector2 flyDirection, float flyingSpeed)
    {
        if (Time.time < _immobilizedUntil)
        {
            flyingSpeed = 0;
        }
        SetLookDirection(flyDirection.x);
        OurUnityPhysics.Fly(flyDirection, flyingSpeed);
    }

    public void SetFlying(bool isFlying)
    {
        OurUnityPhysics.SetFlying(isFlying);
    }

    public void StopMoving(bool entirely = false)
    {
        OurUnityPhysics.StopMoving(entirely);
    }

    public void ClearForcePool()
    {
        OurUnityPhysics.ClearForcePool();
    }

    /// <summary>
    /// The body may still jump for timeInSeconds, as if it had just left the ground.
    /// </summary>
    public void SetGroundedTimer(float timeInSeconds)
    {
        OurUnityPhysics.SetStillGroundedTimer(timeInSeconds);
    }

    public void PauseRigidBody()
    {
        OurUnityPhysics.PauseRigidBody();
    }

    public void ResumeRigidBody()
    {
        OurUnityPhysics.ResumeRigidBody();
    }

    /// <summary>
    /// Adds a copy of force, so one serialized entry can push several entities. inLookDirection
    /// mirrors it when this entity faces left; targetIsLeft mirrors it when the target stands left
    /// of the attacker, pushing it away; stampTime starts it now; clearForces drops the running
    /// forces first.
    /// </summary>
    public void ApplyForce(ForceOverTime force, bool inLookDirection = false, bool targetIsLeft = false,
        bool stampTime = true, bool clearForces = false)
    {
        ForceOverTime copy = new ForceOverTime
        {
            InitialVelocity = force.InitialVelocity,
            Duration = force.Duration,
            StartTimeStap = stampTime ? Time.time : force.StartTimeStap,
            DisableInput = force.DisableInput,
            VelocityFunction = force.VelocityFunction
        };

        if (inLookDirection && !IsMovingRight())
        {
            copy.InitialVelocity = new Vector2(-copy.InitialVelocity.x, copy.InitialVelocity.y);
        }
        if (targetIsLeft)
        {
            copy.InitialVelocity = new Vector2(-copy.InitialVelocity.x, copy.InitialVelocity.y);
        }

        if (clearForces)
        {
            OurUnityPhysics.ClearForcePool();
        }
        OurUnityPhysics.ApplyForce(copy);
    }

    public void ApplyDashForce()
    {
        ApplyForce(_dashForce, true);
    }

    /// <summary>
    /// Movement and jumps are ignored for time seconds.
    /// </summary>
    public void ReceiveImmobilize(float time)
    {
        _immobilizedUntil = Mathf.Max(_immobilizedUntil, Time.time + time);
    }

    #endregion

    #region Animation

    /// <summary>
    /// Restarts state on the current AnimLayer at normalizedTime.
    /// </summary>
    public void Play(string state, float normalizedTime = 0)
    {
        Anim.Play(state, AnimLayer, normalizedTime);
    }

    public void SetAnimationSpeed(float speed)
    {
        Anim.speed = IsDead ? 1 : speed;
    }

    /// <summary>
    /// A disabled Animator holds its pose; the speed set by SetAnimationSpeed is kept.
    /// </summary>
    public void PauseAnimation()
    {
        Anim.enabled = false;
    }

    public void ResumeAnimation()
    {
        Anim.enabled = true;
    }

    public void PlaySound(SoundType soundType)
    {
        int index = (int)soundType;
        if (index >= 0 && index < _sounds.Count && !string.IsNullOrEmpty(_sounds[index]))
        {
            RuntimeManager.PlayOneShotAttached(_sounds[index], gameObject);
        }
    }

    #endregion

    #region Skills and states

    /// <summary>
    /// Does nothing while an attack, skill, dash, hit or death runs, or once a skill was asked for
    /// this frame. Otherwise, if T is learned and can execute, it becomes the active skill and its
    /// state (Attack or Skill, by its SkillType) is asked for.
    /// </summary>
    public void Attack<T>() where T : Skill
    {
        StateType current = _stateMachine.GetCurrentState();
        if (_attackFrame == Time.frameCount || current == StateType.Attack || current == StateType.Skill
            || current == StateType.Dash || current == StateType.Hit || current == StateType.Death)
        {
            return;
        }

        Skill skill = SkillSet.GetSkillOfType<T>();
        if (skill == null || !skill.CanExecute())
        {
            return;
        }

        SkillSet.SetActiveSkill<T>();
        _attackFrame = Time.frameCount;
        _stateMachine.ReportInput(skill.SkillType == SkillType.Attack ? StateType.Attack : StateType.Skill);
    }

    public void SendMessageToSkill<T>(string message) where T : Skill
    {
        SkillSet.SendMessage<T>(message);
    }

    /// <summary>
    /// Learns the skill by name (activating its child in the SkillSet) and records the name in
    /// Stats.SkillNames.
    /// </summary>
    public void AddSkill(string skillName)
    {
        SkillSet.AddSkill(skillName);
        if (!Stats.SkillNames.Contains(skillName))
        {
            Stats.SkillNames.Add(skillName);
        }
    }

    /// <summary>
    /// Activates the skills named in Stats.SkillNames, after the stats were loaded.
    /// </summary>
    public void LoadSkills()
    {
        SkillSet.AddSerialisedSkills(Stats.SkillNames);
    }

    public void AddState(StateType stateType)
    {
        if (!Stats.AllowedStateTypes.Contains(stateType))
        {
            Stats.AllowedStateTypes.Add(stateType);
        }
        LoadStates();
    }

    /// <summary>
    /// The state machine shares the Stats list, so states added later are allowed at once.
    /// </summary>
    public void LoadStates()
    {
        _stateMachine.AllowedStateTypes = Stats.AllowedStateTypes;
    }

    public StateType GetCurrentState()
    {
        return _stateMachine.GetCurrentState();
    }

    #endregion

    #region Stats

    public int GetCurrentHp()
    {
        return Stats.Health;
    }

    public int GetMaxHp()
    {
        return Stats.MaxHealth;
    }

    /// <summary>
    /// Heals up to MaxHealth, so 9999 is a full heal.
    /// </summary>
    public void ReceiveHp(int hp)
    {
        Stats.Health = Mathf.Clamp(Stats.Health + hp, 0, Stats.MaxHealth);
    }

    /// <summary>
    /// Every fourth piece becomes one more full heart of MaxHealth.
    /// </summary>
    public void ReceiveHeartPiece(int amount)
    {
        Stats.HeartPieces += amount;
        while (Stats.HeartPieces >= 4)
        {
            Stats.HeartPieces -= 4;
            Stats.MaxHealth += 1;
            Stats.Health += 1;
        }
    }

    public int GetCurrentHeartPieceAmount()
    {
        return Stats.HeartPieces;
    }

    public void ReceiveFlux(int flux)
    {
        Stats.Flux = Mathf.Max(0, Stats.Flux + flux);
    }

    public void ClearFlux()
    {
        Stats.Flux = 0;
    }

    public UnitFaction GetUnitFaction()
    {
        return _unitFaction;
    }

    #endregion

    #region Damage

    /// <summary>
    /// Lowers Health (not below 0) and asks for Hit, or for Death when it reaches 0; a DeathTrigger
    /// on this entity then relays the death. A dead entity takes no more damage.
    /// </summary>
    public void ReceiveDamage(int damage)
    {
        if (IsDead)
        {
            return;
        }

        Stats.Health = Mathf.Max(0, Stats.Health - damage);
        if (!IsDead)
        {
            _stateMachine.ReportInput(StateType.Hit);
            return;
        }

        _stateMachine.ReportInput(StateType.Death);
        DeathTrigger deathTrigger = GetComponent<DeathTrigger>();
        if (deathTrigger != null)
        {
            deathTrigger.TriggerAll();
        }
    }

    /// <summary>
    /// The entity whose touch damaged this one last, while its contact-damage cooldown runs, or null.
    /// </summary>
    public EntityController GetLastHitEntity()
    {
        return Time.time < _contactDamageTimer ? _lastHitEntity : null;
    }

    /// <summary>
    /// Called by DeathState once the death animation has played; ends a non-player entity.
    /// </summary>
    public void DeathAnimationFinished()
    {
        if (_deathFinished)
        {
            return;
        }
        _deathFinished = true;
        Destroy(gameObject);
    }

    private void ReceiveContactDamage(Transform source, EntityController sourceEntity, int damage, ForceOverTime knockback)
    {
        _contactDamageTimer = Time.time + _contactDamageCooldown;
        _lastHitEntity = sourceEntity;
        ApplyForce(knockback, false, transform.position.x < source.position.x);
        ReceiveDamage(damage);
    }

    #endregion

    #region Map

    public void UpdateMapTileId(string mapTileId)
    {
        _currentMapTileId = mapTileId;
    }

    public string GetCurrentMapTileId()
    {
        return _currentMapTileId;
    }

    /// <summary>
    /// Keeps the lower alpha of a tile seen before: 0 is fully open.
    /// </summary>
    public void AddDiscoveredTile(string mapTileId, float alpha)
    {
        Dictionary<string, float> tiles = Stats.DiscoveredMapTiles;
        if (tiles.TryGetValue(mapTileId, out float known))
        {
            alpha = Mathf.Min(known, alpha);
        }
        tiles[mapTileId] = alpha;
    }

    public Dictionary<string, float> GetDiscoveredMapTiles()
    {
        return Stats.DiscoveredMapTiles;
    }

    #endregion
}
