/*
 * Ground-slam skill with two separate effects. DoExecuteSkill() shakes the camera and hits a box
 * around the entity: each entity of another faction takes damage and knockback, at most once
 * between AttackStarted calls. The "spawnShockwave" message spawns an EarthShockwave projectile
 * under a shared container, passing it the same damage and knockback. The "playSound" message
 * plays the single configured event. Awake finds or creates that container, so spawning relies on
 * Awake having run.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Shockwave : Skill
{ 
    /// <summary>
    /// This list is used for both the direct hit and the spawned wave.
    /// </summary>
    [SerializeField] private List<ForceOverTime> _enemyKnockback = new List<ForceOverTime>();
    [SerializeField] private BoxCollider2D Collider;

    [Header("CameraShake")]
    [SerializeField] private ShakeCam _camHandle;
    [SerializeField] private float _shakeStrength = 3f;
    [SerializeField] private float _shakeSpeed = 1.5f;
    [SerializeField] private float _shakeDuration = .4f;

    [SerializeField]
    private GameObject _shockwavePrefab;
    [SerializeField]
    private GameObject _shockwaveSpawnMarker;

    [SerializeField]
    [FMODUnity.EventRef]
    private string _shockwaveSound;

    /// <summary>
    /// Entities damaged by the direct hit since the last AttackStarted. The spawned wave does not
    /// use this list.
    /// </summary>
    private List<EntityController> _alreadyHitInThisExecution = new();

    private GameObject _bulletContainer;

    private void Awake()
    {
        // All skills share the first object tagged "BulletContainer". A new container is created
        // only when none exists yet.
        _bulletContainer = GameObject.FindGameObjectWithTag("BulletContainer");
        if (_bulletContainer == null)
        {
            _bulletContainer = new GameObject("BulletContainer");
            _bulletContainer.tag = "BulletContainer";
        }
    }

    public override bool CanExecute()
    {
        return base.CanExecute();
    }
    private void Attack()
    {
        _camHandle.Shake(_shakeStrength, _shakeSpeed, _shakeDuration);

        List<Collider2D> colliders = new List<Collider2D>();

        // The box centre mirrors the collider's x offset by the entity's x scale; the y offset is
        // applied as is. Trigger colliders are included.
        Physics2D.OverlapBox(
            new Vector2(transform.position.x + Collider.offset.x * EntityController.transform.localScale.x, transform.position.y + Collider.offset.y), 
            Collider.size, 0, new ContactFilter2D { useTriggers = true }, colliders);

        UnitFaction originFaction = EntityController.GetUnitFaction();
        IEnumerable<EntityController> targets = colliders
            .Where(c => c.GetComponent<EntityController>() != null)
            .Select(col => col.GetComponent<EntityController>());

        bool isLeft = false;

        foreach (EntityController target in targets)
        {
            if (originFaction != target.GetUnitFaction() && !_alreadyHitInThisExecution.Contains(target))
            {
                foreach (ForceOverTime forceOverTime in _enemyKnockback)
                {
                    // isLeft is true when the target's x is below the attacker's. For example, 1
                    // versus 4 gives -3.
                    isLeft = target.transform.position.x - EntityController.transform.position.x < 0;
                    target.ApplyForce(forceOverTime, false, isLeft);
                }

                target.ReceiveDamage(Damage);
                _alreadyHitInThisExecution.Add(target);
            }
        }
    }
    
    public override void DoExecuteSkill(string message)
    {
        base.DoExecuteSkill(message);

        if (message == "spawnShockwave")
        {
            // The wave aims straight away from this transform through the marker. With the skill
            // at (0,0) and the marker at (1,0), it starts at (1,0) and heads for (2,0).
            Vector3 targetPos = _shockwaveSpawnMarker.transform.position;
            GameObject shockWave = Instantiate(_shockwavePrefab, _bulletContainer.transform);
            shockWave.GetComponent<EarthShockwave>().Init(targetPos, targetPos + (targetPos - this.transform.position), Damage, _enemyKnockback);
        }

        else if (message == "playSound")
        {
            // Unlike the other melee skills, this plays one fixed event rather than a random pick.
            FMODUnity.RuntimeManager.PlayOneShotAttached(_shockwaveSound, gameObject); // has to be one shot attached because of destruction sooner or later
        }
    }

    public override void AttackStarted()
    {
        base.AttackStarted();
        _alreadyHitInThisExecution = new List<EntityController>();
    }

    public override void DoExecuteSkill()
    {
        base.DoExecuteSkill();
        Attack();
    }
}
