/*
 * Drives the Perlin noise on a Cinemachine virtual camera. Shake stores amplitude, frequency and
 * duration with a start time. Each Update applies those gains while inside the duration and sets
 * them to zero otherwise.
 */
using UnityEngine;
using Cinemachine;

public class ShakeCam : MonoBehaviour
{

    [SerializeField]
    private CinemachineVirtualCamera _camToRumble;

    private CinemachineBasicMultiChannelPerlin _noiseModule;

    /// <summary>
    /// A start of -1000 lies far in the past, so no shake runs before the first Shake call.
    /// </summary>
    private float _startTimeStamp = -1000f;

    private float _duration = 0.5f;

    private float _amplitude = 0.5f;

    private float _frequency = 0.5f;

    private void Awake()
    {
        // The noise module is fetched once in Awake; Update writes to it every frame.
        _noiseModule = _camToRumble.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
    }

    void Update()
    {
        if (Time.time - _startTimeStamp < _duration)
        {
            _noiseModule.m_AmplitudeGain = _amplitude;
            _noiseModule.m_FrequencyGain = _frequency;
        }
        else
        {
            _noiseModule.m_AmplitudeGain = 0.0f;
            _noiseModule.m_FrequencyGain = 0.0f;
        }
    }

    /// <summary>
    /// A new call replaces any running shake and restarts its timer. For example, Shake(0.3, 1.5,
    /// 5) at t=10 keeps the gains set until t=15.
    /// </summary>
    public void Shake(float amplitude, float frequency, float duration)
    {
        _amplitude = amplitude;
        _duration = duration;
        _frequency = frequency;

        _startTimeStamp = Time.time;
    }
}
