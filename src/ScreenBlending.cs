/*
 * Fades a sprite cover in and out over the screen using a state cycle. StartBlending enters
 * FadeIn, where alpha rises along a cubic curve over _fadingTime. Visible then fires the fullAlpha
 * callback once. Under TimedFadeBack, Visible switches to FadeOut after _fullVisibleTime. FadeOut
 * lowers alpha, fires the halfway and end callbacks, and settles in Invisible until the next
 * StartBlending. Every Update writes _visibility into the alpha of _fadeColor and assigns that
 * color to the sprite.
 */
using UnityEngine;

public class ScreenBlending : MonoBehaviour
{
    private enum FadingState
    {
        Visible,
        FadeOut,
        Invisible,
        FadeIn
    }

    public enum FadingPolicy
    {
        TimedFadeBack,
        WaitForInstructionsFadeBack
    }

    [SerializeField]
    private SpriteRenderer _screenBlender;

    [SerializeField]
    private bool _initialVisible = true;

    [SerializeField]
    private float _fadingTime = 2;

    [SerializeField]
    private Color _fadeColor = Color.black;

    [SerializeField]
    private FadingPolicy _activeFadingPolicy;

    [Header("Settings for Timed Fade Back policy")]
    [SerializeField]
    private float _fullVisibleTime = 1.5f;

    /// <summary>
    /// This is the base for elapsed time in every timed state; StartBlending and each state switch
    /// reset it.
    /// </summary>
    private float _lastStateChangeTime;

    /// <summary>
    /// Alpha is written to the sprite each frame: 1 fully covers with _fadeColor and 0 is
    /// transparent.
    /// </summary>
    private float _visibility = 1.0f;

    /// <summary>
    /// Starts Visible or Invisible as _initialVisible says; from Visible under TimedFadeBack a
    /// fade-out begins once Time.time passes _fullVisibleTime.
    /// </summary>
    private FadingState _activeState;

    public float FadingTime {
        set { _fadingTime = value; }
        get { return _fadingTime; }
    }

    public delegate void BlackscreenCallback();

    private BlackscreenCallback _fullAlphaCallback;
    private BlackscreenCallback _halfVisibleAgainCallback;
    private BlackscreenCallback _fullVisibleAgainCallback;

    void Start()
    {
        _visibility = _initialVisible ? 1.0f : 0.0f;
        _activeState = _initialVisible ? FadingState.Visible : FadingState.Invisible;
        _screenBlender.color = _fadeColor;
    }

    void Update()
    {
        float curTime = Time.time;

        switch (_activeState)
        {
            case FadingState.Visible:
                // fullAlpha fires on the first frame in Visible and is then cleared, so it cannot
                // repeat.
                if (_fullAlphaCallback != null)
                {
                    _fullAlphaCallback();
                    _fullAlphaCallback = null;
                }

                // Under WaitForInstructionsFadeBack the state stays Visible until SetFadingPolicy
                // picks TimedFadeBack. With _fullVisibleTime 1.5, the fade-out starts on the first
                // frame more than 1.5 s after entering Visible.
                if (_activeFadingPolicy == FadingPolicy.TimedFadeBack && curTime - _lastStateChangeTime > _fullVisibleTime)
                {
                    _activeState = FadingState.FadeOut;
                    _lastStateChangeTime = Time.time;
                }
                break;
            case FadingState.FadeOut:
                float dt = curTime - _lastStateChangeTime;

                if (dt > _fadingTime)
                {
                    // A frame that steps past the end still calls what the fade has not called yet.
                    _halfVisibleAgainCallback?.Invoke();
                    _halfVisibleAgainCallback = null;
                    _fullVisibleAgainCallback?.Invoke();
                    _fullVisibleAgainCallback = null;
                    _activeState = FadingState.Invisible;
                    _lastStateChangeTime = Time.time;
                    _visibility = 0.0f;
                }
                else
                {
                    // f runs from 0 to 1 across the fade. For example, _fadingTime 2 and dt 1.2
                    // give f 0.6, which passes the halfway callback and gives visibility 1 - 0.216
                    // = 0.784.
                    float f = dt / _fadingTime;

                    // call custom callback on halftime
                    if (_halfVisibleAgainCallback != null && f > 0.5f)
                    {
                        _halfVisibleAgainCallback();
                        _halfVisibleAgainCallback = null;
                    }

                    // The 0.99 threshold lets the end callback fire inside the fade when a late
                    // frame lands just before dt passes _fadingTime.
                    if (_fullVisibleAgainCallback != null && f > 0.99f)
                    {
                        _fullVisibleAgainCallback();
                        _fullVisibleAgainCallback = null;
                    }

                    _visibility = 1.0f - Transitionfunction(f);
                }
                break;
            case FadingState.FadeIn:
                float dtwo = curTime - _lastStateChangeTime;

                // Once the fade-in time has elapsed, the cover is pinned to full alpha and Visible
                // starts timing.
                if (dtwo > _fadingTime)
                {
                    _activeState = FadingState.Visible;
                    _lastStateChangeTime = Time.time;
                    _visibility = 1;
                }
                else
                {
                    float f = dtwo / _fadingTime;
                    // For example, f 0.5 gives visibility 0.125, so the cover rises slowly at
                    // first and then quickly.
                    _visibility = Transitionfunction(f);
                }
                break;
        }

        // The serialized color's alpha is overwritten every frame, so only its RGB comes from the
        // inspector.
        _fadeColor.a = _visibility;
        _screenBlender.color = _fadeColor;
    }

    private float Transitionfunction(float x)
    {
        // Returns the cube of x clamped to the range 0 to 1.
        return Mathf.Clamp(x * x * x, 0, 1);
    }

    public void StartBlending(BlackscreenCallback fullAlpha, BlackscreenCallback halfVisibleAgain, BlackscreenCallback fullVisibleAgain)
    {
        // This restarts a fade-in from any state and replaces callbacks that have not yet fired.
        // Visibility is recomputed from f = 0 on the next frame, whatever the current alpha. Any
        // callback may be null.
        _activeState = FadingState.FadeIn;
        _lastStateChangeTime = Time.time;
        _fullAlphaCallback = fullAlpha;
        _halfVisibleAgainCallback = halfVisibleAgain;
        _fullVisibleAgainCallback = fullVisibleAgain;
    }

    /// <summary>
    /// The new policy is read only in the Visible state.
    /// </summary>
    public void SetFadingPolicy(FadingPolicy policy)
    {
        _activeFadingPolicy = policy;
    }
}
