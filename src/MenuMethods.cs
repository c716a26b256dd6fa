/*
 * Runs the in-game pause menu with Rewired "Player0" input, using the same button-stepping and
 * repeat-delay logic as the title menu. Unlike that menu, it does not check whether any canvas is
 * active: the hover sound plays on every step and Confirm always clicks the selected button.
 * Resume, OpenOptions and the quit flow show and hide canvases through GameManager and switch game
 * states through InputManager. InGameQuit shows the quit dialog and disables this component so its
 * Update stops. CleanUp or ConfirmQuit re-enables it, and ConfirmQuit then hands control to
 * LevelLoader.TriggerBlackScreen("MainMenu").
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
using FMOD.Studio;

public class MenuMethods : MonoBehaviour
{
    private Rewired.Player _player0Input;

    [SerializeField]
    private List<Button> _buttons = new List<Button>();

    /// <summary>
    /// Optional: every use checks it for null first.
    /// </summary>
    [SerializeField]
    private GameObject _quitMenu;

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
        // Runs whenever this object awakens, which sets the input mode to Menu at that point.
        _player0Input = ReInput.players.GetPlayer("Player0");

        InputManager.Instance.InputMode = InputMode.Menu;

        _audioManager = GameObject.FindGameObjectWithTag("AudioManager")?.GetComponent<AudioManager>();

        // _buttons must not be empty, because index 0 is read immediately.
        _buttonsCount = _buttons.Count();
        _currentSelectedButton = _buttons[_currentButtonIndex];

        SetButtonTextColor();
        if (_isButtonScaling)
        {
            SetButtonWidth();
        }
    }

    private void SetButtonTextColor()
    {
        if (_previousSelectedButton != null)
        {
            _previousSelectedButton.GetComponentInChildren<TMP_Text>().color = _defaultTextColor;
        }
        _currentSelectedButton.GetComponentInChildren<TMP_Text>().color = _selectedTextColor;
    }

    private void SetButtonWidth()
    {
        if (_previousSelectedButton != null)
        {
            _previousSelectedButton.GetComponent<RectTransform>().sizeDelta = _defaultMainMenuButtonSize;
        }
        _currentSelectedButton.GetComponent<RectTransform>().sizeDelta = _selectedMainMenuButtonSize;
    }

    private void Update()
    {
        float moveAmount = 0;
        // A positive value above 0.2 lowers the index and a negative value below -0.2 raises it.
        // Steps are spaced by _releaseKeyTimer, as set in HandleButtonMenu.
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

        // Confirm is handled only while this component is enabled, because InGameQuit turns Update
        // off.
        if (_player0Input.GetButtonDown("Confirm") && !_methodInvoKed)
        {
            if (_currentSelectedButton.GetComponent<Button>() != null)
            {
                RuntimeManager.PlayOneShotAttached(_buttonClick, gameObject);
                _currentSelectedButton.GetComponent<Button>().onClick.Invoke();
            }
        }
    }

    private void SwitchButtons()
    {
        float moveAmount = 0;
        moveAmount = _player0Input.GetAxis(_isVerticalMenu ? "SelectVertical" : "SelectHorizontal");

        if(moveAmount > 0.2f && _keyReleased)
        {
            _keyReleased = false;
            HandleButtonMenu(false);
        }
        else if(moveAmount < -0.2f && _keyReleased)
        {
            _keyReleased = false;
            HandleButtonMenu(true);
        }

        if (!_keyReleased)
        {
            if(_releaseKeyTimer > 0)
            {
                _releaseKeyTimer -= Time.deltaTime;
            }
            else
            {
                _keyReleased = true;
            }
        }
    }

    /// <summary>
    /// Trace with 3 buttons and wrapping on: up at index 2 goes to 0, and down at index 0 goes to
    /// 2. With wrapping off, the index stays put, but the current button is still restyled and the
    /// repeat timer restarts.
    /// </summary>
    private void HandleButtonMenu(bool up)
    {
        //Play sound whenever his method is called
        RuntimeManager.PlayOneShotAttached(_buttonHover, gameObject);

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


    public void LoadScene(string SceneName)
    {
        SceneManager.LoadScene(SceneName, LoadSceneMode.Single);
    }


    /// <summary>
    /// Resets the highlight and, with scaling, the width to the first button so the next pause
    /// starts at the top.
    /// </summary>
    public void Resume()
    {
        // PauseManager resumes all entities before the input state switches back to InGame.
        PauseManager.Instance.ResumeAll();
        InputManager.Instance.ChangeStateTo(GameState.InGame);

        _currentButtonIndex = 0;
        _previousSelectedButton = _currentSelectedButton;
        _currentSelectedButton = _buttons[_currentButtonIndex];

        SetButtonTextColor();
        if (_isButtonScaling)
        {
            SetButtonWidth();
        }
        GameManager.Instance.ChangeMenuCanvasActiveState(false);
    }

    /// <summary>
    /// Uses a GameState change through InputManager, unlike the title menu, which sets InputMode
    /// directly. The options are reloaded from JSON each time they open.
    /// </summary>
    public void OpenOptions()
    {
        GameManager gameManager = GameManager.Instance;
        InputManager.Instance.ChangeStateTo(GameState.Options);
        gameManager.ChangeMenuCanvasActiveState(false);
        gameManager.ChangeOptionsCanvasActiveState(true);

        gameManager.optionCanvas.GetComponent<OptionsMenu>().LoadSettingsFromJson();
    }

    public void InGameQuit()
    {
        if (_quitMenu != null)
        {
            _quitMenu.SetActive(true);
        }
        // Disabling this component stops Update, so navigation and Confirm in this menu pause
        // while the quit dialog is open.
        enabled = false;
    }

    /// <summary>
    /// CleanUp runs first, so the dialog is hidden and the component is re-enabled before the scene
    /// changes. An object tagged "LevelLoader" with a LevelLoader component must exist, because the
    /// lookup is not null-checked.
    /// </summary>
    public void ConfirmQuit()
    {
        CleanUp();

        GameManager.Instance.ChangeMenuCanvasActiveState(false);
        GameManager.Instance.ChangeOptionsCanvasActiveState(false);

        LevelLoader loader = GameObject.FindGameObjectWithTag("LevelLoader").GetComponent<LevelLoader>();
        loader.TriggerBlackScreen("MainMenu");
    }

    /// <summary>
    /// Also used to cancel the quit dialog: it hides the dialog, re-enables input and puts the
    /// highlight back on the first button.
    /// </summary>
    public void CleanUp()
    {
        if (_quitMenu != null)
        {
            _quitMenu.SetActive(false);
        }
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
