/*
 * Runs a multi-shockwave skill that is driven both by string messages and by a plain execute call.
 * DoExecuteSkill() shakes the camera, then damages and knocks back enemies inside a box beside the
 * caster. The "spawnShockwave" message launches one EarthShockwave from each spawn marker, and
 * "playSound" plays one random sound. AttackStarted clears _alreadyHitInThisExecution and Attack
 * fills it, so an entity is damaged at most once between two AttackStarted calls, even if Attack
 * runs repeatedly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using FMODUnity;
using UnityEngine;
using UnityEngine.U2D;

public class FireMultipleShockwave : Skill
{
    [SerializeField] private List<ForceOverTime> _enemyKnockback = new List<ForceOverTime>();
    [SerializeField] private GameObject _shockwavePrefab;
    [SerializeField] private List<GameObject> _shockwaveSpawnMarkers;
    [SerializeField, EventRef] private List<string> _fireMultipleShockwaveSounds = new List<string>();
    [SerializeField] private BoxCollider2D Collider;

    [Header("CameraShake")] 
    [SerializeField] private ShakeCam _camHandle;
    [SerializeField] private float _shakeStrength = 3f;
    [SerializeField] private float _shakeSpeed = 1.5f;
    [SerializeField] private float _shakeDuration = 0.4f;
    
    private static System.Random _rng = new System.Random();
    
    private GameObject _bulletContainer;
    private List<EntityController> _alreadyHitInThisExecution = new List<EntityController>();

    private void Awake()
    {
        // Spawned shockwaves are parented under one shared container found by tag. If none exists,
        // one is created and tagged so later lookups find it.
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
        var overlappingColliders = new List<Collider2D>();
        // The box centre mirrors the collider's x offset by the controller's x scale, so it flips
        // with facing. For example, position x 10, offset 1.5 and scale -1 give centre x 8.5. The
        // y offset is not scaled, and the box is unrotated.
        Physics2D.OverlapBox(
            new Vector2(transform.position.x + Collider.offset.x * EntityController.transform.localScale.x,
                transform.position.y + Collider.offset.y), Collider.size, 0,
            new ContactFilter2D() { useTriggers = true }, overlappingColliders);

        var entitiesInRange = overlappingColliders.Where((c) => c.GetComponent<EntityController>() != null)
            .Select((col) => col.GetComponent<EntityController>());

        var myControllerFaction = EntityController.GetUnitFaction();
        bool isLeft = false;

        foreach (var entity in entitiesInRange)
        {
            // Units of the caster's own faction are skipped, and so are entities already hit since
            // the last AttackStarted.
            if (myControllerFaction != entity.GetUnitFaction() && _alreadyHitInThisExecution.Contains(entity) == false)
            {
                foreach (ForceOverTime force in _enemyKnockback)
                {
                    // isLeft is true when the target is left of the caster: caster x 5 and target
                    // x 3 give -2, so it is true.
                    isLeft =
                        (entity.transform.position.x - EntityController.transform.position.x) < 0;
                    entity.ApplyForce(force, false, isLeft, true);
                    
                }
                entity.ReceiveDamage(Damage);
                _alreadyHitInThisExecution.Add(entity);
            }
        }
    }

    public override void DoExecuteSkill(string message)
    {
        base.DoExecuteSkill(message);

        if (message == "spawnShockwave")
        {
            foreach (var spawnMarker in _shockwaveSpawnMarkers)
            {
                var shockwaveForward = spawnMarker.transform.position;

                var wave = Instantiate(_shockwavePrefab, _bulletContainer.transform).GetComponent<EarthShockwave>();
                // The target point extends the marker's position away from this transform by the
                // same offset. With this at (0,0,0) and a marker at (2,1,0), the wave travels
                // toward (4,2,0).
                wave.Init(shockwaveForward, shockwaveForward + (shockwaveForward - transform.position), Damage, _enemyKnockback);
            }
        } else if (message == "playSound")
        {
            string readySound = "";
            readySound = SelectRandomSoundOfList(_fireMultipleShockwaveSounds);
            if (!string.IsNullOrEmpty(readySound))
            {
                RuntimeManager.PlayOneShotAttached(readySound, this.gameObject);
            }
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
    
    private string SelectRandomSoundOfList(List<string> sounds)
    {
        if (sounds.Count == 0)
        { return "";}
        if (sounds.Count == 1)
        { return sounds[0]; }
        else
        {
            // Next excludes its upper bound, so with three sounds the index is 0, 1 or 2.
            int randomIndex = _rng.Next(0, sounds.Count);
            return sounds[randomIndex];
        }
        
    }
}
