// Builders for the menu and save tests: the buttons and canvases of the start's menus looked up by name, a room of
// the tests' own (TestRoom) for saved objects, save files as a savepoint writes them, and MenuTest, the base of the
// menu and save tests with the menu presses they share.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Menus
{
    /// <summary>A room of the tests' own, so they can add what a room may hold to it.</summary>
    public const string Room = "TestRoom";

    /// <summary>The shown button with this label (the start names them "label Button").</summary>
    public static Button Button(string label)
    {
        return UnityEngine.Object.FindObjectsOfType<Button>().Single(b => b.name == label + " Button");
    }

    /// <summary>The shown object with this tag, or null when it is hidden or gone.</summary>
    public static GameObject Shown(string tag) => GameObject.FindGameObjectWithTag(tag);

    /// <summary>
    /// Registers TestRoom: ground, the player at x = 0, the room interface, the world map with its cameras, what
    /// every room has (containers, camera, audio manager), then what <paramref name="contents"/> adds.
    /// </summary>
    public static void RegisterRoom(Action contents = null)
    {
        Engine.RegisterScene(Room, () =>
        {
            Scenes.Ground(-20f, 0f, 60f, 2f);
            Scenes.Player(Vector2.zero);
            Scenes.RoomInterface();
            Scenes.Map(null, true);
            Scenes.RoomBasics(MusicTag.Ruins);
            contents?.Invoke();
        });
    }

    /// <summary>Something that stands still (no brain) under the room's NpcContainer, placed at (x, y).</summary>
    public static GameObject Npc(float x, float y)
    {
        GameObject npc = Dialogs.Entity("Npc", GameObject.FindGameObjectWithTag("NpcContainer").transform, x, UnitFaction.Player);
        npc.transform.position = new Vector3(x, y, 0f);
        return npc;
    }

    /// <summary>The save file Continue reads, as Serializer writes it.</summary>
    public static string SavePath(string dataPath) => Path.Combine(dataPath, "Savegames", "saveGame.json");

    public static void WriteSave(string dataPath, GameProgress progress)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SavePath(dataPath)));
        File.WriteAllText(SavePath(dataPath), JsonConvert.SerializeObject(progress));
    }

    public static GameProgress ReadSave(string dataPath)
    {
        return JsonConvert.DeserializeObject<GameProgress>(File.ReadAllText(SavePath(dataPath)));
    }

    /// <summary>Opens the main menu and lets it settle.</summary>
    public static void OpenMainMenu()
    {
        SceneManager.LoadScene("MainMenu");
        Engine.Step(5);
    }
}

/// <summary>The base of the menu and save tests: presses that wait out the menus' repeat delay, New game, Continue.</summary>
public abstract class MenuTest : EngineTest
{
    protected static void Press(string input)
    {
        Hold(input);
        Step(20);
    }

    protected static GameObject Player => GameObject.FindGameObjectWithTag("Player");

    /// <summary>From the main menu, New game, and the room settled.</summary>
    protected static void StartNewGame()
    {
        Menus.OpenMainMenu();
        Press("Confirm");
    }

    /// <summary>From the main menu, Continue, and the room settled.</summary>
    protected static void Continue()
    {
        Menus.OpenMainMenu();
        Press("SelectVertical=-1");
        Press("Confirm");
    }
}
