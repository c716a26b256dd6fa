using FMODUnity;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Ending sequence: fades to black, shows the to-be-continued text after three seconds, then loads
/// the given room.
/// </summary>
public class Ending : MonoBehaviour
{
    // UI gameobject for to be continued
    private GameObject _tbcText;

    // added for if an ending should be added in a rooom
    [SerializeField] private string _roomId;

    [SerializeField]
    [EventRef] private string _toBeContinuedSound;
    // determine the blend screen fading between the current room and the ending
    private ScreenBlending _blendScreen;

    private float _appearTime;

    private bool _startedEnd;

    public ScreenBlending BlendScreen { get => _blendScreen; set => _blendScreen = value; }

    void Start()
    {
        BlendScreen = GameObject.FindGameObjectWithTag("LevelLoader").GetComponent<LevelLoader>().BlendScreen;
        // The text object is taken by child index 2 of the MessageUI object, so reordering that
        // hierarchy changes what is shown.
        _tbcText = GameObject.FindGameObjectWithTag("MessageUI").transform.GetChild(2).gameObject;
    }

    public void OnTriggerEnter2D()
    {
        // Six seconds of fading with a timed fade back; the text appears at three seconds, during
        // the fade.
        _blendScreen.GetComponent<ScreenBlending>().FadingTime = 6;
        _blendScreen.SetFadingPolicy(ScreenBlending.FadingPolicy.TimedFadeBack);

        _blendScreen.StartBlending(OnBlackScreen, OnHalfVisible, OnFullVisible);
        _appearTime = Time.time + 3;
        _startedEnd = true;
        // Freezes the player for the sequence; the player resumes once the black screen is
        // reached.
        PauseManager.Instance.PausePlayer(false);

    }

    private void Update()
    {
        // Runs once: the flag clears after the text and sound start.
        if (!_startedEnd || !(Time.time > _appearTime))
        {
            return;
        }

        _tbcText.SetActive(true);
        RuntimeManager.PlayOneShotAttached(_toBeContinuedSound, gameObject);
        _startedEnd = false;
    }


    /// <summary>
    /// called when blackscreen has arrived, in base-version loads a scene and sets the
    /// button tip to false
    /// </summary>
    private void OnBlackScreen()
    {
        // Removes persistent objects before loading so the new room starts without carried-over
        // instances.
        ResetManager.Instance.DeleteDontDestroyObjects();
        SceneManager.LoadScene(_roomId);
        SceneManager.sceneLoaded += OnSceneLoaded;
        _tbcText.SetActive(false);
        PauseManager.Instance.ResumePlayer();
    }

    /// <summary>
    /// Unsubscribes itself so the handler fires only once per ending.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    /// <summary>
    /// called when blackscreen has reached half visibility
    /// </summary>
    private void OnHalfVisible() { }

    /// <summary>
    /// called when blackscreen is fully visible
    /// </summary>
    private void OnFullVisible() { }

}
