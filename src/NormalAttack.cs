using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The basic melee attack of the player and of most ground enemies: hits every entity of another
/// faction in a box in front of the entity, once per swing, and breaks attackable objects.
/// </summary>
public class NormalAttack : Skill
{
    [SerializeField] private List<ForceOverTime> _enemyKnockback = new List<ForceOverTime>();
    [SerializeField] private BoxCollider2D Collider;

    [SerializeField]
    [FMODUnity.EventRef]
    private List<string> _normalAttackSounds = new List<string>();

    /// <summary>
    /// Reset in AttackStarted, so each entity takes damage and knockback at most once per swing
    /// even when DoExecuteSkill fires on several animation frames.
    /// </summary>
    private List<EntityController> _alreadyHitInThisExecution = new List<EntityController>();

    private static System.Random _rng = new System.Random();

    private void Attack()
    {
        List<Collider2D> colliders = new List<Collider2D>();

        // The box offset x is mirrored by the entity's x scale, so the box lies on the side the
        // entity faces.
        Physics2D.OverlapBox(
            new Vector2(transform.position.x + Collider.offset.x * EntityController.transform.localScale.x, transform.position.y + Collider.offset.y),
            Collider.size, 0, new ContactFilter2D { useTriggers = true }, colliders);

        // Attackable objects are triggered on every call; a plain attack burns nothing.
        colliders
            .Where(c => c.GetComponent<IAttackable>() != null)
            .Select(col => col.GetComponent<IAttackable>())
            .ToList()
            .ForEach(o => { o.Trigger(); });

        UnitFaction originFaction = EntityController.GetUnitFaction();
        IEnumerable<EntityController> targets = colliders
            .Where(c => c.GetComponent<EntityController>() != null)
            .Select(col => col.GetComponent<EntityController>());

        bool isLeft = false;

        foreach (EntityController target in targets)
        {
            // Same-faction entities are skipped, so the attacker never hits itself or its allies.
            if (originFaction != target.GetUnitFaction() && !_alreadyHitInThisExecution.Contains(target))
            {
                foreach (ForceOverTime forceOverTime in _enemyKnockback)
                {
                    // Pushes the target away from the attacker.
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

    /// <summary>
    /// Animation events pass "playSound"; other messages only reach the base handler.
    /// </summary>
    public override void DoExecuteSkill(string message)
    {
        base.DoExecuteSkill(message);
        if (message == "playSound")
        {
            string soundToPlay = SelectRandomSoundOfList(_normalAttackSounds);

            if (!string.IsNullOrEmpty(soundToPlay))
            {
                FMODUnity.RuntimeManager.PlayOneShotAttached(soundToPlay, gameObject);
            }
        }
    }

    /// <summary>
    /// Returns an empty string for an empty list, which the caller uses to skip playback.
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
