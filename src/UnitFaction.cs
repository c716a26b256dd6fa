/// <summary>
/// The side an entity fights for.
/// </summary>
public enum UnitFaction
{
    Player,
    Enemy
}
