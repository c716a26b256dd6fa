// The world a room holds besides the menus, built as the scene files hold it: the level loader with the main camera,
// the screen blender and the level's interface (the player travels with it from room to room); the virtual camera
// confined to the room; the audio manager and the room's music; the map and its tiles; the containers the scripts
// find by tag; and the room's objects (exits, entrances, chests, doors, switches, lights). Room001 lies right of
// Room000: the exit at Room000's right end leads to its entrance 0.
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

public static partial class Scenes
{
    public const string Room001 = "Room001";

    /// <summary>Seconds the screen takes to fade to black or back, and stays black between.</summary>
    public const float FadeTime = 0.5f;

    /// <summary>Every tile of the world map: two in each room, the vault behind Room001's door the second there.</summary>
    public static readonly string[] MapTiles = { "R0_West", "R0_East", "R1_Hall", "R1_Vault" };

    /// <summary>Where Room001's entrance 0 places the player, and the switch, door and chest of its vault.</summary>
    public static readonly Vector2 Room001Entrance = new Vector2(-15f, 0f);
    public const float Room001Switch = 22f;
    public const float Room001Door = 28f;
    public const float Room001Chest = 34f;

    /// <summary>The treasure chest of Room000, left of where the player starts.</summary>
    public static readonly Vector2 Room000Chest = new Vector2(-6f, 0f);

    /// <summary>The player the room's builder made, which the level loader carries (set by BuildRoom000).</summary>
    private static GameObject _roomPlayer;

    /// <summary>
    /// Room000: its map and mini map camera travel with the level loader's interface, since the GameManager keeps the
    /// map only outside Room000; a chest with a heart, a torch, a backdrop, a bird, and the exit to Room001 at the right end.
    /// </summary>
    static partial void AddRoomWorld()
    {
        LevelLoader loader = Loader(_roomPlayer, true);
        Map(loader.UserInterface, false);
        Transform idle = RoomBasics(MusicTag.Forest);
        VirtualCamera(-20f, 14f, 60f, 16f);
        Ground(-21f, 12f, 1f, 12f, "WallLeft");
        Ground(40f, 12f, 1f, 12f, "WallRight");
        MapTile("R0_West", -20f, 10f);
        MapTile("R0_East", 10f, 40f);
        Chest(Room000Chest, "R0_West", Drop.Heart, 2);
        Torch(-10f, 2.5f);
        Backdrop(0f, 5f);
        Bird(idle, -14f);
        ExitTo(Room001, 0, 38f);
    }

    /// <summary>
    /// Room001: the entrance from Room000, a savepoint, and a vault behind a door that a switch opens, which also
    /// uncovers the vault on the map; the vault's chest holds a heart piece and its torch plays its own music.
    /// </summary>
    private static void BuildRoom001()
    {
        Ground(-20f, 0f, 60f, 2f);
        Ground(-21f, 12f, 1f, 12f, "WallLeft");
        Ground(40f, 12f, 1f, 12f, "WallRight");
        GameObject player = Player(Room001Entrance);
        RoomInterface();
        Savepoint(new Vector2(-8f, 0f), Room001);
        Loader(player, false);
        Map(null, true);
        RoomBasics(MusicTag.Ruins);
        VirtualCamera(-20f, 14f, 60f, 16f);
        MapTile("R1_Hall", -20f, Room001Door);
        MapTile("R1_Vault", Room001Door, 40f);
        EntranceAt(0, Room001Entrance.x);
        GameObject door = Door("VaultDoor", Room001Door, 4f);
        OpenDoorLever lever = Add<OpenDoorLever>(door, ("_leverId", "R1_VaultDoor"),
            ("_endPos", new Vector2(Room001Door + 0.5f, 4f)), ("_speed", 4f), ("_direction", "Up"),
            ("_openChestSound", "event:/Environment/Door_Open"));
        MapTileUncoverer uncoverer = Add<MapTileUncoverer>(Make("VaultMap"), ("_mapTileIds", new List<string> { "R1_Vault" }),
            ("LeverId", "R1_VaultMap"), ("_uncovererSound", "event:/Environment/Map_Uncover"));
        Switch(Room001Switch, "", lever.gameObject, uncoverer.gameObject);
        Chest(new Vector2(Room001Chest, 0f), "R1_Vault", Drop.HeartPiece, 0);
        Add<PlaySound>(Make("TorchMusic"), ("_musicTag", MusicTag.Torch), ("_distance", 5f))
            .transform.position = new Vector3(Room001Chest, 1f, 0f);
    }

    /// <summary>
    /// The level loader, tagged "LevelLoader", with the main camera (its CinemachineBrain, the screen blender before
    /// it), the level's interface (the "Canvas" dialog boxes go under) and the player, which travels with it. In
    /// Room000 the camera is part of the loader; elsewhere it is a scene root that the loader keeps.
    /// </summary>
    public static LevelLoader Loader(GameObject player, bool cameraInLoader)
    {
        GameObject loader = Make("LevelLoader", null, "LevelLoader");
        GameObject camera = Make("Main Camera", cameraInLoader ? loader.transform : null, "MainCamera");
        camera.transform.position = new Vector3(0f, 0f, -10f);
        camera.AddComponent<Camera>();
        CinemachineBrain brain = camera.AddComponent<CinemachineBrain>();
        GameObject blender = Make("ScreenBlender", camera.transform);
        blender.transform.localPosition = new Vector3(0f, 0f, 1f);
        ScreenBlending blending = Add<ScreenBlending>(blender, ("_screenBlender", blender.AddComponent<SpriteRenderer>()),
            ("_fadingTime", FadeTime), ("_fullVisibleTime", FadeTime));
        GameObject ui = Make("LevelInterface");
        Make("Canvas", ui.transform, "Canvas");
        player.transform.SetParent(loader.transform, true);
        return Add<LevelLoader>(loader, ("_mainCam", brain), ("_blendScreen", blending), ("_userInterface", ui.transform));
    }

    /// <summary>
    /// What every room has: the containers the scripts find by tag, the audio manager and the room's music. Returns
    /// the idle objects container.
    /// </summary>
    public static Transform RoomBasics(MusicTag music)
    {
        Make("Enemies", null, "EnemyContainer");
        Make("Npcs", null, "NpcContainer");
        Make("Bullets", null, "BulletContainer");
        GameObject idle = Make("IdleObjects", null, "IdleObjectsContainer");
        MusicManager();
        Add<AudioHandler>(Make("Music"), ("_musicTag", music));
        return idle.transform;
    }

    /// <summary>
    /// The virtual camera with its confiner, the noise ShakeCam drives and the ShakeCam, and the level boundary (a
    /// trigger, tagged "LevelBoundary", with its top-left corner at x, y). It follows the player's CameraPoint
    /// (VirtualCamReferences), or with followPlayer the player itself (CMGetPlayer, the confiner set in the scene).
    /// </summary>
    public static CinemachineVirtualCamera VirtualCamera(float x, float y, float width, float height, bool followPlayer = false)
    {
        GameObject boundary = Make("LevelBoundary", null, "LevelBoundary");
        boundary.transform.position = new Vector3(x + width / 2f, y - height / 2f, 0f);
        BoxCollider2D bounds = boundary.AddComponent<BoxCollider2D>();
        bounds.isTrigger = true;
        bounds.size = new Vector2(width, height);

        GameObject camera = Make("CM vcam");
        camera.transform.position = new Vector3(0f, 0f, -10f);
        CinemachineVirtualCamera vcam = camera.AddComponent<CinemachineVirtualCamera>();
        CinemachineConfiner confiner = camera.AddComponent<CinemachineConfiner>();
        Make("Noise", camera.transform).AddComponent<CinemachineBasicMultiChannelPerlin>();
        if (followPlayer)
        {
            confiner.m_BoundingShape2D = bounds;
            Add<CMGetPlayer>(camera, ("vcam", vcam));
        }
        else
        {
            camera.AddComponent<VirtualCamReferences>();
        }
        Add<ShakeCam>(camera, ("_camToRumble", vcam));
        return vcam;
    }

    /// <summary>The audio manager, tagged "AudioManager", with an event for each area's music.</summary>
    public static AudioManager MusicManager()
    {
        return Add<AudioManager>(Make("AudioManager", null, "AudioManager"),
            ("_desertMusicPath", "event:/Music/Desert"), ("_menuMusicPath", "event:/Music/Menu"),
            ("_jungleMusicPath", "event:/Music/Jungle"), ("_fireMusicPath", "event:/Music/Fire"),
            ("_windMusicPath", "event:/Music/Wind"), ("_torchMusicPath", "event:/Music/Torch"),
            ("_bossMusicPath", "event:/Music/Boss"), ("_forestMusicPath", "event:/Music/Forest"),
            ("_ruinsMusicPath", "event:/Music/Ruins"));
    }

    /// <summary>
    /// The map, tagged "Map": a mask for each tile, named by its id, whose cover (a SpriteRenderer) opens when the
    /// tile is discovered; tiles with a chest carry a closed- and an opened-chest symbol; the player icon last.
    /// The mini map camera, centred on the icon, comes along under the same parent; with cameras, the map camera too.
    /// </summary>
    public static GameObject Map(Transform parent, bool withCameras)
    {
        GameObject map = Make("Map", parent, "Map");
        map.transform.position = new Vector3(1000f, 1000f, 0f);
        map.AddComponent<MaskActivator>();
        for (int i = 0; i < MapTiles.Length; i++)
        {
            GameObject tile = Make(MapTiles[i], map.transform);
            tile.transform.localPosition = new Vector3(i * 2f, 0f, 0f);
            tile.AddComponent<SpriteMask>().enabled = false;
            tile.AddComponent<SpriteRenderer>();
            if (MapTiles[i] == "R0_West" || MapTiles[i] == "R1_Vault")
            {
                Make("ChestClosed", tile.transform, "ItemSymbol").SetActive(false);
                Make("ChestOpened", tile.transform, "ItemSymbol").SetActive(false);
            }
        }
        GameObject icon = Make("PlayerIcon", map.transform);
        icon.AddComponent<Animator>();
        if (withCameras)
        {
            Make("MapCamera", null, "MapCamera").AddComponent<Camera>();
        }
        GameObject miniMap = Make("MiniMapCamera", parent, "MiniMapCamera");
        miniMap.AddComponent<Camera>();
        Add<CenterPlayerPos>(miniMap, ("PlayerPosition", icon.transform), ("Offset", new Vector3(0f, 0f, -10f)));
        return map;
    }

    /// <summary>The area of a map tile, from x to toX, from below the ground to the top of the room.</summary>
    public static MapTileTrigger MapTile(string id, float x, float toX)
    {
        GameObject area = Make("MapTile " + id);
        area.transform.position = new Vector3((x + toX) / 2f, 6f, 0f);
        BoxCollider2D box = area.AddComponent<BoxCollider2D>();
        box.isTrigger = true;
        box.size = new Vector2(toX - x, 16f);
        return Add<MapTileTrigger>(area, ("MapTileId", id));
    }

    /// <summary>An exit at x (2 wide, 4 high above the ground) to the entrance entryIndex of the named room.</summary>
    public static Exit ExitTo(string sceneName, int entryIndex, float x)
    {
        GameObject exit = Make("Exit");
        exit.transform.position = new Vector3(x, 0f, 0f);
        BoxCollider2D box = exit.AddComponent<BoxCollider2D>();
        box.isTrigger = true;
        box.size = new Vector2(2f, 4f);
        box.offset = new Vector2(0f, 2f);
        Transform marker = Make("Marker", exit.transform).transform;
        return Add<Exit>(exit, ("_entryIndex", entryIndex), ("_sceneName", sceneName), ("_posMarker", marker));
    }

    /// <summary>An entrance whose marker stands on the ground at x.</summary>
    public static Entrance EntranceAt(int index, float x, float y = 0f)
    {
        GameObject entrance = Make("Entrance " + index);
        entrance.transform.position = new Vector3(x, y, 0f);
        Transform marker = Make("Marker", entrance.transform).transform;
        return Add<Entrance>(entrance, ("_entranceIndex", index), ("_entrancePositionMarker", marker));
    }

    /// <summary>
    /// A treasure chest on the ground at position, saved under its map tile, that drops what it holds when the player
    /// presses up at it.
    /// </summary>
    public static TreasureChest Chest(Vector2 position, string tileId, Drop drop, int health)
    {
        GameObject chest = Make("TreasureChest");
        chest.transform.position = position;
        Animator anim = chest.AddComponent<Animator>();
        anim.SetDefaultState("Closed").SetStateLength("Open", 0.5f);
        TreasureChest script = Add<TreasureChest>(chest, ("ChestId", tileId), ("MapTileId", tileId), ("_anim", anim),
            ("_drop", drop), ("_healthAmount", health), ("_openChestSound", "event:/Environment/Chest_Open"));
        GameObject area = InteractionArea(chest.transform, 2f);
        InteractionTrigger trigger = area.AddComponent<InteractionTrigger>();
        trigger.AssosiatedGameObject = chest;
        trigger.InteractionHint = InteractionHint();
        return script;
    }

    /// <summary>
    /// A switch at x: pressing up inside it triggers every target with message (MultibleInteractionTrigger).
    /// </summary>
    public static MultibleInteractionTrigger Switch(float x, string message, params GameObject[] targets)
    {
        GameObject root = Make("Switch");
        root.transform.position = new Vector3(x, 0f, 0f);
        GameObject area = InteractionArea(root.transform, 2f);
        return Add<MultibleInteractionTrigger>(area, ("_assosiatedGameObjects", new List<GameObject>(targets)),
            ("InteractionHint", InteractionHint()), ("_triggerMessage", message));
    }

    /// <summary>A solid door block, 1 wide and height high, standing on the ground at x (its centre x + 0.5).</summary>
    public static GameObject Door(string name, float x, float height)
    {
        GameObject door = Ground(x, height, 1f, height, name);
        door.transform.position = new Vector3(x + 0.5f, 0f, 0f);
        BoxCollider2D box = door.GetComponent<BoxCollider2D>();
        box.offset = new Vector2(0f, height / 2f);
        return door;
    }

    /// <summary>A trigger area on the ground under parent, with its hint position child first.</summary>
    private static GameObject InteractionArea(Transform parent, float width)
    {
        GameObject area = Make("InteractionTrigger", parent);
        BoxCollider2D box = area.AddComponent<BoxCollider2D>();
        box.isTrigger = true;
        box.size = new Vector2(width, 3f);
        box.offset = new Vector2(0f, 1.5f);
        Make("HintPosition", area.transform).transform.localPosition = new Vector3(0f, 3f, 0f);
        return area;
    }

    /// <summary>The hint shown above an interaction area (an inactive object the area copies).</summary>
    private static GameObject InteractionHint()
    {
        GameObject hint = Make("InteractionHint");
        hint.SetActive(false);
        return hint;
    }

    /// <summary>A flickering torch light.</summary>
    public static LightFlicker Torch(float x, float y)
    {
        GameObject torch = Make("Torch");
        torch.transform.position = new Vector3(x, y, 0f);
        torch.AddComponent<Light2D>();
        return Add<LightFlicker>(torch, ("_speed", 0.01f), ("_lowLimit", 0.6f), ("_highLimit", 1.2f));
    }

    /// <summary>A background layer 20 wide that moves with the camera at half its speed.</summary>
    public static Prallax Backdrop(float x, float y)
    {
        GameObject backdrop = Make("Backdrop");
        backdrop.transform.position = new Vector3(x, y, 10f);
        backdrop.transform.localScale = new Vector3(20f, 10f, 1f);
        backdrop.AddComponent<SpriteRenderer>();
        return Add<Prallax>(backdrop, ("_parallaxEffectSpeed", 0.9f));
    }

    /// <summary>A bird in the idle objects container that pecks every three seconds.</summary>
    public static IdleObjects Bird(Transform container, float x)
    {
        GameObject bird = Make("Bird", container);
        bird.transform.position = new Vector3(x, 0f, 0f);
        Animator anim = bird.AddComponent<Animator>();
        anim.SetDefaultState("Idle").SetStateLoop("Idle").SetStateLength("Peck", 0.5f);
        return Add<IdleObjects>(bird, ("TimeIntervall", 3f), ("AnimationName", "Peck"), ("Animator", anim));
    }
}
