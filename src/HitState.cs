/// <summary>
/// Hit-reaction state. On entry it plays the "Hit" clip on layer 0. Once the clip has played
/// through, it leaves itself, so StateMachine picks the next state on its next update.
/// </summary>
public class HitState : EntityState
{
    public HitState(StateMachine stateMachine, EntityController entityController) : base(stateMachine, entityController)
    {
        _canInterrupt.Add(StateType.Idle);
        _canInterrupt.Add(StateType.Move);
        _canInterrupt.Add(StateType.TakeOff);
        _canInterrupt.Add(StateType.JumpIdle);
        _canInterrupt.Add(StateType.JumpTransition);
        _canInterrupt.Add(StateType.Fall);
        _canInterrupt.Add(StateType.Land);
        _canInterrupt.Add(StateType.Attack);
        _canInterrupt.Add(StateType.Resheath);
    }

    public override void StartState()
    {
        base.StartState();
        _entityController.Play("Hit", 0);
    }

    public override void UpdateState()
    {
        base.UpdateState();
        // A normalizedTime of 1 means one full play of the current clip; the check repeats every
        // update until it is met.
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
