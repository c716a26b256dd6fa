/// <summary>
/// Which input map category is in use.
/// </summary>
public enum InputMode
{
    InGame,
    Menu,
    Options,
    Map,
    Dialog
}
