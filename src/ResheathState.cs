/// <summary>
/// Plays the "Resheath" clip on entry; once layer 0 has played it through, the state leaves itself
/// so StateMachine chooses the next state on its following update.
/// </summary>
public class ResheathState : EntityState
{
    public ResheathState(StateMachine stateMachine, EntityController entityController) : base(stateMachine, entityController)
    {
        _canInterrupt.Add(StateType.Idle);
    }
    public override void StartState()
    {
        base.StartState();
        _entityController.Play("Resheath", 0);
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
