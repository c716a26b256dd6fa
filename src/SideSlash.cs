/*
 * Melee skill that damages and knocks back each entity of another faction found in a box beside
 * the entity. AttackStarted clears the per-attack hit list, so repeated DoExecuteSkill calls
 * during one attack hit each target only once. Unlike Punch, it does not trigger attackable or
 * flammable objects. The "playSound" message plays a random event from the configured list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SideSlash : Skill
{
    /// <summary>
    /// Each entry is applied, in order, to every target hit.
    /// </summary>
    [SerializeField] private List<ForceOverTime> _enemyKnockback = new List<ForceOverTime>();
    [SerializeField] private BoxCollider2D Collider;
    
    [SerializeField]
    [FMODUnity.EventRef]
    private List<string> _sideSlashSounds = new List<string>();
    /// <summary>
    /// Entities already hit since the last AttackStarted.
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

        // With localScale.x -1, the collider's x offset flips to the other side of the transform,
        // so the box follows facing. Trigger colliders are included.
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
                    // A target exactly level with the attacker gives 0, which counts as right.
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
            soundToPlay = SelectRandomSoundOfList(_sideSlashSounds);
            
            if (!string.IsNullOrEmpty(soundToPlay))
            {
                FMODUnity.RuntimeManager.PlayOneShotAttached(soundToPlay, gameObject); // has to be one shot attached because of destruction sooner or later
            }
        }
    }
    
    /// <summary>
    /// An empty list yields "", which the caller skips. Two or more entries give a uniform pick.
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
