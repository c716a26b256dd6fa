/*
 * Holds the game state and the map, menu and options canvases found by tag. Awake looks up these
 * objects, hides the three canvases and keeps the map canvas's parent alive across scene loads. In
 * any scene other than "Room000", it also checks that the map, its cameras and the menu canvas
 * exist, and keeps the map and both cameras alive too. Each kept object is also passed to
 * ResetManager.AddToDontDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    public GameObject Player;

    public GameObject map { get; private set; }
    public GameObject mapCanvas { get; private set; }
    public GameObject menuCanvas { get; private set; }

    public GameObject optionCanvas { get; private set; }

    private List<GameObject> _dontDestroyGameObjects = new List<GameObject>();

    private GameState _currentGameState;
    public GameState CurrentGameState { get { return _currentGameState; } }

    /// <summary>
    /// Assigning the same state again returns early and changes nothing.
    /// </summary>
    public void ChangeStateTo(GameState newState)
    {
        if (_currentGameState == newState)
            return;

        _currentGameState = newState;
    }

    private static GameManager instance;
    /// <summary>
    /// Created on demand under the shared "Singletons" root, like the other managers.
    /// </summary>
    public static GameManager Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject();
                instance = go.AddComponent<GameManager>();
                go.name = "GameManager";

                GameObject singletons = GameObject.FindGameObjectWithTag("Singletons");
                if (singletons == null)
                {
                    singletons = new GameObject();
                    singletons.name = "ProvingPathSingletons";
                    singletons.tag = "Singletons";
                    ResetManager.Instance.AddToDontDestroy(singletons);
                    DontDestroyOnLoad(singletons);
                }
                go.transform.parent = singletons.transform;
            }
            return instance;
        }
    }

    private void Awake()
    {
        instance = instance == null ? this : instance;

        map = GameObject.FindGameObjectWithTag("Map");
        mapCanvas = GameObject.FindGameObjectWithTag("MapCanvas");
        menuCanvas = GameObject.FindGameObjectWithTag("MenuCanvas");
        optionCanvas = GameObject.FindGameObjectWithTag("OptionsCanvas");
        ChangeMapCanvasActiveState(false);
        ChangeMenuCanvasActiveState(false);
        ChangeOptionsCanvasActiveState(false);
        GameObject mapCamera = GameObject.FindGameObjectWithTag("MapCamera");
        GameObject miniMapCamera = GameObject.FindGameObjectWithTag("MiniMapCamera");

        // It is the canvas's parent that is persisted, so the whole hierarchy above the map canvas
        // survives scene changes.
        DontDestroyOnLoad(mapCanvas.transform.parent.gameObject);
        ResetManager.Instance.AddToDontDestroy(mapCanvas.transform.parent.gameObject);

        // "Room000" only needs the map canvas kept; the checks and persistence below are skipped
        // there.
        if (SceneManager.GetActiveScene().name == "Room000")
            return;

        if (map == null || mapCanvas == null || mapCamera == null || miniMapCamera == null || menuCanvas == null)
            throw new Exception("No MapCanvas or MapObject or MapCamera or MiniMapCamera or MenuCanvas found!");

        DontDestroyOnLoad(map);
        ResetManager.Instance.AddToDontDestroy(map);
        DontDestroyOnLoad(mapCamera);
        ResetManager.Instance.AddToDontDestroy(mapCamera);
        DontDestroyOnLoad(miniMapCamera);
        ResetManager.Instance.AddToDontDestroy(miniMapCamera);
    }

    /// <summary>
    /// The canvas toggles below work only after Awake has found their objects by tag.
    /// </summary>
    public void ChangeMapCanvasActiveState(bool state)
    {
        mapCanvas.SetActive(state);
    }

    public void ChangeMenuCanvasActiveState(bool state)
    {
        menuCanvas.SetActive(state);
    }

    public void ChangeOptionsCanvasActiveState(bool state)
    {
        optionCanvas.SetActive(state);
    }
}
