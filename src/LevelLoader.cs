/*
 * Runs scene transitions and keeps one loader alive across scenes. The first instance registers
 * itself, its Cinemachine camera and its UI root with DontDestroyOnLoad and with ResetManager; a
 * later duplicate destroys itself together with its camera and UI in Awake. An exit calls
 * ExitTriggered, which stores the target scene, entry index and position offset, then starts a
 * ScreenBlending fade with three callbacks. At black the player is paused, the canvases are hidden
 * and the scene is loaded. A one-shot sceneLoaded handler then clears duplicate map objects, and
 * at half visibility entities resume. Code in the new scene reads the stored entry through
 * GetEntryIndex and GetEntryOffset.
 */
using UnityEngine;
using Cinemachine;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class LevelLoader : MonoBehaviour
{
    [SerializeField] private CinemachineBrain _mainCam;
    [SerializeField] private ScreenBlending _blendScreen;
    [SerializeField] private Transform _userInterface;

    public CinemachineBrain MainCam
    {
        get { return _mainCam; }
        set { _mainCam = value; }
    }
    public ScreenBlending BlendScreen
    {
        get { return _blendScreen; }
        set { _blendScreen = value; }
    }
    public Transform UserInterface
    {
        get { return _userInterface; }
        set { _userInterface = value; }
    }
    public bool IsTimeStopped
    {
        get { return _isTimeStopped; }
    }

    private void Awake()
    {
        // The search also finds this object if it carries the tag, so more than one result means
        // another loader already exists.
        GameObject[] levelLoaders = GameObject.FindGameObjectsWithTag("LevelLoader");
        if (levelLoaders.Length > 1)
        {
            Selfdestroy();
            return;
        }
    }

    private void Start()
    {
        InitializeThisAsPermanentLevelLoader();

        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player == null)
        {
            Debug.Log("Could not find player!");
            return;
        }
        // Only the child named "CharacterSprite" is moved, to sorting layer "LevelLayer" at order
        // 4; other sprites under the player keep their settings.
        SpriteRenderer[] spriteRenderers = player.transform.GetComponentsInChildren<SpriteRenderer>();
        foreach (SpriteRenderer renderer in spriteRenderers)
        {
            if (renderer.gameObject.name == "CharacterSprite")
            {
                renderer.sortingLayerName = "LevelLayer";
                renderer.sortingOrder = 4;
            }
        }
    }

    /// <summary>
    /// Called from Start, so it runs after the duplicate check in Awake. In scene "Room000" the
    /// camera is not made persistent and is not handed to ResetManager as MainCamera. The
    /// null-conditional calls pass null for an unassigned field, which
    /// TryAddObjectToDontDestroyOnLoad logs and skips.
    /// </summary>
    private void InitializeThisAsPermanentLevelLoader()
    {
        TryAddObjectToDontDestroyOnLoad("Level Loader", gameObject);
        ResetManager.Instance.AddToDontDestroy(gameObject);

        if (SceneManager.GetActiveScene().name != "Room000")
        {
            TryAddObjectToDontDestroyOnLoad("Main Cam", _mainCam?.gameObject);
            ResetManager.Instance.MainCamera = _mainCam?.gameObject;
        }

        TryAddObjectToDontDestroyOnLoad("User Interface", _userInterface?.gameObject);
        ResetManager.Instance.AddToDontDestroy(_userInterface?.gameObject);
    }

    private bool DeleteRexObjectsMarkedForDelete()
    {
        GameObject[] objectsMarkedForDelete = GameObject.FindGameObjectsWithTag("ToDelete");
        if (objectsMarkedForDelete == null || objectsMarkedForDelete.Length == 0)
        {
            return false;
        }
        foreach (GameObject obj in objectsMarkedForDelete)
        {
            Destroy(obj);
        }
        return true;
    }

    /// <summary>
    /// Returns true only when the object was registered with DontDestroyOnLoad; a null object logs
    /// its name and returns false.
    /// </summary>
    private bool TryAddObjectToDontDestroyOnLoad(string objectName, GameObject go)
    {
        if (go == null)
        {
            Debug.Log("No \"" + objectName + "\" is assigned to LevelLoader");
            return false;
        }
        else
        {
            DontDestroyOnLoad(go);
            return true;
        }
    }

    private void Selfdestroy()
    {
        Destroy(_mainCam.gameObject);
        Destroy(gameObject);
        Destroy(_userInterface.gameObject);
    }

    /// <summary>
    /// These fields carry one transition's data from ExitTriggered to the fade callbacks and to the
    /// next scene. _nextEntry stays -1 until the first exit.
    /// </summary>
    private Vector2 _posOffset = Vector2.zero;
    private int _nextEntry = -1;
    private bool _isTimeStopped = false;
    private CinemachineVirtualCamera _cmCam;
    private string _sceneName;

    /// <summary>
    /// An index of -1 logs a hint and starts no transition. Otherwise _isTimeStopped stays true
    /// until OnHalfVisible or OnFullVisible clears it. The fading policy is set before
    /// StartBlending so that this fade uses it.
    /// </summary>
    public void ExitTriggered(int entryIndex, Vector2 positionOffset, string sceneName)
    {
        if (entryIndex < 0)
        {
            Debug.Log("Invalid entry index! Please set the index of the entry in next scene.");
        }
        if (entryIndex != -1)
        {
            _isTimeStopped = true;
            _sceneName = sceneName;
            _nextEntry = entryIndex;
            _posOffset = positionOffset;
            _blendScreen.SetFadingPolicy(ScreenBlending.FadingPolicy.TimedFadeBack);
            _blendScreen.StartBlending(OnBlackScreen, OnHalfVisible, OnFullVisible);
        }
    }

    /// <summary>
    /// Starts the same fade but stores no entry index or offset. Its callbacks only hide the
    /// canvases and load the scene, and its empty half- and full-visible callbacks leave
    /// _isTimeStopped as set here.
    /// </summary>
    public void TriggerBlackScreen(string sceneName)
    {
        _isTimeStopped = true;
        _sceneName = sceneName;
        _blendScreen.SetFadingPolicy(ScreenBlending.FadingPolicy.TimedFadeBack);
        _blendScreen.StartBlending(OnBlackScreenAfterTrigger, OnHalfVisibleAfterTrigger, OnFullVisibleAfterTrigger);
    }

    private void OnBlackScreenAfterTrigger()
    {
        GameManager.Instance.mapCanvas?.SetActive(false);
        GameManager.Instance.menuCanvas?.SetActive(false);
        GameManager.Instance.optionCanvas?.SetActive(false);
        SceneManager.LoadScene(_sceneName);
    }

    private void OnHalfVisibleAfterTrigger()
    {
    }

    private void OnFullVisibleAfterTrigger()
    {
    }

    private void OnFullVisible()
    {
        _isTimeStopped = false;
    }

    private void OnBlackScreen()
    {
        PauseManager.Instance.PausePlayer(true);
        GameManager.Instance.mapCanvas?.SetActive(false);
        GameManager.Instance.menuCanvas?.SetActive(false);
        GameManager.Instance.optionCanvas?.SetActive(false);
        InputManager.Instance.ChangeStateTo(GameState.InGame);
        // The handler is attached after LoadScene, but it still receives the event because a
        // Single-mode LoadScene completes on the next frame.
        SceneManager.LoadScene(_sceneName);
        SceneManager.sceneLoaded += OnSceneLoaded;
    }
    /// <summary>
    /// Runs once per transition, because it removes itself at the end.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        PauseManager.Instance.PauseAllNonPlayerEntities(true);

        // Each tag keeps one copy. The persistent objects and the new scene's objects can both be
        // present at this point.
        DestroyObjectByTag("Map");
        DestroyObjectByTag("MapCamera");
        DestroyObjectByTag("MiniMapCamera");
        // A canvas is destroyed only while GameManager holds a reference to it; the object
        // destroyed is whichever one the tag search returns first.
        if (GameManager.Instance.mapCanvas != null)
        {
            Destroy(GameObject.FindGameObjectWithTag("MapCanvas"));
        }
        if (GameManager.Instance.menuCanvas != null)
        {
            Destroy(GameObject.FindGameObjectWithTag("MenuCanvas"));
        }
        if (GameManager.Instance.optionCanvas != null)
        {
            Destroy(GameObject.FindGameObjectWithTag("OptionsCanvas"));
        }

        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player != null)
        {
            EntityController ec = player.GetComponent<EntityController>();
            // Only a flag is set on the player's EntityController; whatever uses
            // PlayerIconTileChange reads it from there.
            ec.PlayerIconTileChange = true;
        }

        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    /// <summary>
    /// Acts only when two or more objects carry the tag, and then destroys objects[1] alone, so at
    /// most one object is removed per call.
    /// </summary>
    private void DestroyObjectByTag(string tag)
    {
        GameObject[] objects = GameObject.FindGameObjectsWithTag(tag);
        if (objects.Length > 1)
        {
            UnityEngine.Object.Destroy(objects[1]);
        }
    }

    /// <summary>
    /// Entities paused in OnSceneLoaded start moving again while the screen is still fading back
    /// in.
    /// </summary>
    private void OnHalfVisible()
    {
        PauseManager.Instance.ResumeAllEntities();
        _isTimeStopped = false;
    }
    public int GetEntryIndex()
    {
        return _nextEntry;
    }

    public Vector2 GetEntryOffset()
    {
        return _posOffset;
    }
}
