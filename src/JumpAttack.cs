using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A leaping hit: the entity pushes itself forward with its leap forces when the attack starts
/// and, for as long as the attack lasts, hits every entity of another faction that its box
/// touches, once per leap.
/// </summary>
public class JumpAttack : Skill
{
    /// <summary>
    /// Forces the entity applies to itself, written for facing right and mirrored when it faces
    /// left.
    /// </summary>
    [SerializeField] private List<ForceOverTime> _jumpForces = new List<ForceOverTime>();
    [SerializeField] private List<ForceOverTime> _enemyKnockback = new List<ForceOverTime>();
    [SerializeField] private BoxCollider2D Collider;

    [SerializeField]
    [FMODUnity.EventRef]
    private List<string> _jumpAttackSounds = new List<string>();

    /// <summary>
    /// Reset in AttackStarted, so each entity is hit at most once per leap.
    /// </summary>
    private List<EntityController> _alreadyHitInThisExecution = new List<EntityController>();

    /// <summary>
    /// True from AttackStarted until AttackFinished; the box is checked every frame meanwhile,
    /// since the entity moves through its targets.
    /// </summary>
    private bool _isLeaping;

    private static System.Random _rng = new System.Random();

    public override void Update()
    {
        base.Update();
        if (_isLeaping)
        {
            Attack();
        }
    }

    private void Attack()
    {
        List<Collider2D> colliders = new List<Collider2D>();

        // The box offset x is mirrored by the entity's x scale so the box follows facing.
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
                    // Pushes the target away from the attacker.
                    isLeft = target.transform.position.x - EntityController.transform.position.x < 0;
                    target.ApplyForce(forceOverTime, false, isLeft);
                }

                target.ReceiveDamage(Damage);
                _alreadyHitInThisExecution.Add(target);
            }
        }
    }

    /// <summary>
    /// Starts the leap in the direction the entity faces.
    /// </summary>
    public override void AttackStarted()
    {
        base.AttackStarted();
        _alreadyHitInThisExecution = new List<EntityController>();
        _isLeaping = true;

        foreach (ForceOverTime force in _jumpForces)
        {
            EntityController.ApplyForce(force, true);
        }
    }

    /// <summary>
    /// Ends the leap's hits whichever way the attack ends, then starts the cooldowns.
    /// </summary>
    public override void AttackFinished()
    {
        base.AttackFinished();
        _isLeaping = false;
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
            string soundToPlay = SelectRandomSoundOfList(_jumpAttackSounds);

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
