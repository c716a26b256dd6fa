/// <summary>
/// Ground movement state that plays the "Move" clip on layer 0 on entry and has no per-frame logic
/// of its own; physics selects it when the entity is grounded with horizontal speed above 0.1.
/// </summary>
public class MoveState : EntityState
{
    public MoveState(StateMachine stateMachine, EntityController entityController) : base(stateMachine, entityController)
    {
        _canInterrupt.Add(StateType.Idle);
        _canInterrupt.Add(StateType.Fall);
        _canInterrupt.Add(StateType.Land);
        _canInterrupt.Add(StateType.JumpTransition);
        _canInterrupt.Add(StateType.JumpIdle);
        _canInterrupt.Add(StateType.Resheath);
    }

    public override void StartState()
    {
        base.StartState();
        _entityController.Play("Move", 0);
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
