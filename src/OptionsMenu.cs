/*
 * Drives a two-column options screen from one Rewired player: the vertical axis walks a row index,
 * the horizontal axis flips between the video and audio columns, and Confirm either flips a toggle
 * or opens a modal editor for a resolution label or a volume slider. While an editor is open,
 * Update hands every frame to it and skips navigation until Confirm closes it.
 * LoadSettingsFromJson applies stored values to the engine and then LoadSettings copies live state
 * into the widgets. SaveSettingsAsJson pushes the widgets back into the engine before handing an
 * OptionSettings to the Serializer.
 */
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OptionsMenu : MonoBehaviour
{
    /// <summary>
    /// Rows are matched by position: _currentIndex picks the same row in both lists. The load and
    /// save methods expect video row 0 to hold the fullscreen toggle, row 1 the resolution label
    /// and row 2 the vsync toggle.
    /// </summary>
    [Header("References")] [SerializeField] private List<ButtonWithOption> _videoButtonsWithOption = new();
    /// <summary>
    /// Each entry's Option needs a Slider whose GameObject name contains master, music or effect.
    /// This list needs at least as many rows as the video list, because _buttonCount comes from the
    /// video list.
    /// </summary>
    [SerializeField] private List<ButtonWithOption> _audioButtonsWithOption = new();
    [Header("Color")] [SerializeField] private Color _selectedTextColor = Color.cyan;
    [SerializeField] private Color _defaultTextColor = Color.black;

    /// <summary>
    /// Delay in seconds between repeated row or column moves while a direction stays held. The
    /// slider and text delays below work the same way for their own edit modes.
    /// </summary>
    [Header("TimeStats")] [SerializeField] [Range(0, 1)]
    private float _releaseKeyTime = 1;

    [SerializeField] [Range(0, 1)] private float _releaseSliderKeyTime = .3f;
    [SerializeField] [Range(0, 1)] private float _releaseTextKeyTime = .3f;

    /// <summary>
    /// Amount added or removed per slider step. With .1 on a 0..1 slider, ten steps cross the whole
    /// range.
    /// </summary>
    [Header("other Stats")] [SerializeField] [Range(0, 1)]
    private float _changeSliderValue = .1f;

    [SerializeField] private string _roomIdWhenBack = "MainMenu";
    [SerializeField] [EventRef] private string _sfxSound;

    private float _releaseKeyTimer;
    private float _releaseSliderKeyTimer;
    private float _releaseTextKeyTimer;
    private Button _currentSelectedButton;
    private Button _previousSelectedButton;
    private int _currentIndex;
    private int _buttonCount;
    private bool _sliderActive;
    private Slider _currentSlider;
    private bool _isTextActive;
    private TMP_Text _currentText;
    private Player _player0Input;
    /// <summary>
    /// True means the video list is the active column, false the audio list.
    /// </summary>
    private bool _videoOptionsSelected = true;
    private AudioManager _audioManager;
    private OptionSettings _optionsSettings;

    private Resolution[] _resolutions;
    private int _currentResolutionIndex = 0;
    /// <summary>
    /// Repeat gates: each is false from the moment a step fires until its timer reaches zero, so a
    /// held axis yields one step per delay rather than one per frame.
    /// </summary>
    private bool _keyReleased = true;
    private bool _sliderKeyReleased = true;
    private bool _textKeyReleased = true;
    private int _resolutionCount;
    private List<string> _resolutionOptions = new List<string>();
    /// <summary>
    /// Dead zone for the axes: only readings beyond +0.5 or -0.5 count as a press.
    /// </summary>
    private float _inputThreshold = .5f;
    private enum OptionType
    {
        Toggle,
        Text,
        Slider
    }

    [SerializeField] private Sprite _defaultHandle;
    [SerializeField] private Sprite _selectedHandle;
    [SerializeField] [EventRef] private string _buttonHover;
    [SerializeField] [EventRef] private string _buttonClick;

    [System.Serializable]
    private struct ButtonWithOption
    {
        public OptionType OptionType;
        public Button Button;
        public GameObject Option;
    }

    private void Awake()
    {
        // Selection starts on the first video row. _previousSelectedButton is still null here, so
        // SetButtonTextColor colors only this one button.
        _currentSelectedButton = _videoButtonsWithOption[_currentIndex].Button;
        SetButtonTextColor();
        _buttonCount = _videoButtonsWithOption.Count;
        _player0Input = ReInput.players.GetPlayer("Player0");
        InputManager.Instance.InputMode = InputMode.Options;

        // _audioManager stays null when no object tagged AudioManager exists, and
        // SaveSoundSettings throws in that case.
        if (GameObject.FindGameObjectWithTag("AudioManager")) _audioManager = GameObject.FindGameObjectWithTag("AudioManager").GetComponent<AudioManager>();
        _resolutions = Screen.resolutions;
        _resolutionCount = _resolutions.Length;
        // Fills _resolutionOptions in the same order as _resolutions, so one index serves both the
        // label and Screen.SetResolution. The entry whose width and height both match the current
        // resolution becomes the starting pick. With no match the pick stays 0; with several
        // matches, such as one size at several refresh rates, the last one wins.
        for (int i = 0; i < _resolutions.Length; i++)
        {
            _resolutionOptions.Add(_resolutions[i].width + " x " + _resolutions[i].height);
            if (_resolutions[i].width == Screen.currentResolution.width)
            {
                if (_resolutions[i].height == Screen.currentResolution.height)
                    _currentResolutionIndex = i;
            }
        }
    }

    private void Update()
    {
        // The slider and text editors are modal. Returning here skips navigation and the confirm
        // handler, so the Confirm press that closes an editor cannot reopen it in the same frame.
        if (_sliderActive)
        {
            HandleSliders();
            return;
        }
        
        if (_isTextActive)
        {
            SwitchResolutionOptions();
            return;
        }

        // Navigation runs before the confirm check, so a move and a confirm in the same frame act
        // on the newly selected row.
        SwitchButtons();
        
        if (_player0Input.GetButtonDown("Confirm0"))
        {
            RuntimeManager.PlayOneShotAttached(_buttonClick, gameObject);
            OnButtonPressed();
        }
    }

    private void SwitchResolutionOptions()
    {
        if (_currentText == null)
        {
            _isTextActive = false;
            return;
        }

        var input = _player0Input.GetAxis("SelectHorizontal");
        // The label is rewritten every frame with colored arrow markers around the picked
        // resolution, showing that left and right now cycle it.
        _currentText.text = $"<color=#A8905D>< </color>{_resolutionOptions[_currentResolutionIndex]}<color=#A8905D> ></color>";
        if (input > _inputThreshold && _textKeyReleased)
        {
            _textKeyReleased = false;
            HandleText(true);
        }
        else if (input < -_inputThreshold && _textKeyReleased)
        {
            _textKeyReleased = false;
            HandleText(false);
        }

        // The countdown runs after any step this frame. With _releaseTextKeyTime at .3, a held
        // stick cycles roughly every .3 seconds.
        if (!_textKeyReleased)
        {
            if (_releaseTextKeyTimer > 0)
            {
                _releaseTextKeyTimer -= Time.deltaTime;
            }
            else
            {
                _textKeyReleased = true;
            }
        }

        // Confirm ends the edit. Removing "< " and " >" leaves the color tags empty, so only the
        // resolution text shows. The pick reaches the screen only later, in
        // SaveCurrentResoulution.
        if (!_player0Input.GetButtonDown("Confirm0")) return;
        RuntimeManager.PlayOneShotAttached(_buttonClick, gameObject);

        var resText = _currentText.text;
        resText = resText.Replace("< ", "");
        resText = resText.Replace(" >", "");
        _currentText.text = resText;
        _isTextActive = false;
    }

    /// <summary>
    /// Cycles _currentResolutionIndex with wrap-around: with 5 resolutions, right from 4 gives 0
    /// and left from 0 gives 4. It also restarts the text repeat timer.
    /// </summary>
    private void HandleText(bool right)
    {
        if (right)
        {
            if (_currentResolutionIndex < _resolutionCount - 1) _currentResolutionIndex++;
            else _currentResolutionIndex = 0;
        }
        else
        {
            if (_currentResolutionIndex > 0) _currentResolutionIndex--;
            else _currentResolutionIndex = _resolutionCount - 1;
        }

        _currentText.text = $"<color=#A8905D>< </color>{_resolutionOptions[_currentResolutionIndex]}<color=#A8905D> ></color>";
        _releaseTextKeyTimer = _releaseTextKeyTime;
    }
    /// <summary>
    /// Edits _currentSlider by one step per press, or once per _releaseSliderKeyTime while held,
    /// and exits on Confirm.
    /// </summary>
    private void HandleSliders()
    {
        var slider = _currentSlider;
        if (slider == null)
        {
            _sliderActive = false;
            return;
        }

        var input = _player0Input.GetAxis("SelectHorizontal");
        var currentVal = slider.value;
        Image handleImage = null;
        // The handle is the first child of a direct child tagged SliderHandl. Its Image gets the
        // selected sprite on each frame of editing and the default sprite again on exit.
        foreach (Transform item in slider.transform)
        {
            if (item.CompareTag("SliderHandl"))
            {
                handleImage = item.GetChild(0).gameObject.GetComponent<Image>();
                break;
            }
        }

        if (handleImage != null)
            handleImage.sprite = _selectedHandle;
        // The bounds checks stop stepping at the ends. Unity's Slider clamps an assigned value, so
        // a .1 step from .95 lands on 1, not 1.05.
        if (input > _inputThreshold && _sliderKeyReleased && slider.value < slider.maxValue)
        {
            _sliderKeyReleased = false;
            slider.value += _changeSliderValue;
            _releaseSliderKeyTimer = _releaseSliderKeyTime;
        }
        else if (input < -_inputThreshold && _sliderKeyReleased && slider.value > slider.minValue)
        {
            _sliderKeyReleased = false;
            slider.value -= _changeSliderValue;
            _releaseSliderKeyTimer = _releaseSliderKeyTime;
        }

        // Comparing against the value read before the step means UpdateSlider runs only on a real
        // change, so the effect sample plays once per step, not every frame.
        if (currentVal != slider.value)
        {
            UpdateSlider(slider);
        }

        if (!_sliderKeyReleased)
        {
            if (_releaseSliderKeyTimer > 0)
            {
                _releaseSliderKeyTimer -= Time.deltaTime;
            }
            else
            {
                _sliderKeyReleased = true;
            }
        }

        if (!_player0Input.GetButtonDown("Confirm0")) return;
        RuntimeManager.PlayOneShotAttached(_buttonClick, gameObject);
        if (handleImage != null)
            handleImage.sprite = _defaultHandle;
        _sliderActive = false;
    }

    private void OnButtonPressed()
    {
        // Both the type and the option come from the selected row of the active column.
        var optionType = _videoOptionsSelected ? _videoButtonsWithOption[_currentIndex].OptionType :_audioButtonsWithOption[_currentIndex].OptionType;
        var option = _videoOptionsSelected ? _videoButtonsWithOption[_currentIndex].Option : _audioButtonsWithOption[_currentIndex].Option;
        switch (optionType)
        {
            case OptionType.Toggle:
                var toggle = option.GetComponent<Toggle>();
                var toggleVal = toggle.isOn;
                toggle.isOn = !toggleVal;
                // GetComponentInChildren also searches the toggle's own GameObject, so the first
                // Image found is hidden while the toggle is on and shown while it is off.
                // LoadFullScreenSettings and LoadVSynSettings apply the same rule.
                toggle.GetComponentInChildren<Image>().enabled = !toggle.isOn;
                break;
            // The Text and Slider cases only switch Update into an edit mode; the editing itself
            // happens on later frames.
            case OptionType.Text:
                _isTextActive = true;
                _currentText = option.GetComponent<TMP_Text>();
                break;
            case OptionType.Slider:
                _sliderActive = true;
                _currentSlider = option.GetComponent<Slider>();
                break;
            default:
                return;
        }
    }

    private void SwitchButtons()
    {
        var inputVertical = _player0Input.GetAxis("SelectVertical");
        var inputHorizontal = _player0Input.GetAxis("SelectHorizontal");
        // Horizontal is checked first, and whichever step fires clears _keyReleased. A diagonal
        // push therefore yields one column switch and no row move in that frame.
        if (inputHorizontal > _inputThreshold && _keyReleased)
        {
            _keyReleased = false;
            HandleOptionSwitching();
        }
        else if (inputHorizontal < -_inputThreshold && _keyReleased)
        {
            _keyReleased = false;
            HandleOptionSwitching();
        }

        // Positive vertical (up) calls HandleButtonMenu(false), which lowers the index; negative
        // vertical calls it with true, which raises it.
        if (inputVertical > _inputThreshold && _keyReleased)
        {
            _keyReleased = false;
            HandleButtonMenu(false);
        }
        else if (inputVertical < -_inputThreshold && _keyReleased)
        {
            _keyReleased = false;
            HandleButtonMenu(true);
        }

        // Once the timer reaches zero the gate reopens, so a direction still held fires again on
        // the next frame.
        if (!_keyReleased)
        {
            if (_releaseKeyTimer > 0)
            {
                _releaseKeyTimer -= Time.deltaTime;
                return;
            }
            else
            {
                _keyReleased = true;
            }
        }
    }

    /// <summary>
    /// Left and right both land here because there are only two columns. The row index is kept, so
    /// that row must exist in both lists.
    /// </summary>
    private void HandleOptionSwitching()
    {
        RuntimeManager.PlayOneShotAttached(_buttonHover, gameObject);
        _videoOptionsSelected = !_videoOptionsSelected;
        _previousSelectedButton = _currentSelectedButton;
        _currentSelectedButton = _videoOptionsSelected ? _videoButtonsWithOption[_currentIndex].Button : _audioButtonsWithOption[_currentIndex].Button;
        SetButtonTextColor();
        _releaseKeyTimer = _releaseKeyTime;
    }

    /// <summary>
    /// Wraps the row index: with 3 rows, true from 2 gives 0 and false from 0 gives 2.
    /// </summary>
    private void HandleButtonMenu(bool up)
    {
        RuntimeManager.PlayOneShotAttached(_buttonHover, gameObject);
        if (up)
        {
            if (_currentIndex < _buttonCount - 1) _currentIndex++;
            else _currentIndex = 0;
        }
        else
        {
            if (_currentIndex > 0) _currentIndex--;
            else _currentIndex = _buttonCount - 1;
        }
        _previousSelectedButton = _currentSelectedButton;
        _currentSelectedButton = _videoOptionsSelected ? _videoButtonsWithOption[_currentIndex].Button : _audioButtonsWithOption[_currentIndex].Button;
        
        SetButtonTextColor();
        _releaseKeyTimer = _releaseKeyTime;
    }


    /// <summary>
    /// Applies stored settings to the engine only when the Serializer reports a successful load,
    /// then always refreshes the widgets from live engine state. A stored resolution missing from
    /// Screen.resolutions is still passed to SetResolution, but _currentResolutionIndex keeps its
    /// old value.
    /// </summary>
    public void LoadSettingsFromJson()
    {
        if (Serializer.Instance.DeserializeSettings())
        {
            _optionsSettings = Serializer.Instance.LoadSettings();
            _audioManager.MasterVolume = _optionsSettings.MasterVolume;
            _audioManager.MusicVolume = _optionsSettings.MusicVolume;
            _audioManager.SfxVolume = _optionsSettings.SfxVolume;
            Screen.fullScreen = _optionsSettings.IsFullScreen;
            QualitySettings.vSyncCount = _optionsSettings.IsVsyncOn ? 1 : 0;
            Screen.SetResolution(_optionsSettings.CurrentResolution.width, _optionsSettings.CurrentResolution.height, _optionsSettings.IsFullScreen);
            int savedIndex = System.Array.FindIndex(_resolutions, r => r.width == _optionsSettings.CurrentResolution.width && r.height == _optionsSettings.CurrentResolution.height);
            if (savedIndex >= 0) _currentResolutionIndex = savedIndex;
        }
        
        LoadSettings();
    }

    /// <summary>
    /// Copies the current AudioManager volumes, fullscreen flag, vsync count and resolution pick
    /// into the widgets. It only reads engine state and writes nothing back.
    /// </summary>
    public void LoadSettings()
    {
        InitVolumeSliders();
        LoadFullScreenSettings();
        LoadVSynSettings();
        LoadCurrentResoulution();
    }

    private void LoadVSynSettings()
    {
        // Only a vSyncCount of exactly 1 shows as on; 0 or 2 both show as off.
        var savedVSync = QualitySettings.vSyncCount == 1;
        var toggle = _videoButtonsWithOption[2].Option.GetComponent<Toggle>();
        toggle.isOn = savedVSync;
        toggle.GetComponentInChildren<Image>().enabled = !toggle.isOn;
    }

    private void LoadFullScreenSettings()
    {
        var savedFullScreen = Screen.fullScreen;
        var toggle = _videoButtonsWithOption[0].Option.GetComponent<Toggle>();
        toggle.isOn = savedFullScreen;
        toggle.GetComponentInChildren<Image>().enabled = !toggle.isOn;
    }
    private void LoadCurrentResoulution()
    {
        // Shows the label without the arrow markers. _currentResolutionIndex comes from Awake, the
        // loaded settings, or the last pick made on this screen.
        _videoButtonsWithOption[1].Option.GetComponent<TMP_Text>().text = _resolutionOptions[_currentResolutionIndex];
    }

    /// <summary>
    /// Pushes widget state into the engine: slider volumes go to AudioManager, the vsync toggle to
    /// QualitySettings, and the picked resolution with the fullscreen toggle to
    /// Screen.SetResolution.
    /// </summary>
    private void SaveSettings()
    {
        SaveSoundSettings();
        SaveVSync();
        SaveCurrentResoulution();
    }

    /// <summary>
    /// Saves the resolution picked in the list, the one SaveCurrentResoulution applies.
    /// </summary>
    public void SaveSettingsAsJson()
    {
        SaveSettings();
        // Built after SaveSettings, so the stored volumes already have values below .01 snapped to
        // 0.
        var settings = new OptionSettings

        {
            IsFullScreen = _videoButtonsWithOption[0].Option.GetComponent<Toggle>().isOn,
            IsVsyncOn = _videoButtonsWithOption[2].Option.GetComponent<Toggle>().isOn,
            CurrentResolution = _resolutions[_currentResolutionIndex],
            MasterVolume = _audioManager.MasterVolume,
            MusicVolume = _audioManager.MusicVolume,
            SfxVolume = _audioManager.SfxVolume
        };

        Serializer.Instance.SaveSettings(settings);
        Serializer.Instance.SerializeSettings();
    }

    private void SaveFullScreen()
    {
        Screen.fullScreen = IsFullScreen();
    }

    private bool IsFullScreen()
    {
        return _videoButtonsWithOption[0].Option.GetComponent<Toggle>().isOn;
    }

    private void SaveVSync()
    {
        QualitySettings.vSyncCount = _videoButtonsWithOption[2].Option.GetComponent<Toggle>().isOn ? 1 : 0;
    }

    private void SaveCurrentResoulution()
    {
        Screen.SetResolution(_resolutions[_currentResolutionIndex].width, _resolutions[_currentResolutionIndex].height, IsFullScreen());
    }

    /// <summary>
    /// Highlights the current button and resets the previous one. Both are set by the caller
    /// beforehand, so a move and a column switch each recolor exactly two labels.
    /// </summary>
    private void SetButtonTextColor()
    {
        _currentSelectedButton.GetComponentInChildren<TMP_Text>().color = _selectedTextColor;
        if (_previousSelectedButton != null)
            _previousSelectedButton.GetComponentInChildren<TMP_Text>().color = _defaultTextColor;
    }

    /// <summary>
    /// Routes a slider by a case-insensitive name match, checked in the order master, music,
    /// effect. The first match wins, and a name matching none changes nothing. Only the effect
    /// slider also plays _sfxSound.
    /// </summary>
    private void UpdateSlider(Slider slider)
    {
        var sliderName = slider.name.ToLower();
        var val = slider.value;
        if (sliderName.Contains("master"))
        {
            _audioManager.MasterVolume = val;
            return;
        }
        if (sliderName.Contains("music"))
        {
            _audioManager.MusicVolume = val;
            return;
        }
        if (sliderName.Contains("effect"))
        {
            _audioManager.SfxVolume = val;
            RuntimeManager.PlayOneShotAttached(_sfxSound, gameObject);
        }
    }

    /// <summary>
    /// Uses the same name routing as UpdateSlider in the other direction: volumes flow from
    /// AudioManager into the sliders.
    /// </summary>
    private void InitVolumeSliders()
    {
        foreach (var slider in _audioButtonsWithOption.Select(s => s.Option.GetComponent<Slider>()))
        {
            var sliderName = slider.name.ToLower();
            if (sliderName.Contains("master"))
            {
                slider.value = _audioManager.MasterVolume;
                continue;
            }
            if (sliderName.Contains("music"))
            {
                slider.value = _audioManager.MusicVolume;
                continue;
            }
            if (sliderName.Contains("effect"))
            {
                slider.value = _audioManager.SfxVolume;
            }
        }
    }

    /// <summary>
    /// Throws when Awake found no AudioManager. Values below .01 are stored as 0, so .004 becomes 0
    /// while .01 stays .01.
    /// </summary>
    private void SaveSoundSettings(bool exitToSettings = true)
    {
        if (_audioManager == null)
            throw new System.Exception("No AudioManager found!");
        foreach (var slider in _audioButtonsWithOption.Select(s => s.Option.GetComponent<Slider>()))
        {
            var sliderName = slider.name.ToLower();
            var val = slider.value;
            if (val < .01f)
            {
                val = 0f;
            }
            if (sliderName.Contains("master"))
            {
                _audioManager.MasterVolume = val;
                continue;
            }
            if (sliderName.Contains("music"))
            {
                _audioManager.MusicVolume = val;
                continue;
            }
            if (sliderName.Contains("effect"))
            {
                _audioManager.SfxVolume = val;
            }
        }
    }
}
