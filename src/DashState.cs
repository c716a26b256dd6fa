/*
 * Plays the "Dash" clip on layer 0 and leaves the state once that clip's normalized time reaches
 * 1. Its interrupt list is the same as the attack state's.
 */
using UnityEngine;

public class DashState : EntityState
{
    public DashState(StateMachine stateMachine, EntityController entityController) : base(stateMachine, entityController)
    {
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
        _entityController.Play("Dash", 0);
    }

    public override void UpdateState()
    {
        base.UpdateState();
        if (_entityController.Anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
        {
            // Unlike the attack and fall states, no follow-up state is reported here.
            _stateMachine.LeaveCurrentState();
        }
    }

    public override void ExitState()
    {
        base.ExitState();
    }
}
