/// <summary>
/// Items an event can drop; the names are prefab names under Resources/Items.
/// </summary>
public enum Drop
{
    Heart,
    HeartPiece
}
