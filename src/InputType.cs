/// <summary>
/// Player actions that others ask about, as PlayerController reports them for a frame.
/// </summary>
public enum InputType
{
    Duck,
    Jump,
    ReleaseJump,
    Move,
    Attack,
    Dash,
    FireCombustion,
    FireRecall
}
