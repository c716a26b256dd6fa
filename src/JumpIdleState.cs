/// <summary>
/// Airborne rising state that plays "JumpIdle" on entry and, as upward speed drops, reports
/// JumpTransition or Fall as the follow-up.
/// </summary>
public class JumpIdleState : EntityState
{
    public JumpIdleState(StateMachine stateMachine, EntityController entityController) : base(stateMachine, entityController)
    {
        _canInterrupt.Add(StateType.Idle);
        _canInterrupt.Add(StateType.Move);
    }

    public override void StartState()
    {
        
        base.StartState();
        _entityController.Play("JumpIdle", 0);
    }

    public override void UpdateState()
    {
        base.UpdateState();
        
        float yVelo = _entityController.GetVelocity().y;

        // normal fall
        if (yVelo < -4)
        {
            _stateMachine.ReportFollowUp(StateType.Fall);
            return;
        }

        // at the Jump peak
        if (yVelo < 4)
        {
            _stateMachine.ReportFollowUp(StateType.JumpTransition);
        }
    }

    public override void ExitState()
    {
        base.ExitState();
    }
}
