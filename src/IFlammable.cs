/// <summary>
/// Something fire can burn.
/// </summary>
public interface IFlammable
{
    void TriggerAction();
}
