/*
 * Holds inspector-set hit data for a spike (damage, velocity, duration, input disabling and force
 * function) and returns each value through a getter.
 */
using UnityEngine;

public class Spike : MonoBehaviour
{
    [SerializeField]
    private int _damage;

    /// <summary>
    /// GetVelocity returns this value unchanged, with no scaling or direction applied.
    /// </summary>
    [SerializeField]
    private Vector2 _velocity;

    [SerializeField]
    private float _duration;

    [SerializeField]
    private bool _disableInput;

    [SerializeField]
    private ForceFunction _forceFunction;

    [SerializeField]
    private float _coolDownTime;

    private float _coolDownTimer;

    private bool _isTriggered;

    public Vector2 GetVelocity()
    {
        return _velocity;
    }

    public int GetDamage()
    {
        return _damage;
    }

    public float GetDuration()
    {
        return _duration;
    }

    public bool GetDisableInput()
    {
        return _disableInput;
    }

    public ForceFunction GetForceFunction()
    {
        return _forceFunction;
    }
}
