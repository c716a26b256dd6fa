using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each frame it chooses the next state in ascending priority: physics first, then follow-up
/// reports, then input reports, and each report only wins if its state can interrupt the earlier
/// choice.
/// </summary>
public class StateMachine
{
    // Current State
    private EntityState _currentState;

    // This is the guy the State was before the currentState
    private EntityState _previousState;

    // When State is wanted With Player Input
    private EntityState _wantedInputState;

    // When State is wanted through follow up logic
    private EntityState _wantedFollowUpState;

    // the Entity
    private EntityController _entityController;

    /// <summary>
    /// Maps StateType to a concrete class; CheckForState needs an entry here for every state it may
    /// create.
    /// </summary>
    private static Dictionary<StateType, Type> _stateToType;
    public static Dictionary<StateType, Type> StateToType
    {
        get { return _stateToType; }
    }

    /// <summary>
    /// Reverse map, used to turn the current state's runtime type back into a StateType.
    /// </summary>
    private static Dictionary<Type, StateType> _typeToState;
    public static Dictionary<Type, StateType> TypeToState
    {
        get { return _typeToState; }
    }
    
    // hashmap for instantiatedstates to only instantiate Type 1 instance (one state multiple objects is not allowed)
    private Dictionary<StateType, EntityState> _entityStates = new();

    // allowed state list
    private List<StateType> _allowedStateTypes = new();

    public List<StateType> AllowedStateTypes
    {
        get => _allowedStateTypes;
        set => _allowedStateTypes = value;
    }

    // States during which the entities will not flip their visuals, because player is "attacking"
    private static List<StateType> _noFlippingStates;
    
    /// <summary>
    /// The static constructor fills both maps once for all machines; a new state type must be added
    /// to both or the lookups throw KeyNotFoundException.
    /// </summary>
    static StateMachine()
    {
        // Populate static hashmaps for Type to Enemy state
        _stateToType = new Dictionary<StateType, Type>();
        _typeToState = new Dictionary<Type, StateType>();
        _noFlippingStates = new List<StateType>()
        {
            StateType.Attack,
            StateType.Dash,
            StateType.Hit,
            StateType.Death,
            StateType.Skill
        };
        _stateToType[StateType.TakeOff] = typeof(TakeOffState);
        _stateToType[StateType.JumpIdle] = typeof(JumpIdleState);
        _stateToType[StateType.JumpTransition] = typeof(JumpTransitionState);
        _stateToType[StateType.Fall] = typeof(FallingState);
        _stateToType[StateType.Land] = typeof(LandingState);
        _stateToType[StateType.Idle] = typeof(IdleState);
        _stateToType[StateType.Move] = typeof(MoveState);
        _stateToType[StateType.Attack] = typeof(AttackState);
        _stateToType[StateType.Resheath] = typeof(ResheathState);
        _stateToType[StateType.Dash] = typeof(DashState);
        _stateToType[StateType.Hit] = typeof(HitState);
        _stateToType[StateType.Death] = typeof(DeathState);
        _stateToType[StateType.Skill] = typeof(SkillState);
        

        _typeToState[typeof(TakeOffState)] = StateType.TakeOff;
        _typeToState[typeof(JumpIdleState)] = StateType.JumpIdle;
        _typeToState[typeof(JumpTransitionState)] = StateType.JumpTransition;
        _typeToState[typeof(FallingState)] = StateType.Fall;
        _typeToState[typeof(LandingState)] = StateType.Land;
        _typeToState[typeof(IdleState)] = StateType.Idle;
        _typeToState[typeof(MoveState)] = StateType.Move;
        _typeToState[typeof(AttackState)] = StateType.Attack;
        _typeToState[typeof(ResheathState)] = StateType.Resheath;
        _typeToState[typeof(DashState)] = StateType.Dash;
        _typeToState[typeof(HitState)] = StateType.Hit;
        _typeToState[typeof(DeathState)] = StateType.Death;
        _typeToState[typeof(SkillState)] = StateType.Skill;
    }

    public StateMachine(EntityController entityController)
    {
        _entityController = entityController;

        // Initialize wanted Idle state (single instance)
        CheckForState(StateType.Idle);
        // Starting in Idle means _currentState is never null before the first update.
        _currentState = _entityStates[StateType.Idle];
    }
    
    /// <summary>
    /// Reports only last for one frame and are cleared after the change attempt, so they have to be
    /// sent again every frame.
    /// </summary>
    public void UpdateCurrentState()
    {
        _currentState?.UpdateState();
        
        EntityState nextState = DetermineStateByPhysics();
        if (_wantedFollowUpState != null )
        {
            // A follow-up only replaces the physics choice if it is allowed to interrupt that
            // state.
            nextState = _wantedFollowUpState.CanInterruptState(nextState) ? _wantedFollowUpState : nextState;
        }
        if (_wantedInputState != null )
        {
            nextState = _wantedInputState.CanInterruptState(nextState) ? _wantedInputState : nextState;
        }
        TryChangeState(nextState);
        _wantedInputState = null;
        _wantedFollowUpState = null;
    }
    // Change State to the nextState. Returns whether change was successful or not
    private bool TryChangeState(EntityState state)
    {
        // We want to change State and given State is allowed in given Context
        if (_currentState != null && state.CanInterruptState(_currentState))
        {
            _previousState = _currentState;
            _currentState = state;
            // ExitState runs on the old state before StartState runs on the new one.
            _previousState.ExitState();
            _currentState.StartState();
        }
        // There is an unexpected exception and we have to leave currentState for whatever reason
        else if (_currentState == null)
        {
            _currentState =  state;
            _previousState.ExitState();
            _currentState.StartState();
        }
        
        // The result is always false, even when the state did change.
        return false;
    }
    private EntityState DetermineStateByPhysics()
    {
        Vector2 velo = _entityController.GetVelocity();
        bool isGrounded =  _entityController.IsGrounded();
        EntityState nextState = null;

        if (!isGrounded)
        {
            // Because of the 0.1 dead zone, an airborne entity with almost no vertical speed
            // counts as falling.
            if (velo.y > 0.1f)
            {
                nextState = CheckForState(StateType.JumpIdle);
            }
            else
            {
                nextState = CheckForState(StateType.Fall);
            }
        }
        else
        {
            // Means entity is moving on ground
            if (Mathf.Abs(velo.x) > 0.1f)
            {
                nextState = CheckForState(StateType.Move);
            }
            // Means entity is standing on ground
            else
            {
                nextState = CheckForState(StateType.Idle);
            }
        }
        return nextState;
    }
    
    // Checks for the single instance of given StateType. If not present already it will be created
    private EntityState CheckForState(StateType type)
    {
        if (!_entityStates.ContainsKey(type))
        {
            // States are built by reflection and need a constructor that takes (StateMachine,
            // EntityController).
            _entityStates[type] = (EntityState)Activator.CreateInstance(StateToType[type], this, _entityController);
        }
        return _entityStates[type];
    }

    // returns if current State of StateMachine allows flipping or not
    public bool CanCurrentlyFlip()
    {
        // Throws if _currentState is null, which is the case between LeaveCurrentState and the
        // next update.
        return !_noFlippingStates.Contains(TypeToState[_currentState.GetType()]);
    }
    
    // Reports a possible next State with Input
    public void ReportInput(StateType state)
    {
        // CanInterruptState receives null when nothing has been reported yet this frame; the state
        // must be in AllowedStateTypes.
        if (CheckForState(state).CanInterruptState(_wantedInputState) && _allowedStateTypes.Contains(state))
        {
            _wantedInputState = _entityStates[state];
        }
    }
    
    // Report a possible next State with FollowUp Logic
    public void ReportFollowUp(StateType state)
    {
        if (CheckForState(state).CanInterruptState(_wantedFollowUpState) && _allowedStateTypes.Contains(state))
        {
            _wantedFollowUpState = _entityStates[state];
        }
    }

    // Forcefully exit your current State
    public void LeaveCurrentState()
    {
        _previousState = _currentState;
        // Clearing the state lets the next TryChangeState accept any state, since the interrupt
        // check is skipped.
        _currentState = null; // StateMachine will enter anyState when Physics are met and state is allowed
    }

    public StateType GetPreviousState() => TypeToState[_previousState.GetType()];
    public StateType GetCurrentState() => TypeToState[_currentState.GetType()];
}
