using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A charge: while the attack lasts (its owner runs meanwhile, as the Minotaurus does), every
/// entity of another faction that the box touches is hit, once per charge.
/// </summary>
public class ChargeAttack : Skill
{
    [SerializeField] private List<ForceOverTime> _enemyKnockback = new List<ForceOverTime>();
    [SerializeField] private BoxCollider2D Collider;

    [SerializeField]
    [FMODUnity.EventRef]
    private List<string> _chargeAttackSounds = new List<string>();

    /// <summary>
    /// Reset in AttackStarted, so each entity is hit at most once per charge.
    /// </summary>
    private List<EntityController> _alreadyHitInThisExecution = new List<EntityController>();

    /// <summary>
    /// True from AttackStarted until AttackFinished; the box is checked every frame meanwhile,
    /// since the entity moves through its targets.
    /// </summary>
    private bool _isCharging;

    private static System.Random _rng = new System.Random();

    public override bool CanExecute()
    {
        return base.CanExecute();
    }

    public override void Update()
    {
        base.Update();
        if (_isCharging)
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
        IEnumerable<EntityController> runners = colliders
            .Where(c => c.GetComponent<EntityController>() != null)
            .Select(col => col.GetComponent<EntityController>());

        bool isLeft = false;

        foreach (EntityController runner in runners)
        {
            if (originFaction != runner.GetUnitFaction() && !_alreadyHitInThisExecution.Contains(runner))
            {
                foreach (ForceOverTime forceOverTime in _enemyKnockback)
                {
                    // Pushes the target away from the attacker.
                    isLeft = runner.transform.position.x - EntityController.transform.position.x < 0;
                    runner.ApplyForce(forceOverTime, false, isLeft);
                }

                runner.ReceiveDamage(Damage);
                _alreadyHitInThisExecution.Add(runner);
            }
        }
    }

    public override void AttackStarted()
    {
        base.AttackStarted();
        _alreadyHitInThisExecution = new List<EntityController>();
        _isCharging = true;
    }

    /// <summary>
    /// Ends the charge's hits whichever way the attack ends, then starts the cooldowns.
    /// </summary>
    public override void AttackFinished()
    {
        base.AttackFinished();
        _isCharging = false;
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
            string soundToPlay = SelectRandomSoundOfList(_chargeAttackSounds);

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
