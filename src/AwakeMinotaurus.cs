/*
 * Plays a boss wake-up sequence. An "awake" message starts the Awake animation, the boss music and
 * every particle effect, and Update waits for that clip to end before it plays BreakFree. After a
 * configurable delay the separate minotaurus object is switched on and this object's sprite is
 * hidden. A "playSound" message only plays the FMOD awake event attached to this object.
 */
using UnityEngine;
using FMODUnity;
using System.Collections.Generic;

public class AwakeMinotaurus : MonoBehaviour, ITriggerable
{
    [SerializeField]
    private Animator _anim;
    [SerializeField]
    private float _timeTillActivateAfterAnimation = 1.0f;
    [SerializeField]
    private SpriteRenderer _spriteRenderer;
    [SerializeField]
    private GameObject _minotaurusToActivate;
    [SerializeField]
    private List<ParticleSystem> _particleEffects = new List<ParticleSystem>();
    [SerializeField]
    [EventRef] private string _awakesound;

    private bool _hasAlreadyBeenTriggered = false;
    private bool _triggered = false;
    private bool _animationFinished = false;
    private AudioManager _audioManager;

    /// <summary>
    /// This timestamp marks when the minotaurus can be activated after he breaks free
    /// </summary>
    private float _activationTimeStamp = 0.0f;

    void Start()
    {
        _audioManager = GameObject.FindGameObjectWithTag("AudioManager")?.GetComponent<AudioManager>();
    }

    //ITriggerable
    public bool HasAlreadyBeenTriggered()
    {
        return _hasAlreadyBeenTriggered;
    }

    public void SetHasAlreadyBeenTriggeredState(bool value)
    {
        _hasAlreadyBeenTriggered = value;
    }
    //ITriggerable Ende

    void Update()
    {
        // Nothing runs until Trigger has received "awake"; the two phases are separated by
        // _animationFinished.
        if (_triggered)
        {
            if (!_animationFinished)
            {
                //if the awake animation finished, play the break free animation
                if (_anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
                {
                    // Layer 0's normalized time reaching 1 means the Awake clip has played once,
                    // and the delay is counted from that moment. If the clip ends at 10s with a
                    // delay of 1, activation follows after 11s and deactivation after 19s.
                    _activationTimeStamp = Time.time + _timeTillActivateAfterAnimation;
                    _animationFinished = true;
                    _anim.Play("BreakFree");
                }
            }
            else
            {
                //when the breakfree animation is about to finish change the gameobject
                if (Time.time > _activationTimeStamp)
                {
                    // This runs every frame once the timestamp has passed, so the object is
                    // re-enabled and the sprite held at alpha 0 until this object deactivates.
                    _minotaurusToActivate.SetActive(true);
                    _spriteRenderer.color = new Color(1, 1, 1, 0);
                }
                //delete the normal cutscene gameobject after some time
                if (Time.time > _activationTimeStamp + 8)
                {
                    gameObject.SetActive(false);
                }
            }
        }
    }

    public void Trigger(string message = "")
    {
        if (message == "awake")
        {
            _anim.Play("Awake");
            _triggered = true;
            _audioManager.StartMusic(MusicTag.Boss, true);
            foreach (ParticleSystem particle in _particleEffects)
            {
                particle.Play();
            }
        }

        if(message == "playSound")
        {
            RuntimeManager.PlayOneShotAttached(_awakesound, gameObject);
        }
    }
}
