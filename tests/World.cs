// Builders for the world tests: a room with what the start's rooms hold (the level loader carrying the player, the
// room interface, the map with its cameras, the containers, the virtual camera and the music) plus what a test adds,
// trigger zones, and looks at the player, the map, the sound stand-in and the dialog box.
using System;
using System.Linq;
using Cinemachine;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class World
{
    public const string Room = "WorldRoom";

    /// <summary>
    /// Registers the test room (ground from x -20 to 40, the player at x = 0 in the level loader, the room interface
    /// whose message UI holds the to-be-continued text third, the map, the containers, the camera and the forest
    /// music, then what <paramref name="contents"/> adds) and loads it.
    /// </summary>
    public static void LoadRoom(Action contents = null)
    {
        Engine.RegisterScene(Room, () =>
        {
            Scenes.Ground(-20f, 0f, 60f, 2f);
            BuiltPlayer = Scenes.Player(Vector2.zero);
            Transform message = Scenes.RoomInterface().transform.Find("MessageUI");
            Scenes.Make("Hint", message);
            Scenes.Make("ToBeContinued", message).SetActive(false);
            Loader = Scenes.Loader(BuiltPlayer, false);
            Scenes.Map(null, true);
            Scenes.RoomBasics(MusicTag.Forest);
            Camera = Scenes.VirtualCamera(-20f, 14f, 60f, 16f);
            contents?.Invoke();
        });
        SceneManager.LoadScene(Room);
        Engine.Step(5);
    }

    /// <summary>The test room's player, level loader and virtual camera, while it is built and after.</summary>
    public static GameObject BuiltPlayer { get; private set; }

    public static LevelLoader Loader { get; private set; }

    public static CinemachineVirtualCamera Camera { get; private set; }

    public static GameObject Player => GameObject.FindGameObjectWithTag("Player");

    public static EntityController Entity => Player.GetComponent<EntityController>();

    public static float X => Player.transform.position.x;

    /// <summary>Puts the player on the ground at x, as if it had walked there.</summary>
    public static void Teleport(float x)
    {
        Player.transform.position = new Vector3(x, 0f, 0f);
    }

    /// <summary>A trigger zone from x to x + width, 3 high on the ground, carrying the given script.</summary>
    public static T Zone<T>(float x, float width, params (string field, object value)[] fields) where T : Component
    {
        GameObject zone = Scenes.Make(typeof(T).Name);
        zone.transform.position = new Vector3(x + width / 2f, 1.5f, 0f);
        BoxCollider2D box = zone.AddComponent<BoxCollider2D>();
        box.isTrigger = true;
        box.size = new Vector2(width, 3f);
        return Scenes.Add<T>(zone, fields);
    }

    /// <summary>The named map tile of the live map.</summary>
    public static GameObject Tile(string id) => GameObject.FindGameObjectWithTag("Map").transform.Find(id).gameObject;

    /// <summary>The tile's cover alpha when its mask is open (0 fully, more for a glimpse), or null while covered.</summary>
    public static float? Opened(string id)
    {
        GameObject tile = Tile(id);
        return tile.GetComponent<SpriteMask>().enabled ? tile.GetComponent<SpriteRenderer>().color.a : (float?)null;
    }

    /// <summary>Whether an event with this path is playing (a released duplicate's instance does not count).</summary>
    public static bool Playing(string path)
    {
        return FMODUnity.RuntimeManager.Instances.Any(i => i.Path == path && i.IsValid && i.IsPlaying);
    }

    public static int OneShots(string path) => FMODUnity.RuntimeManager.Played.Count(p => p.Path == path && p.Kind == "OneShot");

    /// <summary>The sentence of the newest dialog box under the canvas, or null.</summary>
    public static string DialogText()
    {
        GameObject box = null;
        foreach (Transform child in GameObject.FindGameObjectWithTag("Canvas").transform)
        {
            if (child.name.StartsWith("DialogBox")) box = child.gameObject;
        }
        return box == null ? null : box.transform.GetChild(1).GetComponent<TMP_Text>().text;
    }
}
