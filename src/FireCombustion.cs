/*
 * A melee skill that runs only while its owner has no flux overflow, adds flux whenever an attack
 * starts, and on execution hits everything in a box beside the entity. Attackable and flammable
 * objects are triggered on every execution. Each entity of another faction gets each knockback
 * force in turn, then the damage, once per attack thanks to a hit list cleared in AttackStarted.
 * The string overload only handles a sound request.
 */
using FMODUnity;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class FireCombustion : Skill
{
    [SerializeField] private List<ForceOverTime> _enemyKnockback = new List<ForceOverTime>();
    public BoxCollider2D Collider;

    [SerializeField]
    [EventRef]
    private List<string> _fireCombustionSounds = new List<string>();

    private List<EntityController> _alreadyHitInThisExecution = new List<EntityController>();

    [SerializeField] private int _flux;
    [SerializeField] private ParticleSystem _fluxOverflowParticles;
    [SerializeField]
    [EventRef]
    private string _fluxOverflowSound;

    private float _playSoundTimeStamp;
    public override bool CanExecute()
    {
        if (!base.CanExecute())
            return false;

        // Refuses to start while the owner reports flux overflow, on top of whatever the base
        // check requires.
        if (EntityController.HasFluxOverflow)
        {
            return false;
        }

        return true;
    }


    private void Attack()
    {
        List<Collider2D> outList = new List<Collider2D>();
        // The box mirrors with the owner: the x offset flips with localScale.x, while the y offset
        // and the box size are used unscaled.
        Physics2D.OverlapBox(new Vector2(transform.position.x + Collider.offset.x * EntityController.transform.localScale.x, transform.position.y + Collider.offset.y), Collider.size, 0, new ContactFilter2D { useTriggers = true, layerMask = 0 }, outList);

        outList.Where(c => c.GetComponent<IAttackable>() != null).Select(col => col.GetComponent<IAttackable>()).ToList().ForEach(o => { o.Trigger(); });
        outList.Where(c => c.GetComponent<IFlammable>() != null).Select(col => col.GetComponent<IFlammable>()).ToList().ForEach(o => { o.TriggerAction(); });

        var ownFaction = EntityController.GetUnitFaction();
        var entityControllers = outList.Where(c => c.GetComponent<EntityController>() != null).Select(col => col.GetComponent<EntityController>());

        bool targetIsLeft = false;

        foreach (var entityController in entityControllers)
        {
            if (ownFaction != entityController.GetUnitFaction())
            {
                if (!_alreadyHitInThisExecution.Contains(entityController))
                {
                    foreach (var forceOverTime in _enemyKnockback)
                    {
                        // Recomputed for each force but identical on every pass. A target at x 3
                        // with the attacker at x 5 gives -2, so true; equal x gives false.
                        targetIsLeft = entityController.transform.position.x - EntityController.transform.position.x < 0;

                        entityController.ApplyForce(forceOverTime, false, targetIsLeft, true, false);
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

        // Flux is added each time an attack starts, before any hit lands, whether or not anything
        // is struck.
        EntityController.ReceiveFlux(_flux);

        // Reset all hits
        _alreadyHitInThisExecution = new List<EntityController>();
    }

    private static System.Random _rng = new System.Random();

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
            string sound = SelectRandomSoundOfList(_fireCombustionSounds);

            if (!string.IsNullOrEmpty(sound))
            {
                RuntimeManager.PlayOneShotAttached(sound, gameObject);
            }
        }
    }

    /// <summary>
    /// An empty list yields an empty string that the caller skips; a single entry is returned
    /// without touching the shared generator.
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
