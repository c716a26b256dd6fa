/*
 * Drives player input by keeping a game state and a matching input mode for the Rewired player
 * "Player0". Setting InputMode first disables every controller map and then enables only the map
 * category with the same name, so at most one category is live at a time. GameStateChange reads
 * the current state and applies its mode. When a button is pressed that frame, it moves to another
 * state, pauses or resumes the scene through PauseManager, and shows or hides canvases through
 * GameManager. The single instance is created on demand under a shared persistent parent that
 * ResetManager can later destroy.
 */
using Rewired;
using FMODUnity;
using UnityEngine;
using UnityEngine.SceneManagement;


/// <summary>
/// A class that manages different Input Handling. f.e. which input type is allowed when interacting with menus.
/// </summary>
public class InputManager : MonoBehaviour
{
    /// <summary>
    /// Assigned only by the Instance getter, with no Awake assignment as the other managers have,
    /// so an InputManager placed in a scene is never the one Instance returns.
    /// </summary>
    private static InputManager instance;
    private GameState _currentGameState;
    /// <summary>
    /// Set in Awake. The InputMode setter and GameStateChange both dereference it, so neither may
    /// run before Awake.
    /// </summary>
    private Rewired.Player _player0Input;
    private InputMode _inputMode;

    public GameState CurrentGameState { get { return _currentGameState; } }

    /// <summary>
    /// Switch between all inputs when in game or only the menu-inputs in the different menus.
    /// </summary>
    public InputMode InputMode
    {
        get { return _inputMode; }
        set
        {
            _inputMode = value;
            // Clearing every map first means a switch never leaves the previous category active. A
            // mode with no case falls to default and leaves the player with no enabled maps.
            _player0Input.controllers.maps.SetAllMapsEnabled(false);
            switch (value)
            {
                case InputMode.InGame:
                    _player0Input.controllers.maps.SetMapsEnabled(true, "InGame");
                    break;
                case InputMode.Menu:
                    _player0Input.controllers.maps.SetMapsEnabled(true, "Menu");
                    break;
                case InputMode.Options:
                    _player0Input.controllers.maps.SetMapsEnabled(true, "Options");
                    break;
                case InputMode.Map:
                    _player0Input.controllers.maps.SetMapsEnabled(true, "Map");
                    break;
                case InputMode.Dialog:
                    _player0Input.controllers.maps.SetMapsEnabled(true, "Dialog");
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// sets the field _player0Input in the component to the default player that is used by Rewired for checking controller inputs.
    /// </summary>
    private void Awake()
    {
        _player0Input = ReInput.players.GetPlayer("Player0");
    }

    public static InputManager Instance
    {
        get
        {
            if (instance == null)
            {
                //Instantiate New Object and add component
                GameObject managerObject = new GameObject();
                // AddComponent on this new, active object runs Awake at once, so _player0Input is
                // already set when the instance is returned.
                instance = managerObject.AddComponent<InputManager>();
                managerObject.name = "InputManager";

                //Add object to Parent of Singeltons
                GameObject parent = GameObject.FindGameObjectWithTag("Singletons");

                if (parent == null)
                {
                    parent = new GameObject();
                    parent.name = "ProvingPathSingletons";
                    parent.tag = "Singletons";
                    // Registering the parent lets ResetManager.DeleteDontDestroyObjects destroy
                    // it, together with every manager parented under it, when a checkpoint is
                    // reloaded. The next Instance access then builds a fresh one.
                    ResetManager.Instance.AddToDontDestroy(parent);
                    DontDestroyOnLoad(parent);
                }

                managerObject.transform.parent = parent.transform;
            }
            return instance;
        }
    }

    /// <summary>
    /// Switches the GameState to a specific one.
    /// Only proceed when newState doesn't match the oldState.
    /// </summary>
    /// <param name="newState">
    /// The newState which the game will be in now
    /// </param>
    public void ChangeStateTo(GameState newState)
    {
        if (_currentGameState == newState)
        {
            return;
        }
        // Only records the state. Maps, pausing and canvases follow when GameStateChange next
        // runs.
        _currentGameState = newState;
    }

    /// <summary>
    /// Checks whether the GameState changed and reacts accordingly to this by changing InputMode or GameState.
    /// </summary>
    public void GameStateChange()
    {
        // The state is read from the singleton, while input and the mode come from this object, so
        // the two agree only when the method is called on Instance.
        InputManager inputManagerInstance = Instance;
        switch (inputManagerInstance.CurrentGameState)
        {
            case GameState.InGame:
                // The mode is reapplied on every call before any button is checked, which
                // re-enables the category's maps each time.
                InputMode = InputMode.InGame;

                //Esc Pressed in Game
                if (_player0Input.GetButtonDown("Menu") && !(PauseManager.Instance.IsPausedInCutScene))
                {
                    // The menu opens only outside a cut-scene pause. The scene is paused before
                    // the state and maps move to Menu, and the break skips the map check below, so
                    // one frame cannot open both the menu and the map.
                    RuntimeManager.PlayOneShotAttached("event:/UI/UI_Confirm - V01", gameObject);
                    PauseManager.Instance.PauseAll();
                    inputManagerInstance.ChangeStateTo(GameState.Menu);
                    InputMode = InputMode.Menu;
                    GameManager.Instance.ChangeMenuCanvasActiveState(true);
                    break;
                }
                if (_player0Input.GetButtonDown("Map"))
                {
                    // turns off map in tutorial
                    if (SceneManager.GetActiveScene().name != "Room000")
                    {
                        RuntimeManager.PlayOneShotAttached("event:/UI/UI_Confirm - V01", gameObject);
                        PauseManager.Instance.PauseAll();
                        // Opening the map pauses the scene as the menu does. The break keeps the
                        // InGame reset below from overwriting the Map mode just set.
                        inputManagerInstance.ChangeStateTo(GameState.Map);
                        InputMode = InputMode.Map;
                        GameManager.Instance.ChangeMapCanvasActiveState(true);
                        break;
                    }
                }
                if (InputMode != InputMode.InGame)
                {
                    InputMode = InputMode.InGame;
                }
                break;
            case GameState.Menu:
                InputMode = InputMode.Menu;
                //Esc Pressed in Menu
                if (_player0Input.GetButtonDown("LeaveMenu"))
                {
                    RuntimeManager.PlayOneShotAttached("event:/UI/UI_Confirm - V01", gameObject);
                    // The scene resumes before the state returns to InGame, and the menu is
                    // cleaned up before its canvas is hidden.
                    PauseManager.Instance.ResumeAll();
                    inputManagerInstance.ChangeStateTo(GameState.InGame);
                    InputMode = InputMode.InGame;
                    GameManager.Instance.menuCanvas.GetComponent<MenuMethods>().CleanUp();
                    GameManager.Instance.ChangeMenuCanvasActiveState(false);
                    break;
                }
                if (InputMode != InputMode.Menu)
                {
                    InputMode = InputMode.Menu;
                }
                break;
            case GameState.Map:
                InputMode = InputMode.Map;
                //Esc Pressed in Map
                if (_player0Input.GetButtonDown("LeaveMap"))
                {
                    RuntimeManager.PlayOneShotAttached("event:/UI/UI_Confirm - V01", gameObject);
                    PauseManager.Instance.ResumeAll();
                    inputManagerInstance.ChangeStateTo(GameState.InGame);
                    InputMode = InputMode.InGame;
                    GameManager.Instance.ChangeMapCanvasActiveState(false);
                    break;
                }
                // Go to Menu from Map
                if (_player0Input.GetButtonDown("OpenMenu"))
                {
                    RuntimeManager.PlayOneShotAttached("event:/UI/UI_Confirm - V01", gameObject);
                    // There is no PauseAll or ResumeAll here. The pause taken when the map was
                    // opened from InGame carries over into the menu, and the menu's LeaveMenu
                    // branch resumes it.
                    inputManagerInstance.ChangeStateTo(GameState.Menu);
                    InputMode = InputMode.Menu;
                    GameManager.Instance.ChangeMapCanvasActiveState(false);
                    GameManager.Instance.ChangeMenuCanvasActiveState(true);
                    break;
                }
                if (InputMode != InputMode.Map)
                {
                    InputMode = InputMode.Map;
                }
                break;
            case GameState.Options:
                InputMode = InputMode.Options;
                //Esc Pressed in Options
                if (_player0Input.GetButtonDown("LeaveOptions"))
                {
                    RuntimeManager.PlayOneShotAttached("event:/UI/UI_Confirm - V01", gameObject);
                    inputManagerInstance.ChangeStateTo(GameState.Menu);
                    InputMode = InputMode.Menu;
                    GameManager gameManagerInstance = GameManager.Instance;
                    // Settings are saved each time Options is left with this button, then the
                    // canvases swap back to the menu. The scene stays paused because Options
                    // returns to Menu, not InGame.
                    gameManagerInstance.optionCanvas.GetComponent<OptionsMenu>().SaveSettingsAsJson();
                    gameManagerInstance.ChangeOptionsCanvasActiveState(false);
                    gameManagerInstance.ChangeMenuCanvasActiveState(true);
                    gameManagerInstance.menuCanvas.GetComponent<MenuMethods>().CleanUp();
                    break;
                }
                if (InputMode != InputMode.Options)
                {
                    InputMode = InputMode.Options;
                }
                break;
            case GameState.Dialog:
                this.InputMode = InputMode.Dialog;
                if (_player0Input.GetButtonDown("ToMenu"))
                {
                    // This branch has no break, so a Leave press in the same frame is still
                    // handled below.
                    PauseManager.Instance.PauseAll();
                    inputManagerInstance.ChangeStateTo(GameState.Menu);
                    InputMode = InputMode.Menu;
                }
                if (_player0Input.GetButtonDown("Leave"))
                {
                    // GameState is not changed here. Unless EndDialog or other code changes it,
                    // the next call while still in Dialog re-enables the Dialog maps.
                    DialogManager.Instance.EndDialog();
                    InputMode = InputMode.InGame;
                    break;
                }
                break;
            case GameState.MainMenu:
                // The main menu shares the Menu maps. Leaving it resumes the scene and enters
                // InGame without the confirm sound the other branches play.
                InputMode = InputMode.Menu;
                if (_player0Input.GetButtonDown("LeaveMenu"))
                {
                    PauseManager.Instance.ResumeAll();
                    inputManagerInstance.ChangeStateTo(GameState.InGame);
                    InputMode = InputMode.InGame;
                    break;
                }
                else if (InputMode != InputMode.Menu)
                {
                    InputMode = InputMode.Menu;
                    break;
                }
                break;
            default:
                break;
        }
    }
}
