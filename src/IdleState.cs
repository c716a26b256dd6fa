/// <summary>
/// Standing state that plays the "Idle" clip on layer 0 on entry and otherwise defers to
/// EntityState; StateMachine's physics check picks it when the entity is grounded with horizontal
/// speed of 0.1 or less.
/// </summary>
public class IdleState : EntityState
{
    public IdleState(StateMachine stateMachine, EntityController entityController) : base(stateMachine, entityController)
    {
        _canInterrupt.Add(StateType.Move);
        _canInterrupt.Add(StateType.Fall);
        _canInterrupt.Add(StateType.JumpTransition);
        _canInterrupt.Add(StateType.JumpIdle);
    }

    public override void StartState()
    {
        
        base.StartState();
        _entityController.Play("Idle", 0);
    }  

    public override void ExitState()
    {
        base.ExitState();
    }

    public override void UpdateState()
    {
        base.UpdateState();
    }
}
