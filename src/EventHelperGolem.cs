/*
 * Plays every particle system in the serialized list, in list order, whenever PlayDeathParticles
 * is called.
 */
using System.Collections.Generic;
using UnityEngine;

public class EventHelperGolem : MonoBehaviour
{
    [SerializeField] private EntityController _entityController;
    [SerializeField] private List<ParticleSystem> _deathParticles;

    public void PlayDeathParticles()
    {
        foreach (ParticleSystem deathParticle in _deathParticles)
        {
            deathParticle.Play();
        }
    }
}
