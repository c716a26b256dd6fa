/*
 * Base class for entity states. It holds the owning state machine, the entity controller, and a
 * list of state types that subclasses fill in their constructors. The start, update and exit hooks
 * do nothing unless a subclass overrides them.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class EntityState
{
    protected StateMachine _stateMachine;
    protected EntityController _entityController;
    protected List<StateType> _canInterrupt = new List<StateType>();

    protected EntityState(StateMachine stateMachine, EntityController entityController)
    {
        _stateMachine = stateMachine;
        _entityController = entityController;
    }

    public virtual void StartState() { }
    public virtual void UpdateState() { }
    public bool CanInterruptState(StateType state) 
    {
        return _canInterrupt.Contains(state);
    }

    /// <summary>
    /// A null state always gives true. Otherwise the instance's runtime type is mapped to its
    /// StateType through StateMachine.TypeToState, and that type is checked against the list.
    /// </summary>
    public bool CanInterruptState(EntityState state)
    {
        if (state == null)
        {
            return true;
        }
        return _canInterrupt.Contains(StateMachine.TypeToState[state.GetType()]);
    }
    public virtual void ExitState() { }
}
