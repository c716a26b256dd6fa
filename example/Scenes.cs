// The host's scenes, built in code as the engine would load them from scene files: the objects, tags and
// serialized fields that the scripts look up. The start and the tests share these builders.
using System.Globalization;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public static class Scenes
{
    public const string Intro = "Intro";

    /// <summary>Frames of the intro video (30 frames a second).</summary>
    public const int IntroFrames = 90;

    public static void RegisterAll()
    {
        Engine.RegisterScene(Intro, BuildIntro);
        Engine.RegisterScene("MainMenu", BuildMainMenu);
    }

    /// <summary>One line of what the game is doing, printed after each step of the start.</summary>
    public static string Status()
    {
        return "scene=" + SceneManager.GetActiveScene().name + " frame=" + Time.frameCount;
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

    private static void BuildMainMenu()
    {
        Make("MenuCanvas", null, "MenuCanvas");
    }
}
