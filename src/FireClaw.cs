/*
 * A melee skill that, on execution, sweeps a box beside the entity and triggers any attackable or
 * flammable objects inside. It then knocks back and damages each entity of another faction, at
 * most once per attack. AttackStarted clears the hit list, so DoExecuteSkill may run several times
 * in one attack without striking a target twice. The string overload sprays particles or plays one
 * randomly picked sound.
 */
using FMODUnity;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class FireClaw : Skill
{
    [SerializeField] private List<ForceOverTime> _enemyKnockback = new List<ForceOverTime>();
    public BoxCollider2D Collider;


    private List<EntityController> _alreadyHitInThisExecution = new List<EntityController>();

    [SerializeField]
    [EventRef]
    private List<string> _fireClawSounds = new List<string>();

    [SerializeField] private List<ParticleSystem> _sprayParticles = new List<ParticleSystem>();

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
        // The x offset is multiplied by the owner's localScale.x so a flipped entity mirrors the
        // box: offset.x 1.5 with scale.x -1 centres it 1.5 units left of this transform.
        // useLayerMask stays false, so the zero mask filters no layers and triggers are included.
        Physics2D.OverlapBox(new Vector2(transform.position.x + Collider.offset.x * EntityController.transform.localScale.x, transform.position.y + Collider.offset.y), Collider.size, 0, new ContactFilter2D { useTriggers = true, layerMask = 0 }, outList);

        // These two passes act on every overlapping collider on each call, ignoring faction and
        // the hit list.
        outList.Where(c => c.GetComponent<IAttackable>() != null).Select(col => col.GetComponent<IAttackable>()).ToList().ForEach(o => { o.Trigger(); });
        outList.Where(c => c.GetComponent<IFlammable>() != null).Select(col => col.GetComponent<IFlammable>()).ToList().ForEach(o => { o.TriggerAction(); });

        var ownFaction = EntityController.GetUnitFaction();
        var entityControllers = outList.Where(c => c.GetComponent<EntityController>() != null).Select(col => col.GetComponent<EntityController>());

        bool isLeft = false;

        foreach (var entityController in entityControllers)
        {
            if (ownFaction != entityController.GetUnitFaction())
            {
                // An entity with several colliders appears several times in the query; this check
                // lets only its first copy take knockback and damage.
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

    private static System.Random _rng = new System.Random();

    public override void DoExecuteSkill(string message)
    {
        base.DoExecuteSkill(message);
        if (message == "sprayFire")
        {
            foreach (var particle in _sprayParticles)
            {
                particle.Play();
            }
        }
        else if (message == "playSound")
        {
            string sound = "";
            sound = SelectRandomSoundOfList(_fireClawSounds);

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

    private string SelectRandomSoundOfList(List<string> sounds)
    {
        // An empty list returns an empty string, which the caller treats as no sound. Next's upper
        // bound is exclusive, so three sounds give indices 0 to 2.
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
