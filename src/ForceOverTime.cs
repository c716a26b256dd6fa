using System;
using UnityEngine;

/// <summary>
/// A velocity applied to an entity for a duration, fading by its function.
/// </summary>
[Serializable]
public class ForceOverTime
{
    public Vector2 InitialVelocity;
    public float Duration;
    public float StartTimeStap;
    public bool DisableInput;
    public ForceFunction VelocityFunction;
}
