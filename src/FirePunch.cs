/*
 * Implements a punch skill with two hit paths. DoExecuteSkill() checks a facing-mirrored box once.
 * Anything IAttackable gets Trigger, anything IFlammable gets TriggerAction, and enemy entities
 * take knockback and damage, each at most once until AttackStarted clears the hit list. The
 * message overload builds a trail instead: "startPunch" records a start point, and each
 * "spawnTrailCollider" stretches a short-lived damage prefab from that point to the current
 * position. "spawnParticles" and "playSound" handle the effects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using UnityEngine;

public class FirePunch : Skill
{
    public BoxCollider2D Collider;

    [SerializeField] private GameObject _damageAndKnockbackInAreaPrefab;
    [SerializeField] private List<ForceOverTime> _enemyKnockback = new List<ForceOverTime>();
    [SerializeField] private List<ParticleSystem> _particles = new List<ParticleSystem>();
    [SerializeField, EventRef] private List<string> _firePunchSounds = new List<string>();
    
    private List<EntityController> _alreadyHitInThisExecution = new List<EntityController>();
    
    private static System.Random _rng = new System.Random();

    /// <summary>
    /// Start of the current trail segment. "startPunch" sets it, and each spawned segment moves it
    /// forward, so it must be set before the first "spawnTrailCollider".
    /// </summary>
    private Vector3 _colliderStartPos;

    public override bool CanExecute()
    {
        return base.CanExecute();
    }

    private void Attack()
    {
        var overlappingColliders = new List<Collider2D>();

        Physics2D.OverlapBox(
            new Vector2(transform.position.x + Collider.offset.x * EntityController.transform.localScale.x,
                transform.position.y + Collider.offset.y), Collider.size, 0,
            new ContactFilter2D() { useTriggers = true }, overlappingColliders);

        // ToList runs the query before ForEach, so every matching component is triggered. This
        // pass over interactables makes no faction check.
        overlappingColliders.Where((c) => c.GetComponent<IAttackable>() != null)
            .Select((col) => col.GetComponent<IAttackable>()).ToList()
            .ForEach((o) =>
            {
                o.Trigger();
            });

        overlappingColliders.Where((c) => c.GetComponent<IFlammable>() != null)
            .Select((col) => col.GetComponent<IFlammable>()).ToList()
            .ForEach((o) =>
            {
                o.TriggerAction();
            });


        var entitiesInRange = overlappingColliders.Where((c) => c.GetComponent<EntityController>() != null)
            .Select((col) => col.GetComponent<EntityController>());

        var myControllerFaction = EntityController.GetUnitFaction();
        bool isLeft = false;

        foreach (var entity in entitiesInRange)
        {
            // Only entities of another faction are hit, and each only once since AttackStarted.
            if (myControllerFaction != entity.GetUnitFaction() && _alreadyHitInThisExecution.Contains(entity) == false)
            {
                foreach (ForceOverTime force in _enemyKnockback)
                {
                    isLeft =
                        (entity.transform.position.x - EntityController.transform.position.x) < 0;
                    entity.ApplyForce(force, false, isLeft, true);
                    
                }
                entity.ReceiveDamage(Damage);
                _alreadyHitInThisExecution.Add(entity);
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

    public override void DoExecuteSkill(string message)
    {
        base.DoExecuteSkill(message);

        if (message == "startPunch")
        {
            _colliderStartPos = transform.position;
        }
        else if (message == "spawnParticles")
        {
            foreach (var p in _particles)
            {
                p.Play();
            }
        } else if (message == "spawnTrailCollider")
        {
            // Example: start (0,0,0) and current (4,0,0) give direction (4,0,0) and centre
            // (2,0,0). The prefab's right axis then points along +x, and its x scale is set to 4
            // to match the path length.
            var direction = transform.position - _colliderStartPos;
            var middle = (_colliderStartPos + direction * 0.5f);
            var collider = Instantiate(_damageAndKnockbackInAreaPrefab).transform;
            collider.position =  middle;
            collider.right = direction.normalized;
            collider.localScale = new Vector3(direction.magnitude, 1, 1);
            // Each segment lives 0.8 seconds. Moving the start up to the current position makes
            // the next call cover only the newly travelled stretch.
            Destroy(collider.gameObject, 0.8f);
            _colliderStartPos = transform.position;
        } else if (message == "playSound")
        {
            string readySound = "";
            readySound = SelectRandomSoundOfList(_firePunchSounds);
            if (!string.IsNullOrEmpty(readySound))
            {
                RuntimeManager.PlayOneShotAttached(readySound, this.gameObject);
            }
        }
    }
    private string SelectRandomSoundOfList(List<string> sounds)
    {
        if (sounds.Count == 0)
        { return "";}
        if (sounds.Count == 1)
        { return sounds[0]; }
        else
        {
            // The upper bound is exclusive, so two sounds give index 0 or 1.
            int randomIndex = _rng.Next(0, sounds.Count);
            return sounds[randomIndex];
        }
        
    }
}
