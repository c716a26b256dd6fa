/// <summary>
/// Something an attack can break.
/// </summary>
public interface IAttackable
{
    void Trigger();
}
