/// <summary>
/// The mood portrait shown with a dialog sentence.
/// </summary>
public enum Mood
{
    None,
    Neutral,
    Happy,
    Sad,
    Angry,
    Surprised
}
