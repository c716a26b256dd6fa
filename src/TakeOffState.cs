/*
 * Jump-start state. On entry it triggers the physics jump and plays "TakeOff". It leaves itself
 * once layer 0 has played the clip through.
 */
using UnityEngine;

public class TakeOffState : EntityState
{
    public TakeOffState(StateMachine stateMachine, EntityController entityController) : base(stateMachine, entityController)
    {
        _canInterrupt.Add(StateType.Idle);
        _canInterrupt.Add(StateType.Move);
        _canInterrupt.Add(StateType.Land);
        _canInterrupt.Add(StateType.Fall);
        _canInterrupt.Add(StateType.JumpTransition);
        _canInterrupt.Add(StateType.JumpIdle);
    }

    public override void StartState()
    {
        base.StartState();

        // Jump runs before the clip starts, so upward velocity already exists when StateMachine
        // next checks physics and can pick JumpIdle.
        _entityController.OurUnityPhysics.Jump();
        _entityController.Play("TakeOff", 0f);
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
