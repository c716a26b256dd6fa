/*
 * A slam skill that hits everything in a box beside the entity and then plays its particle
 * systems. Each execution triggers overlapping attackable and flammable objects. It then gives
 * every entity of another faction the knockback forces and damage, skipping any already hit since
 * the last AttackStarted. Particles play at the end of every execution, even when nothing was hit.
 * A "playSound" message plays one random sound from the list.
 */
using FMODUnity;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FireGroundslam : Skill
{
    [SerializeField] private List<ForceOverTime> _enemyKnockback = new List<ForceOverTime>();
    public BoxCollider2D Collider;
    [SerializeField] private List<ParticleSystem> _particleSystems = new List<ParticleSystem>();

    [SerializeField]
    [EventRef]
    private List<string> _fireGroundSlameSounds = new List<string>();

    /// <summary>
    /// Cleared in AttackStarted; it holds every entity damaged by earlier executions of the same
    /// attack, so each is hit once.
    /// </summary>
    private List<EntityController> _alreadyHitInThisExecution = new List<EntityController>();

    private static System.Random _rng = new System.Random();

    public override bool CanExecute()
    {
        var value = base.CanExecute();
        if (!value)
            return false;

        return true;
    }


    private void Attack()
    {
        List<Collider2D> outList = new List<Collider2D>();
        // OverlapBox fills outList with colliders on all layers, triggers included, because
        // useLayerMask is left false. The x offset is mirrored by the owner's localScale.x.
        Physics2D.OverlapBox(new Vector2(transform.position.x + Collider.offset.x * EntityController.transform.localScale.x, transform.position.y + Collider.offset.y), Collider.size, 0, new ContactFilter2D { useTriggers = true, layerMask = 0 }, outList);

        outList.Where(c => c.GetComponent<IAttackable>() != null).Select(col => col.GetComponent<IAttackable>()).ToList().ForEach(o => { o.Trigger(); });
        outList.Where(c => c.GetComponent<IFlammable>() != null).Select(col => col.GetComponent<IFlammable>()).ToList().ForEach(o => { o.TriggerAction(); });

        var ownFaction = EntityController.GetUnitFaction();
        var entityControllers = outList.Where(c => c.GetComponent<EntityController>() != null).Select(col => col.GetComponent<EntityController>());

        bool isLeft = false;

        foreach (var entityController in entityControllers)
        {
            // Entities sharing the caster's faction are passed over, but they were still triggered
            // above if they implement IAttackable or IFlammable.
            if (ownFaction != entityController.GetUnitFaction())
            {
                if (!_alreadyHitInThisExecution.Contains(entityController))
                {
                    foreach (var forceOverTime in _enemyKnockback)
                    {
                        isLeft = entityController.transform.position.x - EntityController.transform.position.x < 0;

                        entityController.ApplyForce(forceOverTime, false, isLeft, true, false);
                    }

                    entityController.ReceiveDamage(Damage);

                    _alreadyHitInThisExecution.Add(entityController);
                }
            }

        }
        // Runs after the hit loop on every call, so each execution plays the effects again.
        foreach (var particle in _particleSystems)
        {
            particle.Play();
        }
    }

    public override void AttackStarted()
    {
        base.AttackStarted();

        // Reset all hits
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
            string sound = "";
            sound = SelectRandomSoundOfList(_fireGroundSlameSounds);

            if (!string.IsNullOrEmpty(sound))
            {
                RuntimeManager.PlayOneShotAttached(sound, gameObject);
            }
        }
    }

    private string SelectRandomSoundOfList(List<string> sounds)
    {
        if (sounds.Count == 0)
        {
            return "";
        }
        else if (sounds.Count == 1)
        {
            return sounds[0];
        }

        // Next excludes its upper bound, so a Count of 4 gives indices 0 to 3.
        int index = _rng.Next(0, sounds.Count);
        return sounds[index];
    }
}
