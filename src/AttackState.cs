/*
 * Runs an entity's attack through the skill set's active skill. On entry it tells the skill the
 * attack started and plays the animation named after that skill on layer 0. Each update checks
 * whether that clip's normalized time has reached 1; if so, the state leaves itself and reports
 * Resheath as the follow-up. On exit the skill's AttackFinished runs, which starts its cooldowns.
 */
using UnityEngine;

public class AttackState : EntityState
{
    public AttackState(StateMachine stateMachine, EntityController entityController) : base(stateMachine, entityController)
    {
        // CanInterruptState returns true only for the state types added to this list.
        _canInterrupt.Add(StateType.Idle);
        _canInterrupt.Add(StateType.Move);
        _canInterrupt.Add(StateType.TakeOff);
        _canInterrupt.Add(StateType.JumpIdle);
        _canInterrupt.Add(StateType.JumpTransition);
        _canInterrupt.Add(StateType.Fall);
        _canInterrupt.Add(StateType.Land);
        _canInterrupt.Add(StateType.Resheath);
    }

    public override void StartState()
    {
        base.StartState();
        _entityController.SkillSet.ActiveSkill.AttackStarted();
        // The animator state must carry the same name as the skill's SkillName, because that name
        // is the one passed to Play.
        _entityController.Play(_entityController.SkillSet.ActiveSkill.SkillName, 0);
    }

    public override void UpdateState()
    {
        base.UpdateState();
        if (_entityController.Anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
        {
            _stateMachine.LeaveCurrentState();
            _stateMachine.ReportFollowUp(StateType.Resheath);
        }
    }

    public override void ExitState()
    {
        base.ExitState();
        // This runs on every exit, including an interrupted one, so the cooldown starts whether or
        // not the animation finished.
        _entityController.SkillSet.ActiveSkill.AttackFinished();
    }
}
