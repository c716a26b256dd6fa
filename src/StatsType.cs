/// <summary>
/// The stats a command can change.
/// </summary>
public enum StatsType
{
    Health,
    Flux
}
