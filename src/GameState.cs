/// <summary>
/// What the game is doing; InGame comes first, as nothing sets it when a room starts.
/// </summary>
public enum GameState
{
    InGame,
    Menu,
    Map,
    Options,
    Dialog,
    MainMenu
}
