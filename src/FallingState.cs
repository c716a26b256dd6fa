/*
 * Plays "Fall" on layer 0. Once the entity is grounded and almost still horizontally, the state
 * leaves itself and reports Land as the follow-up. Only Idle and Move are in its interrupt list.
 */
using UnityEngine;

public class FallingState : EntityState
{
    public FallingState(StateMachine stateMachine, EntityController entityController) : base(stateMachine, entityController)
    {
        _canInterrupt.Add(StateType.Idle);
        _canInterrupt.Add(StateType.Move);
    }

    public override void StartState()
    {
        base.StartState();
        _entityController.Play("Fall", 0);
    }

    public override void UpdateState()
    {
        base.UpdateState();
        // Both conditions must hold. For example, landing with an x velocity of 0.5 keeps the
        // entity in this state until its speed drops below 0.1.
        if (_entityController.IsGrounded() && Mathf.Abs(_entityController.GetVelocity().x) < 0.1f)
        {
            _stateMachine.LeaveCurrentState();
            _stateMachine.ReportFollowUp(StateType.Land);
        }
    }

    public override void ExitState()
    {
        base.ExitState();
    }
}
