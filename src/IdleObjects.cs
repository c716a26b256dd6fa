using UnityEngine;

/// <summary>
/// Replays an animation every TimeIntervall seconds.
/// </summary>
public class IdleObjects : MonoBehaviour
{
    public float TimeIntervall;

    public string AnimationName ="";

    private float _timer = 0;

    public Animator Animator;

    private bool _useRandom = true;
    // Start is called before the first frame update
    void Start()
    {
        // The random starting offset spreads copies so they do not play in sync.
        if(_useRandom)
            _timer = Random.Range(0f, TimeIntervall);
    }

    // Update is called once per frame
    void Update()
    {
        _timer += Time.deltaTime;
        if (_timer >= TimeIntervall)
        {
            Animator.Play(AnimationName);
            // Resetting to 0 drops any overshoot, so the real period is slightly longer than
            // TimeIntervall.
            _timer = 0;
        }
    }
}
