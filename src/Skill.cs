/*
 * Base component for skills. It holds damage, the owning controller and skill set, a per-skill
 * cooldown, and a global cooldown shared through the skill set. CanExecute compares both stored
 * timestamps with Time.time. AttackFinished sets both timestamps, so cooldowns start when an
 * attack ends, not when it begins.
 */
using UnityEngine;

public abstract class Skill : MonoBehaviour
{
    public float GlobalCooldown;
    public float Cooldown;
    /// <summary>
    /// This is the Time.time at which the skill becomes usable again. It stays 0 until the first
    /// AttackFinished, so a new skill is usable at once.
    /// </summary>
    protected float _currentCooldown;

    [SerializeField]
    private string _skillName;
    
    [SerializeField]
    private SkillType _skillType;

    public string SkillName 
    { 
        get => _skillName; 
        set => _skillName = value;
    }
    public SkillType SkillType
    {
        get => _skillType;
        set => _skillType = value;
    }
    
    public int Damage;

    public EntityController EntityController;
    public SkillSet SkillSet;

    public virtual void Awake()
    {

    }

    public virtual void Update()
    {

    }

    public virtual bool CanExecute()
    {
        return Time.time >= _currentCooldown && Time.time >= SkillSet.CurrentGlobalCooldown;
    }

    public virtual void DoExecuteSkill() { }
    public virtual void DoExecuteSkill(string message) { }
    public virtual void AttackFinished() {
        // For example, finishing at 10 s with Cooldown 2 and GlobalCooldown 0.5 blocks this skill
        // until 12 s. Every skill checking the same SkillSet is blocked until 10.5 s.
        _currentCooldown = Time.time + Cooldown;
        SkillSet.CurrentGlobalCooldown = Time.time + GlobalCooldown;
    }
    public virtual void SkillFinished() { }
    public virtual void AttackStarted() { }
}
