/// <summary>
/// How a force's velocity changes over its duration.
/// </summary>
public enum ForceFunction
{
    Linear,
    Quadratic,
    Negative_Quadratic
}
