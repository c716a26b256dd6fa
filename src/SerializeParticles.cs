/*
 * Plays a one-time effect on load: a camera shake, particles and up to two sounds. It runs only
 * when a condition object is saved as changed and this effect has not been saved yet. Everything
 * happens in Awake, so the effect shows when a scene loads after the condition was met, and saving
 * _id as true keeps it from repeating.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

public class SerializeParticles : MonoBehaviour
{
    [SerializeField] private string _conditionId;
    [SerializeField] private string _id;
    [SerializeField] private List<ParticleSystem> _particleSystem = new List<ParticleSystem>();

    [Header("CameraShake")] 
    [SerializeField] private ShakeCam _camHandle;
    [SerializeField] private float _shakeStrength = 5f;
    [SerializeField] private float _shakeSpeed = 1.5f;
    [SerializeField] private float _shakeDuration = 1.2f;

    [SerializeField] [EventRef] private string _particleSounds;
    [SerializeField] [EventRef] private string _particleSounds2;
    
    private void Awake()
    {
        var ser = Serializer.Instance;

        // This script never registers _conditionId itself, so if the Serializer does not know the
        // condition, everything is skipped, including loading _id.
        if (!ser.EnvironmentObjectExistsAlready(_conditionId)) return;

        ser.LoadEnvironmentObjectIfNotExists(_id);
        // Once _id is saved as true the effect is over and is not played again.
        if (ser.GetEnvironmentObjectState(_id)) return;
        
        if (ser.GetEnvironmentObjectState(_conditionId))
        {
            _camHandle.Shake(_shakeStrength, _shakeSpeed, _shakeDuration);
            foreach (var item in _particleSystem)
            {
                item.Play();
            }

            // Each sound plays when it is set.
            if (!string.IsNullOrEmpty(_particleSounds))
            {
                RuntimeManager.PlayOneShotAttached(_particleSounds, gameObject);
            }
            if (!string.IsNullOrEmpty(_particleSounds2))
            {
                RuntimeManager.PlayOneShotAttached(_particleSounds2, gameObject);
            }
            
            //save state
            ser.EnvironmentObjectChanged(_id, true);
        }
    }
}
