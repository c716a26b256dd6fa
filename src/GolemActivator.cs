/*
 * Wakes a dormant golem the first time the player enters this object's 2D trigger. Start removes
 * the shelter and throw-stuff objects unless the saved lever state for _id is true. The trigger
 * plays boss music, plays the Awake animation and plays an optional FMOD one-shot. Update then
 * waits until 0.3 s have passed and the animation has finished. After that it activates the golem
 * and destroys this activator. PlayAwakeEffects shakes the camera and plays every awake particle
 * system.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

public class GolemActivator : MonoBehaviour
{
    [SerializeField]
    private GameObject _golem;

    [SerializeField]
    private Animator _anim;

    [SerializeField]
    private string _id;

    [SerializeField]
    private GameObject _shelter;

    [SerializeField]
    private ShakeCam _shakeCamHandle;

    [SerializeField]
    private List<ParticleSystem> _awakeParticles;

    [SerializeField]
    [EventRef]
    private string _activateGolemSound;

    [SerializeField]
    private GameObject _throwStuffObject;

    private bool _alreadyTriggered = false;

    private float _awakeStartedTimeStamp;

    private AudioManager _audioManager;

    private void Start()
    {
        // The shelter and throw-stuff objects survive only when the stored lever state for _id is
        // true.
        if (!Serializer.Instance.GetLeverState(_id))
        {
            _shelter.SetActive(false);
            Destroy(_shelter);
            Destroy(_throwStuffObject);
        }
        // If no object has the AudioManager tag, _audioManager stays null and the music call in
        // OnTriggerEnter2D is skipped.
        _audioManager = GameObject.FindGameObjectWithTag("AudioManager")?.GetComponent<AudioManager>();
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        // This guard makes the wake sequence run at most once per activator.
        if (_alreadyTriggered)
        {
            return;
        }

        if (collision.CompareTag("Player"))
        {
            _audioManager?.StartMusic(MusicTag.Boss, true);

            _anim.Play("Awake");

            if (!string.IsNullOrEmpty(_activateGolemSound))
            {
                RuntimeManager.PlayOneShotAttached(_activateGolemSound, gameObject);
            }

            _alreadyTriggered = true;
            // Update ignores the animation until 0.3 s after the trigger. For example, a trigger
            // at t=10 is first checked at t=10.3.
            _awakeStartedTimeStamp = Time.time + 0.3f;
        }
    }

    private void Update()
    {
        if (!_alreadyTriggered || Time.time < _awakeStartedTimeStamp)
        {
            return;
        }

        // normalizedTime reaches 1 once layer 0's current state has played through one full cycle.
        if (_anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
        {
            _golem.SetActive(true);

            gameObject.SetActive(false);
            Destroy(gameObject);
        }
    }

    private void PlayAwakeEffects()
    {
        // Shakes with amplitude 0.3 and frequency 1.5 for 5 seconds.
        _shakeCamHandle.Shake(0.3f, 1.5f, 5);

        foreach (var particle in _awakeParticles)
        {
            particle.Play();
        }
    }
}
