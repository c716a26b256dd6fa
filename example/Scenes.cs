// The host's scenes, built in code as the engine would load them from scene files: the objects, tags and
// serialized fields that the scripts look up. The start and the tests share these builders.
using System.Globalization;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public static partial class Scenes
{
    public const string Intro = "Intro";

    /// <summary>Frames of the intro video (30 frames a second).</summary>
    public const int IntroFrames = 90;

    public static void RegisterAll()
    {
        Engine.RegisterScene(Intro, BuildIntro);
        Engine.RegisterScene("MainMenu", BuildMainMenu);
        Engine.RegisterScene("Room000", BuildRoom000);
        Engine.RegisterScene("DeathMenu", BuildDeathMenu);
        Engine.RegisterScene(Room001, BuildRoom001);
    }

    /// <summary>One line of what the game is doing, printed after each step of the start.</summary>
    public static string Status()
    {
        InputManager input = Object.FindObjectOfType<InputManager>();
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        EntityController entity = player == null ? null : player.GetComponent<EntityController>();
        string status = "scene=" + SceneManager.GetActiveScene().name
            + (input == null ? "" : " game=" + input.CurrentGameState);
        if (entity == null) return status;
        Vector3 p = player.transform.position;
        return status + " player=(" + p.x.ToString("0.00", CultureInfo.InvariantCulture) + ","
            + p.y.ToString("0.00", CultureInfo.InvariantCulture) + ") state=" + entity.GetCurrentState()
            + " hp=" + entity.GetCurrentHp() + "/" + entity.GetMaxHp();
    }

    public static GameObject Make(string name, Transform parent = null, string tag = null)
    {
        var go = new GameObject(name);
        if (tag != null) go.tag = tag;
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>Adds a component with its serialized fields set, as a scene file would (inside Engine.Build).</summary>
    public static T Add<T>(GameObject go, params (string field, object value)[] fields) where T : Component
    {
        T component = go.AddComponent<T>();
        foreach ((string field, object value) in fields) Serialized.Set(component, field, value);
        return component;
    }

    private static void BuildIntro()
    {
        GameObject video = Make("IntroVideo");
        VideoPlayer player = Add<VideoPlayer>(video, ("_frameCount", (ulong)IntroFrames));
        Add<VideoHandler>(video, ("_videoPlayer", player));
    }

    /// <summary>The first room: ground, the player, and what the menus and the world add to a room.</summary>
    private static void BuildRoom000()
    {
        Ground(-20f, 0f, 60f, 2f);
        _roomPlayer = Player(Vector2.zero);
        AddRoomMenus();
        AddRoomWorld();
    }

    static partial void AddRoomMenus();

    static partial void AddRoomWorld();

    private static void BuildMainMenu()
    {
        MainMenuScene();
    }

    private static void BuildDeathMenu()
    {
        DeathMenuScene();
    }
}
