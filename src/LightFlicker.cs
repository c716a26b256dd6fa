/*
 * Makes a Light2D pulse by stepping its intensity up or down each frame and turning around at the
 * high and low limits. Start only logs a missing light or reversed limits, and Update still runs
 * after either message.
 */
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

public class LightFlicker : MonoBehaviour
{
    [SerializeField] private float _speed = 0.0004f;
    [SerializeField] private float _highLimit;
    [SerializeField] private float _lowLimit;

    private Light2D _lightData;
    private bool _goingUp = true;

    void Start()
    {
        _lightData = GetComponent<Light2D>();

        if (_lightData == null)
            Debug.Log("No Light2D Component found!");

        if (_lowLimit > _highLimit)
            Debug.Log("HighLimit has to be higher than LowLimit!");
    }

    void Update()
    {
        if (_goingUp)
        {
            _lightData.intensity += _speed;
        }
        else
        {
            _lightData.intensity -= _speed;
        }


        // The step is per frame and not scaled by time, so the pulse speed follows the frame rate.
        // Intensity can pass a limit by up to one step before the direction turns.
        if (_lightData.intensity >= _highLimit)
            _goingUp = false;

        if (_lightData.intensity <= _lowLimit)
            _goingUp = true;
    }
}
