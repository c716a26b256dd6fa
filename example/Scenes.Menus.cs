// The menus, built as the scene files hold them: the main menu with its options, controls and credits canvases,
// the death menu, and the interface every room carries (map, pause menu, options, save message) with a savepoint.
// Buttons call the menu scripts through onClick listeners, as the scene's persistent listeners would.
using System;
using System.Reflection;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>How long a held stick waits before the highlight moves again, in the menus built here.</summary>
    private const float MenuRepeatTime = 0.25f;

    /// <summary>The savepoint of Room000, a few steps right of where the player starts.</summary>
    public static readonly Vector2 Room000Savepoint = new Vector2(6f, 0f);

    static partial void AddRoomMenus()
    {
        RoomInterface();
        Savepoint(Room000Savepoint, "Room000");
    }

    /// <summary>
    /// The interface root a room carries: the map canvas, the pause menu (with its quit prompt), the options
    /// canvas and the save message; then the InstantiateManager that makes the GameManager find them.
    /// </summary>
    public static GameObject RoomInterface()
    {
        GameObject ui = Make("UserInterface");
        Make("MapCanvas", ui.transform, "MapCanvas");

        GameObject menuCanvas = Make("MenuCanvas", ui.transform, "MenuCanvas");
        MenuMethods pauseMenu = Add<MenuMethods>(menuCanvas, ("_releaseKeyTime", MenuRepeatTime));
        GameObject quitPrompt = Make("QuitPrompt", menuCanvas.transform);
        quitPrompt.SetActive(false);
        Serialized.Set(pauseMenu, "_quitMenu", quitPrompt);
        Serialized.Set(pauseMenu, "_buttons", new[]
        {
            MenuButton(menuCanvas.transform, "Resume", pauseMenu.Resume),
            MenuButton(menuCanvas.transform, "Options", pauseMenu.OpenOptions),
            MenuButton(menuCanvas.transform, "Quit", pauseMenu.InGameQuit),
        });
        Add<MenuMethods>(quitPrompt, ("_releaseKeyTime", MenuRepeatTime), ("_buttons", new[]
        {
            MenuButton(quitPrompt.transform, "Yes", pauseMenu.ConfirmQuit),
            MenuButton(quitPrompt.transform, "No", pauseMenu.CleanUp),
        }));

        OptionsCanvas(ui.transform);

        GameObject message = Make("MessageUI", ui.transform, "MessageUI");
        Make("SavedMessage", message.transform).AddComponent<Animator>();

        Add<InstantiateManager>(Make("InstantiateManager"));
        return ui;
    }

    /// <summary>
    /// A savepoint: pressing up inside its trigger heals the player and writes the save with this room.
    /// </summary>
    public static GameObject Savepoint(Vector2 position, string roomId)
    {
        GameObject savepoint = Make("Savepoint");
        savepoint.transform.position = position;
        // The class is internal to the game's assembly; the scene names it by type.
        Type type = Type.GetType("Assets.Scripts.EnvironmentRelated.Interaction.Savepoint, Game", true);
        Component script = savepoint.AddComponent(type);
        Serialized.Set(script, "Anim", savepoint.AddComponent<Animator>());
        Serialized.Set(script, "RoomId", roomId);

        InteractionTrigger trigger = InteractionArea(savepoint.transform, 2f).AddComponent<InteractionTrigger>();
        trigger.AssosiatedGameObject = savepoint;
        trigger.InteractionHint = InteractionHint();
        return savepoint;
    }

    /// <summary>
    /// The main menu: New game, Continue, Options, Controls, Credits and Quit, moved through with
    /// SelectVertical and pressed with Confirm; the options canvas reads the saved settings at the start.
    /// </summary>
    private static void MainMenuScene()
    {
        // The audio manager stays for the whole game: the rooms' copies remove themselves.
        MusicManager();
        OptionsCanvas(null);
        Make("ControlsCanvas", null, "ControlsCanvas");
        Make("CreditsCanvas", null, "CreditsCanvas");

        // Made after the options canvas and the audio manager, so those have woken when it applies the settings.
        MainMenu menu = Add<MainMenu>(Make("MainMenu"), ("_releaseKeyTime", MenuRepeatTime));
        GameObject canvas = Make("MenuCanvas", null, "MenuCanvas");
        Serialized.Set(menu, "_buttons", new[]
        {
            MenuButton(canvas.transform, "New game", menu.StartNewGame),
            MenuButton(canvas.transform, "Continue", () => menu.LoadGame("saveGame.json")),
            MenuButton(canvas.transform, "Options", menu.OpenOptions),
            MenuButton(canvas.transform, "Controls", menu.OpenControls),
            MenuButton(canvas.transform, "Credits", menu.OpenCredits),
            MenuButton(canvas.transform, "Quit", menu.QuitGame),
        });
    }

    /// <summary>The death menu: go on from the last save, or back to the main menu.</summary>
    private static void DeathMenuScene()
    {
        MainMenu menu = Add<MainMenu>(Make("DeathMenu"), ("_releaseKeyTime", MenuRepeatTime));
        GameObject canvas = Make("MenuCanvas", null, "MenuCanvas");
        Serialized.Set(menu, "_buttons", new[]
        {
            MenuButton(canvas.transform, "Continue", () => menu.LoadGame("saveGame.json")),
            MenuButton(canvas.transform, "Main menu", () => menu.LoadScene("MainMenu")),
        });
    }

    /// <summary>
    /// The options canvas: a video list (fullscreen toggle, resolution text, vsync toggle) and an audio list
    /// (master, music and effect sliders), each entry a button with the option it changes.
    /// </summary>
    private static GameObject OptionsCanvas(Transform parent)
    {
        GameObject canvas = Make("OptionsCanvas", parent, "OptionsCanvas");
        Transform video = Make("Video", canvas.transform).transform;
        Transform audio = Make("Audio", canvas.transform).transform;
        Add<OptionsMenu>(canvas,
            ("_videoButtonsWithOption", new[]
            {
                OptionEntry("Toggle", MenuButton(video, "Fullscreen", null), OptionToggle(video, "FullscreenToggle")),
                OptionEntry("Text", MenuButton(video, "Resolution", null), Add<TextMeshProUGUI>(Make("ResolutionText", video)).gameObject),
                OptionEntry("Toggle", MenuButton(video, "Vsync", null), OptionToggle(video, "VsyncToggle")),
            }),
            ("_audioButtonsWithOption", new[]
            {
                OptionEntry("Slider", MenuButton(audio, "Master volume", null), OptionSlider(audio, "MasterSlider")),
                OptionEntry("Slider", MenuButton(audio, "Music volume", null), OptionSlider(audio, "MusicSlider")),
                OptionEntry("Slider", MenuButton(audio, "Effect volume", null), OptionSlider(audio, "EffectSlider")),
            }),
            ("_releaseKeyTime", MenuRepeatTime));
        return canvas;
    }

    /// <summary>One entry of an options list (OptionsMenu's serialized ButtonWithOption).</summary>
    private static object OptionEntry(string optionType, Button button, GameObject option)
    {
        Type type = typeof(OptionsMenu).GetNestedType("ButtonWithOption", BindingFlags.NonPublic);
        object entry = Activator.CreateInstance(type);
        Serialized.Set(entry, "OptionType", optionType);
        Serialized.Set(entry, "Button", button);
        Serialized.Set(entry, "Option", option);
        return entry;
    }

    private static GameObject OptionToggle(Transform parent, string name)
    {
        GameObject toggle = Make(name, parent);
        toggle.AddComponent<Toggle>();
        Make("Checkmark", toggle.transform).AddComponent<Image>();
        return toggle;
    }

    private static GameObject OptionSlider(Transform parent, string name)
    {
        GameObject slider = Make(name, parent);
        slider.AddComponent<Slider>();
        GameObject handle = Make("Handle", slider.transform, "SliderHandl");
        Make("HandleImage", handle.transform).AddComponent<Image>();
        return slider;
    }

    /// <summary>A button with its label (a text child), calling onClick when pressed.</summary>
    private static Button MenuButton(Transform parent, string label, UnityAction onClick)
    {
        GameObject go = Make(label + " Button", parent);
        Button button = go.AddComponent<Button>();
        Add<TextMeshProUGUI>(Make("Text", go.transform), ("_text", label));
        if (onClick != null)
        {
            button.onClick.AddListener(onClick);
        }
        return button;
    }
}
