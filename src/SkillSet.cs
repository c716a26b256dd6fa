/*
 * Tracks which skill components among this object's children are learned, and which one runs next.
 * Awake registers the already active children and reports each name to the controller. Inactive
 * children become learned later by name, through AddSkill or AddSerialisedSkills, which also
 * enable them. Lookups by type need an exact runtime type match. Callers choose a skill with
 * SetActiveSkill and run it with ExecuteCurrentSkill, or do both with ExecuteSkill.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SkillSet : MonoBehaviour
{
    public GameObject SkillContainer;
    public List<Skill> Skills { get; set; } = new List<Skill>();

    public EntityController Controller;

    private float _globalCooldownTimer;
    /// <summary>
    /// Time.time until which skills using this set are blocked. Skill.AttackFinished writes it.
    /// </summary>
    public float CurrentGlobalCooldown { get; set; }

    public Skill ActiveSkill { get; private set; }

    private void Awake()
    {
        // Only direct children are scanned.
        foreach (Transform child in transform)
        {
            if (child.gameObject.activeSelf)
            {
                Skill skill = child.GetComponent<Skill>();
                if (skill != null)
                {
                    Skills.Add(skill);
                    // Only Awake reports skill names to the controller. The later enabling methods
                    // do not.
                    Controller.AddSkill(skill.SkillName);
                }
            }
        }
    }

    public bool AddSkill(string skillName)
    {
        foreach (Transform child in transform)
        {
            // Only inactive children can match, so asking for an already active skill returns
            // false instead of adding it twice.
            if (!child.gameObject.activeSelf)
            {
                Skill skill = child.GetComponent<Skill>();
                if (skill != null && skill.SkillName == skillName)
                {
                    Skills.Add(skill);
                    child.gameObject.SetActive(true);
                    // The first matching child wins, and the search stops there.
                    return true;
                }
            }
        }
        return false;
    }

    public void SendMessage<T>(string message) where T : Skill
    {
        // GetType() must equal typeof(T) exactly, so a subclass of T does not match.
        Skill skill = Skills.FirstOrDefault(s => s.GetType() == typeof(T));
        if (skill == null)
        {
            Debug.Log("Skill not learned: can't send message!");
            return;
        }
        skill.DoExecuteSkill(message);
    }
    
    public bool HasSkillOfType<T>() where T : Skill
    {
        return Skills.FirstOrDefault(s => s.GetType() == typeof(T)) != null;
    }

    public Skill GetSkillOfType<T>() where T : Skill
    {
        return Skills.FirstOrDefault(s => s.GetType() == typeof(T));
    }

    public void AddSerialisedSkills(List<string> skills)
    {
        foreach (Transform child in transform)
        {
            Skill skill = child.GetComponent<Skill>();
            // A name in the list that is already active is skipped, so calling this twice adds
            // nothing twice.
            if (skill != null && skills.Contains(skill.SkillName) && !child.gameObject.activeSelf)
            {
                child.gameObject.SetActive(true);
                Skills.Add(skill);
            }
        }
    }

    public bool SetActiveSkill<T>() // Set the skill to execute but don't execute
    {
        Skill skill = Skills.FirstOrDefault(s => s.GetType() == typeof(T));
        if (skill == null)
        {
            Debug.Log("Skill not learned!");
            return false;
        }
        // If T is not learned, ActiveSkill keeps its previous value.
        ActiveSkill = skill;
        return true;
    }

    public void ExecuteCurrentSkill() // Execute currently established skill !Only to be executed after SetActiveSkill
    {
        ActiveSkill.DoExecuteSkill();
    }

    public void ExecuteCurrentSkill(string message) // Execute currently established skill !Only to be executed after SetActiveSkill
    {
        ActiveSkill.DoExecuteSkill(message);
    }

    /// <summary>
    /// If T is not learned, SetActiveSkill returns false and no skill runs.
    /// </summary>
    public void ExecuteSkill<T>() // Set the skill to execute and execute
    {
        if (SetActiveSkill<T>())
        {
            ExecuteCurrentSkill();
        }
    }
}
