// Builders for the dialog and cutscene tests: a room with the UI the dialog scripts look up, NPCs that talk when
// the player presses up at them, walk-in dialog zones and cutscene triggers, set up as a scene file would.
using System;
using System.Collections.Generic;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Dialogs
{
    public const string Room = "DialogRoom";

    /// <summary>The room's NpcContainer and EnemyContainer, while it is built and after.</summary>
    public static Transform Npcs { get; private set; }

    public static Transform Enemies { get; private set; }

    /// <summary>
    /// Registers the test room (ground, the player at x = 0, the UI, the NPC and enemy containers, then what
    /// <paramref name="contents"/> adds) and loads it. Loading it again rebuilds the same room.
    /// </summary>
    public static void LoadRoom(Action contents)
    {
        Engine.RegisterScene(Room, () =>
        {
            Scenes.Ground(-20f, 0f, 60f, 2f);
            Scenes.Player(Vector2.zero);
            // The canvases are kept across loads once GameManager has woken, so they are made only once.
            if (GameObject.FindGameObjectWithTag("Canvas") == null)
            {
                GameObject canvas = Scenes.Make("Canvas", null, "Canvas");
                Scenes.Make("MapCanvas", canvas.transform, "MapCanvas");
                Scenes.Make("MenuCanvas", canvas.transform, "MenuCanvas");
                Scenes.Make("OptionsCanvas", canvas.transform, "OptionsCanvas");
                Scenes.Make("Map", null, "Map");
                Scenes.Make("MapCamera", null, "MapCamera");
                Scenes.Make("MiniMapCamera", null, "MiniMapCamera");
            }
            Npcs = Scenes.Make("NpcContainer", null, "NpcContainer").transform;
            Enemies = Scenes.Make("EnemyContainer", null, "EnemyContainer").transform;
            contents();
        });
        SceneManager.LoadScene(Room);
        Engine.Step(5);
    }

    /// <summary>A standing entity of the given faction with its body, physics and an Animator child.</summary>
    public static GameObject Entity(string name, Transform container, float x, UnitFaction faction)
    {
        GameObject entity = Scenes.Make(name, container);
        entity.layer = LayerMask.NameToLayer("Entity");
        entity.transform.position = new Vector3(x, 0f, 0f);
        entity.AddComponent<Rigidbody2D>();
        BoxCollider2D box = entity.AddComponent<BoxCollider2D>();
        box.size = new Vector2(1f, 2f);
        box.offset = new Vector2(0f, 1f);
        Scenes.Add<EntityStats>(entity, ("Health", 3), ("MaxHealth", 3),
            ("AllowedStateTypes", new List<StateType> { StateType.Idle, StateType.Hit, StateType.Death }));
        Scenes.Add<UnityPhysics>(entity, ("_boxCollider", box), ("_affectedLayers", (LayerMask)LayerMask.GetMask("Terrain")));
        Animator anim = Scenes.Make("Body", entity.transform).AddComponent<Animator>();
        anim.SetDefaultState("Idle").SetStateLoop("Idle").SetStateLength("Death", 0.5f);
        Scenes.Add<EntityController>(entity, ("_unitFaction", faction), ("_animator", anim));
        return entity;
    }

    /// <summary>
    /// A friendly NPC under the NpcContainer that talks through a Dialog when the player presses up inside its
    /// interaction area (x - 2 to x + 2); it can be talked to again after the player left the area.
    /// </summary>
    public static GameObject Npc(string name, float x, MissionType missionType, string missionId)
    {
        GameObject npc = Entity(name, Npcs, x, UnitFaction.Player);
        Scenes.Add<Dialog>(npc, ("_missionType", missionType), ("_missionId", missionId), ("_dropPoint", npc.transform));
        Interaction(npc, npc);
        return npc;
    }

    /// <summary>The interaction area of an object the player presses up at: a child trigger with the hint's place.</summary>
    public static InteractionTrigger Interaction(GameObject parent, GameObject associated)
    {
        GameObject area = Scenes.Make("Interaction", parent.transform);
        BoxCollider2D box = area.AddComponent<BoxCollider2D>();
        box.isTrigger = true;
        box.size = new Vector2(4f, 2f);
        box.offset = new Vector2(0f, 1f);
        Scenes.Make("HintPos", area.transform).transform.localPosition = new Vector3(0f, 2.5f, 0f);
        GameObject hint = Scenes.Make("InteractionHint");
        hint.SetActive(false);
        InteractionTrigger trigger = Scenes.Add<InteractionTrigger>(area, ("InteractionHint", hint),
            ("AssosiatedGameObject", associated), ("ResetAfterTriggerExit", true));
        return trigger;
    }

    /// <summary>A walk-in zone from x to x + width that starts a mission's dialog.</summary>
    public static GameObject DialogZone(float x, float width, MissionType missionType, string missionId)
    {
        GameObject zone = Scenes.Make("DialogZone " + missionId);
        zone.transform.position = new Vector3(x + width / 2f, 1f, 0f);
        BoxCollider2D box = zone.AddComponent<BoxCollider2D>();
        box.isTrigger = true;
        box.size = new Vector2(width, 2f);
        Scenes.Add<DialogTrigger>(zone, ("_missionType", missionType), ("_missionId", missionId));
        return zone;
    }

    /// <summary>An NpcActivator or NpcDeactivator zone from x to x + 1 for the given NPC id.</summary>
    public static void NpcZone<T>(float x, string npcId) where T : Component
    {
        GameObject zone = Scenes.Make(typeof(T).Name);
        zone.transform.position = new Vector3(x + 0.5f, 1f, 0f);
        BoxCollider2D box = zone.AddComponent<BoxCollider2D>();
        box.isTrigger = true;
        box.size = new Vector2(1f, 2f);
        Scenes.Add<T>(zone, ("_npcId", npcId));
    }

    /// <summary>A cutscene zone from x to x + width; commands are command containers (see Command).</summary>
    public static CommandTrigger Cutscene(float x, float width, params object[] commands)
    {
        GameObject zone = Scenes.Make("Cutscene");
        zone.transform.position = new Vector3(x + width / 2f, 1f, 0f);
        BoxCollider2D box = zone.AddComponent<BoxCollider2D>();
        box.isTrigger = true;
        box.size = new Vector2(width, 2f);
        var lists = new Dictionary<Type, (string field, List<object> items)>
        {
            { Type.GetType("MoveCommandContainer, Game"), ("_moveCommands", new List<object>()) },
            { typeof(DialogCommandConatiner), ("_dialogCommands", new List<object>()) },
            { typeof(CameraPointCommandConatiner), ("_cameraPointCommands", new List<object>()) },
            { typeof(CameraPointCommandConatinerAdvanced), ("_cameraPointCommandsAdv", new List<object>()) },
        };
        foreach (object command in commands) lists[command.GetType()].items.Add(command);
        CommandTrigger trigger = zone.AddComponent<CommandTrigger>();
        foreach (var (field, items) in lists.Values) Serialized.Set(trigger, field, items);
        trigger.IsOneTimeTrigger = true;
        return trigger;
    }

    /// <summary>A command container as the inspector holds it: its class name and field values.</summary>
    public static object Command(string type, params (string field, object value)[] fields)
    {
        object command = Activator.CreateInstance(Type.GetType(type + ", Game"), true);
        foreach ((string field, object value) in fields) Serialized.Set(command, field, value);
        return command;
    }

    /// <summary>The newest dialog box under the canvas (a closed one stays until its close animation ends), or null.</summary>
    public static GameObject Box()
    {
        GameObject box = null;
        foreach (Transform child in GameObject.FindGameObjectWithTag("Canvas").transform)
        {
            if (child.name.StartsWith("DialogBox")) box = child.gameObject;
        }
        return box;
    }

    public static string Actor(GameObject box) => box.transform.GetChild(0).GetComponent<TMP_Text>().text;

    public static string Text(GameObject box) => box.transform.GetChild(1).GetComponent<TMP_Text>().text;

    public static Image Mood(GameObject box) => box.transform.GetChild(2).GetComponent<Image>();
}
