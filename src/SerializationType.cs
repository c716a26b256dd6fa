/// <summary>
/// The kinds of saved objects in a savegame.
/// </summary>
public enum SerializationType
{
    TresureChests,
    Levers,
    Collectibles,
    Triggers,
    EnvironmentObjects,
    Boss,
    Npc
}
