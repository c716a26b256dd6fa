/*
 * A skill that starts its particle effects when an attack begins and, on each execution, strikes a
 * box beside the entity. The strike triggers overlapping attackable and flammable objects. It then
 * pushes and damages entities of other factions, each at most once between AttackStarted calls. On
 * "playSound", the string overload plays a random sound from the list.
 */
using FMODUnity;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FireHoming : Skill
{
    [SerializeField] private List<ForceOverTime> _enemyKnockback = new List<ForceOverTime>();
    [SerializeField] private List<ParticleSystem> _particles = new List<ParticleSystem>();
    public BoxCollider2D Collider;

    [SerializeField]
    [EventRef]
    private List<string> _fireHomingSounds = new List<string>();

    /// <summary>
    /// Holds the entities damaged during the current attack. AttackStarted replaces it with a new
    /// list, so a fresh attack can hit the same targets again.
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
        // Centre x is transform x plus offset.x times the owner's localScale.x: a transform at x 2
        // with offset 1 and scale -1 gives x 1. The size and the y offset are used unscaled.
        Physics2D.OverlapBox(new Vector2(transform.position.x + Collider.offset.x * EntityController.transform.localScale.x, transform.position.y + Collider.offset.y), Collider.size, 0, new ContactFilter2D { useTriggers = true, layerMask = 0 }, outList);

        outList.Where(c => c.GetComponent<IAttackable>() != null).Select(col => col.GetComponent<IAttackable>()).ToList().ForEach(o => { o.Trigger(); });
        outList.Where(c => c.GetComponent<IFlammable>() != null).Select(col => col.GetComponent<IFlammable>()).ToList().ForEach(o => { o.TriggerAction(); });

        var ownFaction = EntityController.GetUnitFaction();
        // Deferred LINQ query: GetComponent runs while the loop below enumerates it.
        var entityControllers = outList.Where(c => c.GetComponent<EntityController>() != null).Select(col => col.GetComponent<EntityController>());

        bool isLeft = false;

        foreach (var entityController in entityControllers)
        {
            if (ownFaction != entityController.GetUnitFaction())
            {
                // Without this check, a later execution in the same attack, or a second collider
                // of the same entity, would repeat knockback and damage.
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
    }

    public override void AttackStarted()
    {
        base.AttackStarted();

        // Reset all hits
        _alreadyHitInThisExecution = new List<EntityController>();

        // Particles start with the attack, before any execution has hit anything.
        foreach (var particle in _particles)
        {
            particle.Play();
        }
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
            sound = SelectRandomSoundOfList(_fireHomingSounds);

            // Null or empty results are skipped, so an empty list or a blank entry plays nothing.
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

        int index = _rng.Next(0, sounds.Count);
        return sounds[index];
    }
}
