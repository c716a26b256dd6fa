/*
 * Defers every override to the Skill base class; Attack is empty, so this class adds no effect of
 * its own.
 */
using UnityEngine;

public class Growl : Skill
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
