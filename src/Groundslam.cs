/*
 * Implements a ground slam that acts once per DoExecuteSkill() call on everything inside a box
 * beside the caster, mirrored by the controller's x scale. Anything IAttackable is triggered, and
 * anything IFlammable gets TriggerAction. Entities of another faction are knocked back by each
 * configured force and damaged, at most once until AttackStarted clears the hit list. The particle
 * systems play after the hits, and the "playSound" message plays one random sound from the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using UnityEngine;

public class Groundslam : Skill
{
    public BoxCollider2D Collider;

    [SerializeField] private List<ForceOverTime> _enemyKnockback = new List<ForceOverTime>();
    [SerializeField] private List<ParticleSystem> _particleSystems = new List<ParticleSystem>();
    [SerializeField, EventRef] private List<string> _groundSlamSounds = new List<string>();
    
    private List<EntityController> _alreadyHitInThisExecution = new List<EntityController>();
    
    private static System.Random _rng = new System.Random();

    public override bool CanExecute()
    {
        return base.CanExecute();
    }

    private void Attack()
    {
        var overlappingColliders = new List<Collider2D>();

        // Box centre example: position x 4, offset x 2 and controller scale -1 give centre x 2.
        // The y offset is added unmirrored.
        Physics2D.OverlapBox(
            new Vector2(transform.position.x + Collider.offset.x * EntityController.transform.localScale.x,
                transform.position.y + Collider.offset.y), Collider.size, 0,
            new ContactFilter2D() { useTriggers = true }, overlappingColliders);

        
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
            if (myControllerFaction != entity.GetUnitFaction() && _alreadyHitInThisExecution.Contains(entity) == false)
            {
                // Every force in the list is applied in order. The direction flag is true when the
                // target's x is left of the caster's.
                foreach (ForceOverTime force in _enemyKnockback)
                {
                    isLeft =
                        (entity.transform.position.x - EntityController.transform.position.x) < 0;
                    entity.ApplyForce(force, false, isLeft, true);
                    
                }
                // Recording the entity after damage blocks a second hit if Attack runs again
                // before the next AttackStarted.
                entity.ReceiveDamage(Damage);
                _alreadyHitInThisExecution.Add(entity);
            }
        }

        foreach (var p in _particleSystems)
        {
            p.Play();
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
        
        if (message == "playSound")
        {
            string readySound = "";
            readySound = SelectRandomSoundOfList(_groundSlamSounds);
            if (!string.IsNullOrEmpty(readySound))
            {
                RuntimeManager.PlayOneShotAttached(readySound, this.gameObject);
            }
        }
    }
    private string SelectRandomSoundOfList(List<string> sounds)
    {
        // An empty list returns "", which the caller treats as nothing to play.
        if (sounds.Count == 0)
        { return "";}
        if (sounds.Count == 1)
        { return sounds[0]; }
        else
        {
            int randomIndex = _rng.Next(0, sounds.Count);
            return sounds[randomIndex];
        }
        
    }
}
