/*
 * Skill that moves its own entity instead of hitting others. Every ForceOverTime in _shotKnockback
 * is applied to the owning controller, with the flag set to true. The "attack" message does the
 * same and also plays a randomly chosen configured sound. Other messages are ignored.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UnburrowAttack : Skill
{
    [SerializeField] private List<ForceOverTime> _shotKnockback = new List<ForceOverTime>();
    
    [SerializeField]
    [FMODUnity.EventRef]
    private List<string> _unborrowSounds = new List<string>();

    private static System.Random _rng = new System.Random();

    private void Attack()
    {
        foreach (ForceOverTime moving in _shotKnockback)
        {
            // Forces are applied in list order. An empty list moves nothing.
            EntityController.ApplyForce(moving, true);
        }
    }

    public override void DoExecuteSkill()
    {
        base.DoExecuteSkill();
        Attack();
    }

    public override void DoExecuteSkill(string message) 
    {
        if (message == "attack")
        {
            Attack();
            FMODUnity.RuntimeManager.PlayOneShotAttached(SelectRandomSoundOfList(_unborrowSounds), gameObject);
        }
    }
    
    /// <summary>
    /// Returns "" for an empty list and the only entry for a one-item list. Otherwise it picks
    /// uniformly from [0, Count).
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
