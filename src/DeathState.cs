/*
 * Plays the "Death" clip on layer 0. Once the clip's normalized time reaches 1, the ending depends
 * on faction. Non-player entities are told their death animation finished. The player instead
 * triggers a reload of the last checkpoint through ResetManager. The state never leaves itself.
 */
using UnityEngine;

public class DeathState : EntityState
{
    /// <summary>
    /// Once the clip has ended, UpdateState keeps meeting the normalized-time check on every
    /// update. This flag lets the player's checkpoint reload start only once per instance.
    /// </summary>
    private bool _gameLoaded;
    public DeathState(StateMachine stateMachine, EntityController entityController) : base(stateMachine, entityController)
    {
        _canInterrupt.Add(StateType.Idle);
        _canInterrupt.Add(StateType.Move);
        _canInterrupt.Add(StateType.Land);
        _canInterrupt.Add(StateType.Hit);
        _canInterrupt.Add(StateType.Resheath);
        _canInterrupt.Add(StateType.Attack);
        _canInterrupt.Add(StateType.Dash);
        _canInterrupt.Add(StateType.JumpIdle);
        _canInterrupt.Add(StateType.Fall);
    }

    public override void StartState()
    {
        base.StartState();
        _entityController.Play("Death", 0);
    }

    public override void UpdateState()
    {
        base.UpdateState();
        if (_entityController.Anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
        {            
            // Any faction other than Player takes this branch.
            if (_entityController.GetUnitFaction() != UnitFaction.Player)
            {
                _entityController.DeathAnimationFinished();
            }
            else
            {
                if (!_gameLoaded)
                {
                    _gameLoaded = true;
                    ResetManager.Instance.LoadLastCheckPoint();
                }
            }
        }
    }

    public override void ExitState()
    {
        base.ExitState();
    }
}
