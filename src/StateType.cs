/// <summary>
/// The states an entity's state machine can be in.
/// </summary>
public enum StateType
{
    TakeOff,
    JumpIdle,
    JumpTransition,
    Fall,
    Land,
    Idle,
    Move,
    Attack,
    Resheath,
    Dash,
    Hit,
    Death,
    Skill
}
