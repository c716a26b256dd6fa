/*
 * Drives the main, pause, options, map and death menus through named inputs and checks what the
 * player would see: which canvas is shown, which button text is cyan, the active scene, the game
 * state in InputManager, and the save and settings files under DataPath. Inputs such as
 * SelectVertical=-1 or Confirm0 are given in order, so each test is a script that depends on the
 * order of buttons in every menu. StartNewGame, Menus.OpenMainMenu, or Engine.Reset followed by
 * Scenes.RegisterAll set up each starting point; the options test resets mid-test to imitate a
 * fresh start that keeps the data folder.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MenuTests : MenuTest
{
    /// <summary>
    /// The highlight is read from the button text's color: cyan for the selected button, black for
    /// the rest.
    /// </summary>
    private static Color TextColor(string button) => Menus.Button(button).GetComponentInChildren<TMP_Text>().color;

    /// <summary>
    /// Read fresh on every use, so it reflects the state after each input.
    /// </summary>
    private static GameState State => InputManager.Instance.CurrentGameState;

    private string SettingsPath => Path.Combine(DataPath, "Settings", "settings.json");

    [Fact]
    public void NewGameLoadsRoom000WithFreshProgress()
    {
        // A save with other health values exists, so a new game is seen to ignore it: 5 of 5, not
        // 2 of 9.
        Menus.WriteSave(DataPath, new GameProgress { RoomId = Menus.Room, PlayerHealth = 2, PlayerMaxHealth = 9 });
        StartNewGame();

        Assert.Equal("Room000", SceneManager.GetActiveScene().name);
        GameObject player = Player;
        EntityController entity = player.GetComponent<EntityController>();
        Assert.Equal((5, 5), (entity.GetCurrentHp(), entity.GetMaxHp()));
        Assert.Equal(GameState.InGame, State);
        // Walking right proves input reaches the player once the game runs.
        Hold("MoveHorizontal=1", 30);
        Assert.True(player.transform.position.x > 1f, "x=" + player.transform.position.x);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void SelectVerticalMovesTheHighlightAndTheSubMenusOpenAndLeave()
    {
        Menus.OpenMainMenu();
        Assert.Equal(Color.cyan, TextColor("New game"));

        // -1 moves down the list: New game, Continue, Options, Controls, Credits, Quit.
        Press("SelectVertical=-1");
        Assert.Equal(Color.cyan, TextColor("Continue"));
        Assert.Equal(Color.black, TextColor("New game"));

        // Two more steps down from Continue reach Controls.
        Press("SelectVertical=-1");
        Press("SelectVertical=-1");
        Press("Confirm");
        Assert.NotNull(Menus.Shown("ControlsCanvas"));
        Assert.Null(Menus.Shown("MenuCanvas"));
        Press("LeaveMenu");
        Assert.Null(Menus.Shown("ControlsCanvas"));
        // Back from a sub menu the highlight is on New game again, not on the button that opened
        // it.
        Assert.Equal(Color.cyan, TextColor("New game"));

        // Up from the first button wraps to the last (Quit), then Credits.
        Press("SelectVertical=1");
        Press("SelectVertical=1");
        Press("Confirm");
        Assert.NotNull(Menus.Shown("CreditsCanvas"));
        Press("LeaveMenu");

        Press("SelectVertical=-1");
        Press("SelectVertical=-1");
        Press("Confirm");
        Assert.NotNull(Menus.Shown("OptionsCanvas"));
        // Options is left with its own input, LeaveOptions, not LeaveMenu.
        Press("LeaveOptions");
        Assert.Null(Menus.Shown("OptionsCanvas"));
        Assert.NotNull(Menus.Shown("MenuCanvas"));
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void QuitEndsTheProgram()
    {
        Menus.OpenMainMenu();
        // Up from New game wraps to Quit.
        Press("SelectVertical=1");
        Press("Confirm");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void ContinueWithoutASaveStartsANewGame()
    {
        Menus.OpenMainMenu();
        // With no save file, Continue loads Room000 as a new game would.
        Press("SelectVertical=-1");
        Press("Confirm");
        Assert.Equal("Room000", SceneManager.GetActiveScene().name);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void OptionsAreWrittenOnLeavingAndAppliedAtTheNextStart()
    {
        Menus.OpenMainMenu();
        Press("SelectVertical=-1");
        Press("SelectVertical=-1");
        Press("Confirm");

        // Confirm0 stands for confirm inside the options screen.
        Press("Confirm0");                  // fullscreen off
        Press("SelectVertical=-1");
        Press("Confirm0");                  // edit the resolution
        Press("SelectHorizontal=-1");       // 1920 x 1080 -> 1600 x 900
        Press("Confirm0");
        Assert.Contains("1600 x 900", GameObject.Find("ResolutionText").GetComponent<TMP_Text>().text);
        Press("SelectVertical=-1");
        Press("Confirm0");                  // vsync off
        Press("SelectHorizontal=1");        // to the audio list, same row: effect volume
        Press("Confirm0");
        Press("SelectHorizontal=-1");       // 0.9 -> 0.8
        Press("Confirm0");
        Press("LeaveOptions");
        // Vsync takes effect as soon as the options are left.
        Assert.Equal(0, QualitySettings.vSyncCount);

        // The file is read as raw JSON with the key names the settings file uses.
        JObject settings = JObject.Parse(File.ReadAllText(SettingsPath));
        Assert.False((bool)settings["IsFullScreen"]);
        Assert.False((bool)settings["IsVsyncOn"]);
        Assert.Equal(1600, (int)settings["CurrentResoulution"]["width"]);
        Assert.Equal(0.8f, (float)settings["SfxVolume"], 3);
        // Master volume was never edited and keeps 0.9.
        Assert.Equal(0.9f, (float)settings["MasterVolume"], 3);

        // The next start: a fresh engine, the same data folder.
        Engine.Reset();
        Scenes.RegisterAll();
        Menus.OpenMainMenu();
        // After the reset the settings come from the file, not from defaults.
        Assert.Equal(0, QualitySettings.vSyncCount);
        Assert.False(Screen.fullScreen);
        Assert.Equal(900, Screen.currentResolution.height);
        // The effect volume is applied to the FMOD Sfx bus.
        Assert.Equal(0.8f, FMODUnity.RuntimeManager.BusVolumes["bus:/Master/Sfx"], 3);

        // The options show the loaded resolution and keep it on leaving.
        Press("SelectVertical=-1");
        Press("SelectVertical=-1");
        Press("Confirm");
        Assert.Equal("1600 x 900", GameObject.Find("ResolutionText").GetComponent<TMP_Text>().text);
        Press("LeaveOptions");
        // Leaving options without edits keeps the loaded resolution.
        Assert.Equal(900, Screen.currentResolution.height);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void MenuPausesTheWorldAndResumeReleasesIt()
    {
        StartNewGame();
        GameObject beetle = null;
        Engine.Build(() =>
        {
            beetle = Enemies.BasicBeetle(new Vector2(10f, 0f));
            // Placed under the object tagged EnemyContainer, keeping its world position; the test
            // expects an enemy there to be frozen by the pause.
            beetle.transform.SetParent(GameObject.FindGameObjectWithTag("EnemyContainer").transform, true);
        });
        Step(30);

        Hold("Menu");
        Assert.Equal(GameState.Menu, State);
        Assert.NotNull(Menus.Shown("MenuCanvas"));
        float x = beetle.transform.position.x;
        Step(60);
        // Exact equality: not even a small drift is allowed while paused.
        Assert.Equal(x, beetle.transform.position.x);
        // The pause freezes the beetle's Rigidbody2D entirely.
        Assert.Equal(RigidbodyConstraints2D.FreezeAll, beetle.GetComponent<Rigidbody2D>().constraints);

        // Resume is the first button and starts highlighted.
        Press("Confirm");                   // Resume
        Assert.Equal(GameState.InGame, State);
        Assert.Null(Menus.Shown("MenuCanvas"));
        Step(30);
        Assert.NotEqual(x, beetle.transform.position.x);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void NpcsPauseWithTheWorld()
    {
        StartNewGame();
        GameObject npc = null;
        // The NPC starts five units up and is expected to fall once the game runs.
        Engine.Build(() => npc = Menus.Npc(4f, 5f));
        Hold("Menu");
        float y = npc.transform.position.y;
        Step(60);
        Assert.Equal(y, npc.transform.position.y);

        // LeaveMenu resumes just as Resume does.
        Press("LeaveMenu");
        Assert.Equal(GameState.InGame, State);
        Step(60);
        // After resuming it falls to the ground top at y 0.
        Assert.Equal(0f, npc.transform.position.y, 2);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void OptionsFromThePauseMenuAreSavedOnLeavingBackToThePauseMenu()
    {
        StartNewGame();
        Hold("Menu");
        // One step down from Resume reaches Options in the pause menu.
        Press("SelectVertical=-1");
        Press("Confirm");
        Assert.Equal(GameState.Options, State);
        Assert.NotNull(Menus.Shown("OptionsCanvas"));
        Assert.Null(Menus.Shown("MenuCanvas"));

        // Right moves to the audio list, landing on master volume; left then lowers it from 0.9 to
        // 0.8.
        Press("SelectHorizontal=1");        // master volume
        Press("Confirm0");
        Press("SelectHorizontal=-1");
        Press("Confirm0");
        Press("LeaveOptions");
        // Leaving options returns to the pause menu, with Resume highlighted, and the file is
        // already written.
        Assert.Equal(GameState.Menu, State);
        Assert.Null(Menus.Shown("OptionsCanvas"));
        Assert.NotNull(Menus.Shown("MenuCanvas"));
        Assert.Equal(Color.cyan, TextColor("Resume"));
        Assert.Equal(0.8f, (float)JObject.Parse(File.ReadAllText(SettingsPath))["MasterVolume"], 3);

        Press("LeaveMenu");
        Assert.Equal(GameState.InGame, State);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void MapShowsTheMapOutsideRoom000AndOpenMenuGoesOnToThePauseMenu()
    {
        StartNewGame();
        // In Room000 the Map input does nothing: no state change, no map canvas.
        Press("Map");
        Assert.Equal(GameState.InGame, State);
        Assert.Null(Menus.Shown("MapCanvas"));

        // A fresh engine loading Room001 directly, without going through a new game.
        Engine.Reset();
        Scenes.RegisterAll();
        SceneManager.LoadScene(Scenes.Room001);
        Step(5);
        Press("Map");
        Assert.Equal(GameState.Map, State);
        Assert.NotNull(Menus.Shown("MapCanvas"));
        // OpenMenu from the map goes straight to the pause menu and hides the map.
        Press("OpenMenu");
        Assert.Equal(GameState.Menu, State);
        Assert.Null(Menus.Shown("MapCanvas"));
        Assert.NotNull(Menus.Shown("MenuCanvas"));
        Press("LeaveMenu");
        Assert.Equal(GameState.InGame, State);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ManagersPlacedInARoomTakeOverFromTheOnesTheLastLoadDestroyed()
    {
        GameManager placed = null;
        EventManager events = null;
        // Each load of this scene makes new managers and reassigns the locals, so every pass
        // checks the objects of that load.
        Engine.RegisterScene(Menus.Room, () =>
        {
            GameObject ui = Scenes.Make("UserInterface");
            foreach (string tag in new[] { "MapCanvas", "MenuCanvas", "OptionsCanvas" }) Scenes.Make(tag, ui.transform, tag);
            foreach (string tag in new[] { "Map", "MapCamera", "MiniMapCamera" }) Scenes.Make(tag, null, tag);
            placed = Scenes.Make("GameManager").AddComponent<GameManager>();
            events = Scenes.Make("EventManager").AddComponent<EventManager>();
        });
        // The second pass shows managers from the first load, destroyed by the reload, do not stay
        // as Instance.
        for (int load = 0; load < 2; load++)
        {
            SceneManager.LoadScene(Menus.Room);
            Step(5);
            Assert.Same(placed, GameManager.Instance);
            Assert.Same(events, EventManager.Instance);
        }
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void QuitFromThePauseMenuAsksThenGoesThroughTheBlackScreenToTheMainMenu()
    {
        StartNewGame();
        Hold("Menu");
        // The quit prompt appears over the pause menu.
        Press("SelectVertical=1");          // up from Resume wraps to Quit
        Press("Confirm");
        Assert.NotNull(GameObject.Find("QuitPrompt"));
        // Down from the prompt's first choice is No; confirming closes the prompt and leaves the
        // pause menu on Resume.
        Press("SelectVertical=-1");         // No
        Press("Confirm");
        Assert.Null(GameObject.Find("QuitPrompt"));
        Assert.Equal(Color.cyan, TextColor("Resume"));

        Press("SelectVertical=1");
        Press("Confirm");
        // Reopened, the prompt still highlights No, so one step up reaches Yes.
        Press("SelectVertical=1");          // the prompt kept its highlight on No
        Press("Confirm");                   // Yes
        // Right after Yes the room is still loaded and only the menu is hidden, while the fade
        // runs.
        Assert.Equal("Room000", SceneManager.GetActiveScene().name);
        Assert.Null(Menus.Shown("MenuCanvas"));
        // Three fade lengths at 60 steps per second; a FadeTime of 0.5 would give 90 steps.
        Step((int)(3 * Scenes.FadeTime * 60));
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        // The player no longer exists in the main menu.
        Assert.Null(Player);
        Assert.Equal(Color.cyan, TextColor("New game"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheDeathMenuGoesOnFromTheSaveOrBackToTheMainMenu()
    {
        // A save in Room000 with 3 of 5 health for the death menu to continue from.
        Menus.WriteSave(DataPath, new GameProgress { RoomId = "Room000", PlayerHealth = 3, PlayerMaxHealth = 5 });
        SceneManager.LoadScene("DeathMenu");
        Step(5);
        // One step down from the first choice goes to the main menu.
        Press("SelectVertical=-1");
        Press("Confirm");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);

        SceneManager.LoadScene("DeathMenu");
        Step(5);
        // The first choice, confirmed without moving, continues from the save, with its health of
        // 3.
        Press("Confirm");
        Assert.Equal("Room000", SceneManager.GetActiveScene().name);
        Assert.Equal(3, Player.GetComponent<EntityController>().GetCurrentHp());
    }
}
