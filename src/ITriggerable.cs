/// <summary>
/// Something a trigger can set off once; the state is saved with the room.
/// </summary>
public interface ITriggerable
{
    void Trigger(string message);
    bool HasAlreadyBeenTriggered();
    void SetHasAlreadyBeenTriggeredState(bool value);
}
