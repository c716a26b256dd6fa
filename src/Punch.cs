/*
 * Melee skill that hits whatever lies in a box in front of the entity. Each DoExecuteSkill() call
 * samples a box built from the serialized collider and triggers any IAttackable and IFlammable
 * components found there. It also damages and knocks back each entity of another faction.
 * AttackStarted clears the per-attack hit list, so repeated DoExecuteSkill calls within one attack
 * damage a target only once. The "playSound" message plays one event chosen at random from the
 * configured list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Punch : Skill
{
    /// <summary>
    /// Every ForceOverTime in this list is applied, in list order, to each target that is hit.
    /// </summary>
    [SerializeField] private List<ForceOverTime> _enemyKnockback = new List<ForceOverTime>();
    public BoxCollider2D Collider;
    
    [SerializeField]
    [FMODUnity.EventRef]
    private List<string> _punchSounds = new List<string>();
    /// <summary>
    /// Entities already damaged since the last AttackStarted. It is replaced with a new list there.
    /// </summary>
    private List<EntityController> _alreadyHitInThisExecution = new();

    private static System.Random _rng = new System.Random();

    public override bool CanExecute()
    {
        return base.CanExecute();
    }

    private void Attack()
    {
        List<Collider2D> colliders = new List<Collider2D>();

        // The x offset is multiplied by the entity's x scale, which mirrors the box with facing.
        // With offset.x 1 and localScale.x -1, the box centre sits 1 unit left of the transform.
        // The y offset is not mirrored, the angle is 0, and trigger colliders are included.
        Physics2D.OverlapBox(
            new Vector2(transform.position.x + Collider.offset.x * EntityController.transform.localScale.x, transform.position.y + Collider.offset.y),
            Collider.size, 0, new ContactFilter2D { useTriggers = true }, colliders);

        // Attackable and flammable objects ignore faction and the hit list, so they fire again on
        // every DoExecuteSkill call.
        colliders
            .Where(c => c.GetComponent<IAttackable>() != null)
            .Select(col => col.GetComponent<IAttackable>())
            .ToList()
            .ForEach(o => { o.Trigger(); });
        
        colliders
            .Where(c => c.GetComponent<IFlammable>() != null)
            .Select(col => col.GetComponent<IFlammable>())
            .ToList()
            .ForEach(o => { o.TriggerAction(); });
        
        UnitFaction originFaction = EntityController.GetUnitFaction();
        IEnumerable<EntityController> targets = colliders
            .Where(c => c.GetComponent<EntityController>() != null)
            .Select(col => col.GetComponent<EntityController>());
        
         bool isLeft = false;
        
        foreach (EntityController target in targets)
        {
            // Same-faction entities and entities already hit in this attack are skipped entirely.
            // They get neither knockback nor damage.
            if (originFaction != target.GetUnitFaction() && !_alreadyHitInThisExecution.Contains(target))
            {
                foreach (ForceOverTime forceOverTime in _enemyKnockback)
                {
                    // isLeft is true when the target is left of the attacker. For example, a
                    // target at x 2 and an attacker at x 5 give -3 < 0.
                    isLeft = target.transform.position.x - EntityController.transform.position.x < 0;
                    target.ApplyForce(forceOverTime, false, isLeft);
                }
                
                target.ReceiveDamage(Damage);
                _alreadyHitInThisExecution.Add(target);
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
        if (message == "playSound")
        {
            string soundToPlay = "";
            soundToPlay = SelectRandomSoundOfList(_punchSounds);
            
            if (!string.IsNullOrEmpty(soundToPlay))
            {
                FMODUnity.RuntimeManager.PlayOneShotAttached(soundToPlay, gameObject); // has to be one shot attached because of destruction sooner or later
            }
        }
    }
    
    /// <summary>
    /// An empty list returns an empty string, which the caller treats as "play nothing". Otherwise
    /// an index is drawn uniformly from [0, Count).
    /// </summary>
    private string SelectRandomSoundOfList(List<string> sounds)
    {
        if (sounds.Count == 0)
        {
            return "";
        }
        
        if (sounds.Count == 1)
        {
            return sounds[0];
        }

        int index = _rng.Next(0, sounds.Count);
        return sounds[index];
    }
}
