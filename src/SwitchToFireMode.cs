/*
 * Skill whose execution does nothing beyond the base hooks. Its only shown effect is the inherited
 * cooldown handling when its attack finishes.
 */
using UnityEngine;

public class SwitchToFireMode : Skill
{
    public override bool CanExecute()
    {
        return base.CanExecute();
    }

    private void Attack()
    {

    }

    public override void AttackStarted()
    {
        base.AttackStarted();
    }

    public override void DoExecuteSkill()
    {
        base.DoExecuteSkill();
        Attack();
    }
}
