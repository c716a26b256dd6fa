/*
 * Runs the title menu with Rewired "Player0" input. Awake asks ResetManager to clear objects kept
 * from gameplay, finds the menu, options, controls and credits canvases by tag, loads the saved
 * options, and then hides every canvas except the menu. Update turns axis input into one button
 * step per repeat delay and makes Confirm invoke the selected button's onClick. The two leave
 * buttons save the options and return to the menu canvas. The public methods are button targets
 * that start or load a game, open the sub-canvases or quit. The selection state is an index into
 * _buttons plus the current and previous buttons, and the previous button is used to undo its
 * highlight.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Rewired;
using UnityEngine.UI;
using TMPro;
using FMODUnity;

public class MainMenu : MonoBehaviour
{
    public GameObject _menuCanvas { get; private set; }
    public GameObject _optionCanvas { get; private set; }
    public GameObject _controlsCanvas { get; private set; }
    public GameObject _creditsCanvas { get; private set; }

    /// <summary>
    /// Fetched once in Awake and polled every frame by Update.
    /// </summary>
    private Rewired.Player _player0Input;

    [SerializeField]
    private List<Button> _buttons = new List<Button>();

    [SerializeField]
    private string _roomId = "Room000";

    /// <summary>
    /// The delay, in seconds, before a held stick moves the selection again.
    /// </summary>
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float _releaseKeyTime = 1f;
    private bool _keyReleased = true;

    [SerializeField]
    private bool _isVerticalMenu = true;
    [SerializeField]
    private bool _isButtonWrapping = true;

    [Header("Color")]
    [SerializeField]
    private Color _selectedTextColor = Color.cyan;
    [SerializeField]
    private Color _defaultTextColor = Color.black;

    /// <summary>
    /// The selected button grows from 131.57 to 150.57 units wide; the height stays at 39.89.
    /// </summary>
    private Vector2 _defaultMainMenuButtonSize = new Vector2(131.57f, 39.89f);
    private Vector2 _selectedMainMenuButtonSize = new Vector2(150.57f, 39.89f);

    private int _buttonsCount;
    private int _currentButtonIndex;
    private Button _currentSelectedButton;
    private Button _previousSelectedButton;
    private bool _methodInvoKed = false;
    private float _releaseKeyTimer;
    private AudioManager _audioManager;

    [SerializeField]
    private bool _isButtonScaling;

    [SerializeField]
    [EventRef]
    private string _buttonHover;
    [SerializeField]
    [EventRef]
    private string _buttonClick;

    private void Awake()
    {
        ResetManager.Instance.DeleteDontDestroyObjects();
        ResetManager.Instance.DestroyCamera();

        _player0Input = ReInput.players.GetPlayer("Player0");

        InputManager.Instance.InputMode = InputMode.Menu;

        _menuCanvas = GameObject.FindGameObjectWithTag("MenuCanvas");

        _optionCanvas = GameObject.FindGameObjectWithTag("OptionsCanvas");
        Screen.fullScreen = true;
        // Options are loaded from JSON while the canvas is still active, and the canvas is hidden
        // only afterwards. Fullscreen is forced on before the load runs.
        _optionCanvas?.GetComponent<OptionsMenu>()?.LoadSettingsFromJson();
        _optionCanvas?.SetActive(false);

        _controlsCanvas = GameObject.FindGameObjectWithTag("ControlsCanvas");
        _controlsCanvas?.SetActive(false);

        _creditsCanvas = GameObject.FindGameObjectWithTag("CreditsCanvas");
        _creditsCanvas?.SetActive(false);

		_audioManager = GameObject.FindGameObjectWithTag("AudioManager")?.GetComponent<AudioManager>();

        // _currentButtonIndex starts at 0, so _buttons must hold at least one button or the index
        // throws.
        _buttonsCount = _buttons.Count();
        _currentSelectedButton = _buttons[_currentButtonIndex];

        SetButtonTextColor();
        if (_isButtonScaling)
        {
            SetButtonWidth();
        }

        Cursor.visible = false;
    }

    private void SetButtonTextColor()
    {
        // Null on the first call from Awake, when only the current button is colored.
        if (_previousSelectedButton != null)
        {
            _previousSelectedButton.GetComponentInChildren<TMP_Text>().color = _defaultTextColor;
        }
        _currentSelectedButton.GetComponentInChildren<TMP_Text>().color = _selectedTextColor;
    }

    private void SetButtonWidth()
    {
        if(_previousSelectedButton != null)
        {
            _previousSelectedButton.GetComponent<RectTransform>().sizeDelta = _defaultMainMenuButtonSize;
        }
        _currentSelectedButton.GetComponent<RectTransform>().sizeDelta = _selectedMainMenuButtonSize;
    }

    private void Update()
    {
        float moveAmount = 0;
        // Both directions use the same threshold of 0.2 on the chosen axis. A positive value calls
        // HandleButtonMenu(false), which lowers the index, and a negative value raises it.
        moveAmount = _player0Input.GetAxis(_isVerticalMenu ? "SelectVertical" : "SelectHorizontal");

        if (moveAmount > 0.2f && _keyReleased)
        {
            // Navigation is ignored while a menu canvas exists but is hidden, for example while
            // the options are open.
            if (_menuCanvas == null || _menuCanvas.activeSelf == true)
            {
                _keyReleased = false;
                HandleButtonMenu(false);
            }
        }
        else if (moveAmount < -0.2f && _keyReleased)
        {
            if (_menuCanvas == null || _menuCanvas.activeSelf == true)
            {
                _keyReleased = false;
                HandleButtonMenu(true);
            }
        }

        // HandleButtonMenu has just set the timer to _releaseKeyTime. With the default of 1, a
        // held stick steps once, then again after about one second of frames.
        if (!_keyReleased)
        {
            if (_releaseKeyTimer > 0)
            {
                _releaseKeyTimer -= Time.deltaTime;
            }
            else
            {
                _keyReleased = true;
            }
        }

        // Confirm clicks the selected button only while the menu canvas is active or missing, so
        // it does not reach a hidden menu.
        if (_player0Input.GetButtonDown("Confirm") && !_methodInvoKed)
        {
            if(_currentSelectedButton.GetComponent<Button>()!= null)
            {
                if (_menuCanvas == null || _menuCanvas.activeSelf == true)
                {
                    RuntimeManager.PlayOneShotAttached(_buttonClick, gameObject);
                    _currentSelectedButton.GetComponent<Button>().onClick.Invoke();
                }
            }
        }

        // The options canvas must exist here, because it is used without a null check. CleanUp
        // moves the highlight back to the first button.
        if (_player0Input.GetButtonDown("LeaveOptions")) 
        {
            RuntimeManager.PlayOneShotAttached(_buttonClick, gameObject);
            _optionCanvas.GetComponent<OptionsMenu>().SaveSettingsAsJson();
            _menuCanvas?.SetActive(true);
            _optionCanvas.SetActive(false);
            InputManager.Instance.InputMode = InputMode.Menu;

            CleanUp();
        }

        // All four canvases are used without null checks, so each must exist in the scene.
        if (_player0Input.GetButtonDown("LeaveMenu"))
        {
            RuntimeManager.PlayOneShotAttached(_buttonClick, gameObject);
            _optionCanvas.GetComponent<OptionsMenu>().SaveSettingsAsJson();
            _menuCanvas.SetActive(true);
            _optionCanvas.SetActive(false);
            _controlsCanvas.SetActive(false);
            _creditsCanvas.SetActive(false);

            CleanUp();
        }

    }

    private void SwitchButtons()
    {
        float moveAmount = 0;
        moveAmount = _player0Input.GetAxis(_isVerticalMenu ? "SelectVertical" : "SelectHorizontal");

        if (moveAmount > 0.2f && _keyReleased)
        {
            _keyReleased = false;
            HandleButtonMenu(false);
        }
        else if (moveAmount < -0.2f && _keyReleased)
        {
            _keyReleased = false;
            HandleButtonMenu(true);
        }

        if (!_keyReleased)
        {
            if (_releaseKeyTimer > 0)
            {
                _releaseKeyTimer -= Time.deltaTime;
            }
            else
            {
                _keyReleased = true;
            }
        }
    }

    private void HandleButtonMenu(bool up)
    {
        // The hover sound plays only when no options, credits or controls canvas is showing. The
        // selection still moves either way.
        if (_optionCanvas == null || _optionCanvas.activeSelf == false)
        {
            if (_creditsCanvas == null || _creditsCanvas.activeSelf == false)
            {
                if (_controlsCanvas == null || _controlsCanvas.activeSelf == false)
                {
                    RuntimeManager.PlayOneShotAttached(_buttonHover, gameObject);
                }
            }
        }

        // Trace with 4 buttons: up at index 3 goes to 0 if wrapping is on and stays at 3 if it is
        // off; down at index 0 goes to 3 or stays at 0. Even when the index does not change, the
        // same button is restyled and the timer restarts.
        if (up)
        {
            if (_currentButtonIndex < _buttonsCount - 1)
            {
                _currentButtonIndex++;
            }
            else if (_isButtonWrapping)
            {
                _currentButtonIndex = 0;
            }
        }
        else
        {
            if (_currentButtonIndex > 0)
            {
                _currentButtonIndex--;
            }
            else if (_isButtonWrapping)
            {
                _currentButtonIndex = _buttonsCount - 1;
            }
        }
        _previousSelectedButton = _currentSelectedButton;
        _currentSelectedButton = _buttons[_currentButtonIndex];

        SetButtonTextColor();
        if (_isButtonScaling)
        {
            SetButtonWidth();
        }
        _releaseKeyTimer = _releaseKeyTime;
    }

    /// <summary>
    /// Serializer prepares the new game before the start room (_roomId, "Room000" by default)
    /// replaces the current scene.
    /// </summary>
    public void StartNewGame()
    {
        Serializer.Instance.StartNewGame();
        SceneManager.LoadScene(_roomId, LoadSceneMode.Single);
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public void LoadScene(string SceneName)
    {
        SceneManager.LoadScene(SceneName, LoadSceneMode.Single);
    }

    /// <summary>
    /// A false result from Serializer.LoadGame falls back to a new game. On success, the saved room
    /// is loaded and Serializer.LoadPlayer is attached to sceneLoaded after the load call, which
    /// still works because the load completes on the next frame.
    /// </summary>
    public void LoadGame(string saveFileName)
    {
        if (!Serializer.Instance.LoadGame(saveFileName))
        {
            StartNewGame();
        }
        else
        {
            SceneManager.LoadScene(Serializer.Instance.GetRoomId(), LoadSceneMode.Single);
            SceneManager.sceneLoaded += Serializer.Instance.LoadPlayer;
        }
    }

    /// <summary>
    /// Switches the input mode to Options, so the input handling in the options screen takes over.
    /// The settings are reloaded each time the canvas opens.
    /// </summary>
    public void OpenOptions()
    {
        InputManager.Instance.InputMode = InputMode.Options;
        _menuCanvas.SetActive(false);
        _optionCanvas.SetActive(true);

        _optionCanvas.GetComponent<OptionsMenu>().LoadSettingsFromJson();
    }

    public void OpenControls()
    {
        _menuCanvas.SetActive(false);
        _controlsCanvas.SetActive(true);
    }

    public void OpenCredits()
    {
        _menuCanvas.SetActive(false);
        _creditsCanvas.SetActive(true);
    }

    /// <summary>
    /// Re-enables this component and moves the selection back to index 0, removing the highlight
    /// from the previously selected button.
    /// </summary>
    public void CleanUp()
    {
        enabled = true;
        _currentButtonIndex = 0;
        _previousSelectedButton = _currentSelectedButton;
        _currentSelectedButton = _buttons[_currentButtonIndex];
        SetButtonTextColor();
        if (_isButtonScaling)
        {
            SetButtonWidth();
        }
    }
}
