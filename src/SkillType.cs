/// <summary>
/// Which state a skill runs in.
/// </summary>
public enum SkillType
{
    /// <summary>Runs in the Attack state, which is followed by Resheath.</summary>
    Attack,
    /// <summary>Runs in the Skill state, which calls SkillFinished from 80% of the clip on.</summary>
    Skill
}
