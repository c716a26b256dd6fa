using FMODUnity;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Area attack that hits each enemy of another faction at most once per attack, between
/// AttackStarted resets; FireClaw without the fire (no spray, burns nothing).
/// </summary>
public class Claw : Skill
{
    [SerializeField] private List<ForceOverTime> _enemyKnockback = new List<ForceOverTime>();
    public BoxCollider2D Collider;

    private List<EntityController> _alreadyHitInThisExecution = new List<EntityController>();

    [SerializeField]
    [EventRef]
    private List<string> _clawSounds = new List<string>();

    /// <summary>
    /// Shared by all Claw instances.
    /// </summary>
    private static System.Random _rng = new System.Random();

    private void Attack()
    {
        List<Collider2D> outList = new List<Collider2D>();
        // The box offset's x is multiplied by the owner's scale x so the hitbox mirrors with
        // facing; trigger colliders are included.
        Physics2D.OverlapBox(new Vector2(transform.position.x + Collider.offset.x * EntityController.transform.localScale.x, transform.position.y + Collider.offset.y), Collider.size, 0, new ContactFilter2D { useTriggers = true, layerMask = 0 }, outList);

        // Attackables are triggered on every Attack call, with no once-per-execution guard.
        outList.Where(c => c.GetComponent<IAttackable>() != null).Select(col => col.GetComponent<IAttackable>()).ToList().ForEach(o => { o.Trigger(); });

        var ownFaction = EntityController.GetUnitFaction();
        var entityControllers = outList.Where(c => c.GetComponent<EntityController>() != null).Select(col => col.GetComponent<EntityController>());

        bool isLeft = false;

        foreach (var entityController in entityControllers)
        {
            // Same-faction controllers, including the owner, are skipped.
            if (ownFaction != entityController.GetUnitFaction())
            {
                // An entity with several colliders in the box is still hit only once.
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
    }

    public override void DoExecuteSkill(string message)
    {
        base.DoExecuteSkill(message);
        if (message == "playSound")
        {
            string sound = SelectRandomSoundOfList(_clawSounds);

            if (!string.IsNullOrEmpty(sound))
            {
                RuntimeManager.PlayOneShotAttached(sound, gameObject);
            }
        }
    }

    public override void DoExecuteSkill()
    {
        base.DoExecuteSkill();
        Attack();
    }

    /// <summary>
    /// Returns "" for an empty list, which the caller treats as "play nothing".
    /// </summary>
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
