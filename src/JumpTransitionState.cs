/// <summary>
/// Jump-peak state that plays the "JumpTransition" clip once and then clears itself from
/// StateMachine.
/// </summary>
public class JumpTransitionState : EntityState
{
    public JumpTransitionState(StateMachine stateMachine, EntityController entityController) : base(stateMachine, entityController)
    {
        _canInterrupt.Add(StateType.Idle);
        _canInterrupt.Add(StateType.Move);
        _canInterrupt.Add(StateType.JumpIdle);
    }

    public override void StartState()
    {
        
        base.StartState();
        _entityController.Play("JumpTransition", 0);
    }

    public override void UpdateState()
    {
        base.UpdateState();

        // After LeaveCurrentState the current state is null, so the next update adopts the physics
        // choice: JumpIdle for upward speed above 0.1 while airborne, otherwise Fall.
        if (_entityController.Anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
        {
            _stateMachine.LeaveCurrentState();
        }
    }

    public override void ExitState()
    {
        base.ExitState();
    }
}
