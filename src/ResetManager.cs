/*
 * Keeps a list of persistent objects and the main camera so they can be torn down when the last
 * checkpoint is reloaded. LoadLastCheckPoint makes sure the Serializer exists, asks the tagged
 * LevelLoader to trigger its black screen with "DeathMenu", and subscribes OnSceneLoaded. On the
 * next scene load that handler destroys the listed objects and the camera, then unsubscribes
 * itself.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
public class ResetManager : MonoBehaviour
{
    private List<GameObject> _dontDestroyGameObjects = new List<GameObject>();
    private GameObject _mainCamera;
    private GameProgress _gameProgress;

    public GameObject MainCamera
    {
        get { return _mainCamera; }
        set { _mainCamera = value; }
    }

    public GameProgress GameProgress
    {
        get { return _gameProgress; }
        set { _gameProgress = value; }
    }

    private static ResetManager instance;

    public static ResetManager Instance
    {
        get
        {
            if (instance == null)
            {
                //Instantiate New Object and add component
                GameObject managerObject = new GameObject();
                instance = managerObject.AddComponent<ResetManager>();
                managerObject.name = "ResetManager";

                //Ignore Destroying Objects on Scene load
                DontDestroyOnLoad(managerObject);
            }
            return instance;
        }
    }

    void Awake()
    {
        // The first instance is kept while it lives. A later ResetManager's Awake replaces it only once it was destroyed.
        instance = instance == null ? this : instance;
    }

    public void AddToDontDestroy(GameObject obj)
    {
        // Duplicates are ignored, so each registered object gets a single Destroy call.
        if (!_dontDestroyGameObjects.Contains(obj))
        {
            _dontDestroyGameObjects.Add(obj);
        }
    }

    public void DeleteDontDestroyObjects()
    {
        // Walks from the end so RemoveAt never shifts an entry not yet visited. Destroy takes
        // effect at the end of the frame, while the list is emptied at once.
        for (int i = _dontDestroyGameObjects.Count - 1; i >= 0; i--)
        {
            Destroy(_dontDestroyGameObjects[i]);
            _dontDestroyGameObjects.RemoveAt(i);
        }
    }

    public void LoadLastCheckPoint()
    {
        _ = Serializer.Instance;
        GameObject.FindGameObjectWithTag("LevelLoader").GetComponent<LevelLoader>().TriggerBlackScreen("DeathMenu");
        // The handler fires on the next sceneLoaded event, whichever scene that is, and removes
        // itself there, so each subscription acts once.
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    public void DestroyCamera()
    {
        if (MainCamera != null) Destroy(_mainCamera);
    }

    // sceneloaded cleanup method
    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        var resetManager = ResetManager.Instance;
        // Runs once the new scene has loaded, so the objects kept from the previous run are
        // removed only after the fresh scene exists.
        resetManager.DeleteDontDestroyObjects();
        if (MainCamera != null) Destroy(_mainCamera);
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }
}
