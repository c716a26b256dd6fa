/*
 * A melee skill whose executions hit a box beside the entity. Every overlapping attackable or
 * flammable object is triggered, and each entity of another faction receives the configured
 * knockback forces, then the damage. The hit list is emptied in AttackStarted, so if execution
 * happens twice within one attack, a target struck the first time is skipped the second. A
 * "playSound" message picks one sound at random.
 */
using FMODUnity;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FireDoublePunch : Skill
{
    [SerializeField] private List<ForceOverTime> _enemyKnockback = new List<ForceOverTime>();
    public BoxCollider2D Collider;

    [SerializeField]
    [EventRef]
    private List<string> _fireDoublePunchSounds = new List<string>();



    private List<EntityController> _alreadyHitInThisExecution = new List<EntityController>();

    /// <summary>
    /// Static, so all instances of this class draw from one generator.
    /// </summary>
    private static System.Random _rng = new System.Random();

    /// <summary>
    /// Adds no condition of its own; the result is exactly the base check.
    /// </summary>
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
        Physics2D.OverlapBox(new Vector2(transform.position.x + Collider.offset.x * EntityController.transform.localScale.x, transform.position.y + Collider.offset.y), Collider.size, 0, new ContactFilter2D { useTriggers = true, layerMask = 0 }, outList);

        outList.Where(c => c.GetComponent<IAttackable>() != null).Select(col => col.GetComponent<IAttackable>()).ToList().ForEach(o => { o.Trigger(); });
        outList.Where(c => c.GetComponent<IFlammable>() != null).Select(col => col.GetComponent<IFlammable>()).ToList().ForEach(o => { o.TriggerAction(); });

        var ownFaction = EntityController.GetUnitFaction();
        var entityControllers = outList.Where(c => c.GetComponent<EntityController>() != null).Select(col => col.GetComponent<EntityController>());

        bool isLeft = false;

        foreach (var entityController in entityControllers)
        {
            if (ownFaction != entityController.GetUnitFaction())
            {
                if (!_alreadyHitInThisExecution.Contains(entityController))
                {
                    foreach (var forceOverTime in _enemyKnockback)
                    {
                        // True when the target stands left of the attacker; this value is passed
                        // as ApplyForce's third argument for every configured force.
                        isLeft = entityController.transform.position.x - EntityController.transform.position.x < 0;

                        entityController.ApplyForce(forceOverTime, false, isLeft, true, false);
                    }

                    // Damage follows the knockback; with an empty knockback list the target is
                    // only damaged.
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
    }

    public override void DoExecuteSkill()
    {
        base.DoExecuteSkill();
        Attack();
    }

    public override void DoExecuteSkill(string message)
    {
        base.DoExecuteSkill(message);
        // Only the exact, case-sensitive "playSound" message does anything here beyond the base
        // call.
        if (message == "playSound")
        {
            string sound = "";
            sound = SelectRandomSoundOfList(_fireDoublePunchSounds);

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
