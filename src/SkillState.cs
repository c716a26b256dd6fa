/// <summary>
/// Runs the active skill of the entity's SkillSet. Entry calls AttackStarted and plays the clip
/// named by the skill's SkillName. Exit calls AttackFinished, so these two calls bracket every use
/// of the state.
/// </summary>
public class SkillState : EntityState
{
    public SkillState(StateMachine stateMachine, EntityController entityController) : base(stateMachine, entityController)
    {
        // What is done after attack animation is done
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

        _entityController.Play(_entityController.SkillSet.ActiveSkill.SkillName, 0);
    }

    public override void UpdateState()
    {
        base.UpdateState();
        // From 80% of the clip onward, SkillFinished is called on each update until the state
        // leaves at 100%.
        if (_entityController.Anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.8f)
        {
            _entityController.SkillSet.ActiveSkill.SkillFinished();
        }
        if (_entityController.Anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
        {
            _stateMachine.LeaveCurrentState();
        }
    }

    public override void ExitState()
    {
        base.ExitState();
        _entityController.SkillSet.ActiveSkill.AttackFinished();
    }
}
