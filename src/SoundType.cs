/// <summary>
/// The sounds an entity plays through animation events.
/// </summary>
public enum SoundType
{
}
