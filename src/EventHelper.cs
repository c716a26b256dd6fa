/*
 * Exposes public one-call methods that forward to a serialized EntityController: play a sound,
 * immobilize, push, dash, or drive the current skill. StopMusic is the exception: it reaches a
 * tagged AudioManager, and only when _stopMusic is set.
 */
using UnityEngine;

public class EventHelper : MonoBehaviour
{
    [SerializeField] private EntityController _entityController;
    [SerializeField] private bool _stopMusic;

    public void PlaySound(SoundType soundType)
    {
        _entityController.PlaySound(soundType);
    }

    /// <summary>
    /// Immobilizes only if IsGrounded is true at the moment of the call; a midair call is ignored,
    /// not deferred.
    /// </summary>
    public void ImmobilizeIfGrounded(float time)
    {
        if (_entityController.IsGrounded())
        {
            _entityController.ReceiveImmobilize(time);
        }
    }

    public void Immobilize(float time)
    {
        _entityController.ReceiveImmobilize(time);
    }

    public void ExecuteSkill()
    {
        _entityController.SkillSet.ExecuteCurrentSkill();
    }

    public void MessageToSkill(string message)
    {
        _entityController.SkillSet.ExecuteCurrentSkill(message);
    }

    public void AddForce(Vector2 force, float time, ForceFunction function)
    {
        // Stamping StartTimeStap with Time.time makes Duration count from this call; DisableInput
        // false leaves input enabled during the push.
        _entityController.ApplyForce(new ForceOverTime
        {
            DisableInput = false,
            Duration = time,
            InitialVelocity = force,
            StartTimeStap = Time.time,
            VelocityFunction = function
        }, false, false, true, false);
    }

    public void ApplyDashForce()
    {
        _entityController.ApplyDashForce();
    }

    public void StopMusic()
    {
        // The inspector flag gates the whole lookup, so instances without it never search by tag;
        // a missing object or component also ends quietly.
        if (!_stopMusic)
            return;

        var myGameObject = GameObject.FindGameObjectWithTag("AudioManager");
        if (myGameObject != null)
        {
            AudioManager audioManager = myGameObject.GetComponent<AudioManager>();

            if (audioManager != null)
            {
                audioManager.StopCurrentMusic();
            }
        }
    }
}
