/// <summary>
/// Landing state that plays "Land" and leaves itself once the clip ends; on the ground,
/// StateMachine's physics check then selects Idle or Move by horizontal speed.
/// </summary>
public class LandingState : EntityState
{
    public LandingState(StateMachine stateMachine, EntityController entityController) : base(stateMachine, entityController)
    {
        _canInterrupt.Add(StateType.Idle);
        _canInterrupt.Add(StateType.Fall);
    }
    
    public override void StartState()
    {
        
        base.StartState();
        _entityController.Play("Land", 0);
    }

    public override void UpdateState()
    {
        base.UpdateState();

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
