/// <summary>
/// The axis a camera point moves along.
/// </summary>
public enum CamPointDirection
{
    Horizontal,
    Vertical
}
