/// <summary>
/// Area music; None comes first, as it is AudioManager's starting tag.
/// </summary>
public enum MusicTag
{
    None,
    Dessert,
    Jungle,
    Menu,
    Atmo,
    Wind,
    Fire,
    Torch,
    Boss,
    Forest,
    Ruins
}
