/*
 * Loads real rooms, or rooms built through World.LoadRoom, and checks the world systems: room
 * changes, chests and hearts, map tiles and the player icon, music, heart pieces, doors and
 * levers, activators, cameras, endings, screen blending and audio buses. Load and LoadRoom set up
 * the scene, World.Teleport moves the player, and Step, Hold and PressUp advance frames with
 * input; assertions then read scene objects, the save file under DataPath, or the sounds counted
 * by World.OneShots and World.Playing. Several tests load a room twice to check that state kept in
 * the save or in persistent objects survives the reload.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class WorldTests : EngineTest
{
    /// <summary>
    /// The 30 frames let the scene's objects start and settle before a test inspects them.
    /// </summary>
    private static void Load(string scene)
    {
        SceneManager.LoadScene(scene);
        Step(30);
    }

    /// <summary>Presses up for a frame, as at a chest, a switch or a savepoint.</summary>
    private static void PressUp() => Hold("MoveVertical=1", 2);

    [Fact]
    public void ARoomChangePlacesThePlayerAtTheMatchingEntranceAndKeepsThePlayer()
    {
        Load("Room000");
        GameObject player = World.Player;
        GameObject map = GameObject.FindGameObjectWithTag("Map");
        GameObject menu = GameManager.Instance.menuCanvas;
        Camera camera = Camera.main;
        SpriteRenderer blender = Object.FindObjectOfType<ScreenBlending>().GetComponent<SpriteRenderer>();
        // 40 frames after loading, the fade-in has finished and the overlay alpha is 0.
        Step(40);
        Assert.Equal(0f, blender.color.a);
        // Teleports near the right-hand exit and walks right one held step at a time until the
        // scene changes, at most 120 times.
        World.Teleport(35f);
        for (int i = 0; i < 120 && SceneManager.GetActiveScene().name == "Room000"; i++)
        {
            Hold("MoveHorizontal=1");
        }

        Assert.Equal(Scenes.Room001, SceneManager.GetActiveScene().name);
        // Right after the change the overlay is fully opaque; 90 frames later it is clear again.
        Assert.Equal(1f, blender.color.a);
        // The player, map, camera and level loader must be the very same single objects, so they
        // carry over the load rather than being duplicated.
        Assert.Same(player, World.Player);
        Assert.Single(GameObject.FindGameObjectsWithTag("Player"));
        Assert.Single(GameObject.FindGameObjectsWithTag("LevelLoader"));
        Assert.Same(map, GameObject.FindGameObjectWithTag("Map"));
        Assert.Single(GameObject.FindGameObjectsWithTag("Map"));
        Assert.Same(camera, Camera.main);
        Assert.True(menu != null);
        // The canvas reference is still alive, but no active object carries the MenuCanvas tag.
        Assert.Null(GameObject.FindGameObjectWithTag("MenuCanvas"));
        Assert.Equal(Scenes.Room001Entrance.x, World.X, 2);

        Step(90);
        Assert.Equal(0f, blender.color.a);
        Hold("MoveHorizontal=1", 30);
        Assert.True(World.X > Scenes.Room001Entrance.x + 1f, "x=" + World.X);
        Assert.Equal(0f, player.transform.position.y, 2);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AChestDropsAHeartThatHomesInAndHeals()
    {
        Load("Room000");
        // Health 2 of 5 leaves room for the heart's heal to show.
        World.Entity.Stats.Health = 2;
        World.Teleport(Scenes.Room000Chest.x + 1f);
        Step(2);
        // Opening the chest spawns a Heart clone; 30 frames later health is unchanged, so the
        // heart is not taken where it drops.
        PressUp();
        GameObject heart = GameObject.Find("Heart(Clone)");
        Assert.NotNull(heart);
        Step(30);
        Assert.Equal(2, World.Entity.GetCurrentHp());

        // Walking left for 60 frames and waiting 60 more lets the heart reach the player: it heals
        // 2, plays its collect sound once and deactivates.
        Hold("MoveHorizontal=-1", 60);
        Step(60);
        Assert.Equal(4, World.Entity.GetCurrentHp());
        Assert.False(heart.activeSelf);
        Assert.Equal(1, World.OneShots("event:/Items/Heart_Collect"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AMapTileIsUncoveredWhereThePlayerGoesAndSaved()
    {
        Load("Room000");
        // Opened gives null for a tile not yet discovered and 0 for R0_West, which is discovered
        // on entry.
        Assert.Equal(0f, World.Opened("R0_West"));
        Assert.Null(World.Opened("R0_East"));
        World.Teleport(14f);
        Step(5);
        Assert.Equal(0f, World.Opened("R0_East"));
        Assert.Same(World.Tile("R0_East").transform, GameObject.Find("PlayerIcon").transform.parent);

        World.Teleport(Scenes.Room000Savepoint.x);
        Step(5);
        Assert.Same(World.Tile("R0_West").transform, GameObject.Find("PlayerIcon").transform.parent);
        PressUp();
        // The save is read raw from Savegames/saveGame.json under DataPath; both tiles are stored
        // with the same 0 that Opened reports.
        JObject save = JObject.Parse(File.ReadAllText(Path.Combine(DataPath, "Savegames", "saveGame.json")));
        Assert.Equal(0f, (float)save["DiscoveredMapTiles"]["R0_West"]);
        Assert.Equal(0f, (float)save["DiscoveredMapTiles"]["R0_East"]);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheMusicChangesByTheRoomsTagAndTheTorchArea()
    {
        Load("Room000");
        Assert.True(World.Playing("event:/Music/Forest"));
        Load(Scenes.Room001);
        Assert.False(World.Playing("event:/Music/Forest"));
        Assert.True(World.Playing("event:/Music/Ruins"));
        // One AudioManager after the room change, so it carries over rather than being duplicated.
        Assert.Single(GameObject.FindGameObjectsWithTag("AudioManager"));

        // Just left of the Room001 chest is the torch area; x 20 is outside it, where the room's
        // Ruins track plays again.
        World.Teleport(Scenes.Room001Chest - 2f);
        Step(2);
        Assert.True(World.Playing("event:/Music/Torch"));
        World.Teleport(20f);
        Step(2);
        Assert.False(World.Playing("event:/Music/Torch"));
        Assert.True(World.Playing("event:/Music/Ruins"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AHeartPieceCountsUpAndShowsItsDialog()
    {
        World.LoadRoom(() =>
        {
            Scenes.Chest(new Vector2(3f, 0f), "R0_West", Drop.HeartPiece, 0);
            Scenes.Chest(new Vector2(-3f, 0f), "R1_Vault", Drop.HeartPiece, 0);
        });
        World.Teleport(4f);
        Step(2);
        PressUp();
        // 130 frames cover the chest opening and the dialog appearing.
        Step(130);
        Assert.Equal(1, World.Entity.GetCurrentHeartPieceAmount());
        Assert.Equal(GameState.Dialog, InputManager.Instance.CurrentGameState);
        Assert.Equal("A heart piece! That makes 1 of four.", World.DialogText());
        // Next held for 2 frames closes the dialog, and the state is back to InGame within 30
        // frames.
        Hold("Next", 2);
        Step(30);
        Assert.Equal(GameState.InGame, InputManager.Instance.CurrentGameState);

        World.Teleport(-2f);
        Step(2);
        PressUp();
        Step(130);
        Assert.Equal(2, World.Entity.GetCurrentHeartPieceAmount());
        Assert.Equal("A heart piece! That makes 2 of four.", World.DialogText());
        // Two pieces leave max hp at 5; only the fourth adds a heart.
        Assert.Equal(5, World.Entity.GetMaxHp());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheFourthHeartPieceMakesAWholeHeartAndSaysSo()
    {
        World.LoadRoom(() => Scenes.Chest(new Vector2(3f, 0f), "R0_West", Drop.HeartPiece, 0));
        // Starting from 3 pieces, this chest's piece is the fourth: the count wraps to 0 and max
        // hp goes from 5 to 6.
        World.Entity.Stats.HeartPieces = 3;
        World.Teleport(4f);
        Step(2);
        PressUp();
        Step(130);
        Assert.Equal(0, World.Entity.GetCurrentHeartPieceAmount());
        Assert.Equal(6, World.Entity.GetMaxHp());
        Assert.Equal("A heart piece! That makes 4 of four.", World.DialogText());
        Hold("Next", 2);
        // Once the first dialog is dismissed, a second line follows within 90 frames.
        Step(90);
        Assert.Equal("Four pieces make a whole heart. I feel stronger!", World.DialogText());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheSwitchOpensTheVaultDoorAndUncoversTheVaultOnce()
    {
        Load(Scenes.Room001);
        GameObject door = GameObject.Find("VaultDoor");
        Assert.Null(World.Opened("R1_Vault"));
        World.Teleport(Scenes.Room001Switch);
        Step(2);
        PressUp();
        Step(70);
        // 70 frames raise the door to between 4 and 4.1, and uncovering R1_Vault records 0.2 for
        // it.
        Assert.InRange(door.transform.position.y, 4f, 4.1f);
        Assert.Equal(0.2f, World.Opened("R1_Vault"));
        Assert.Equal(1, World.OneShots("event:/Environment/Door_Open"));

        // Pressing up at x -8 writes the save file read next, holding the lever and the vault
        // tile.
        World.Teleport(-8f);
        Step(2);
        PressUp();
        JObject save = JObject.Parse(File.ReadAllText(Path.Combine(DataPath, "Savegames", "saveGame.json")));
        Assert.True((bool)save["Levers"]["R1_VaultDoor"]);
        Assert.Equal(0.2f, (float)save["DiscoveredMapTiles"]["R1_Vault"]);

        // After reloading, the door starts at 4, and pressing the switch again leaves the door
        // sound count at 1.
        Load(Scenes.Room001);
        door = GameObject.Find("VaultDoor");
        Assert.Equal(4f, door.transform.position.y);
        World.Teleport(Scenes.Room001Switch);
        Step(2);
        PressUp();
        Step(10);
        Assert.Equal(1, World.OneShots("event:/Environment/Door_Open"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AGateTogglesOnEachPressAndComesBackAsSaved()
    {
        // Each press toggles between the opened end at y 3 and the closed end at y 0; the second
        // LoadRoom rebuilds the gate, and it is expected at the opened height.
        System.Action gate = () =>
        {
            GameObject door = Scenes.Door("Gate", 5f, 3f);
            Scenes.Add<HandleDoor>(door, ("_leverId", "Gate"), ("_endPosOpened", new Vector2(5.5f, 3f)),
                ("_endPosClosed", new Vector2(5.5f, 0f)), ("_speed", 6f), ("_closed", true));
            Scenes.Switch(2f, "execute", door);
        };
        World.LoadRoom(gate);
        World.Teleport(2f);
        Step(2);
        PressUp();
        Step(40);
        Assert.Equal(3f, GameObject.Find("Gate").transform.position.y);

        World.LoadRoom(gate);
        Assert.Equal(3f, GameObject.Find("Gate").transform.position.y);
        World.Teleport(2f);
        Step(2);
        PressUp();
        Step(40);
        Assert.Equal(0f, GameObject.Find("Gate").transform.position.y);
        Step(60);
        PressUp();
        Step(40);
        Assert.Equal(3f, GameObject.Find("Gate").transform.position.y);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheActivatorsSwitchTheirTargetsWhenThePlayerWalksIn()
    {
        GameObject sign = null, lamp = null, wall = null;
        World.LoadRoom(() =>
        {
            sign = Scenes.Make("Sign");
            sign.SetActive(false);
            lamp = Scenes.Make("Lamp");
            wall = Scenes.Make("Wall");
            World.Zone<SimpleActivator>(2f, 1f, ("_toActivateOnTrigger", sign));
            World.Zone<SimpleDeactivator>(4f, 1f, ("_toDeactivateOnTrigger", lamp));
            World.Zone<SimpleDeactivatorWithSound>(12f, 1f, ("_toDeactivateOnTrigger", wall), ("_deleteAfter", true),
                ("_deactivateSound", "event:/Environment/Crumble"));
        });
        // Walking right for 90 frames crosses the zones at 2 and 4 but stops short of 12, so the
        // wall is still there.
        Hold("MoveHorizontal=1", 90);
        Assert.True(World.X > 5.5f, "x=" + World.X);
        Assert.True(sign.activeSelf);
        Assert.False(lamp.activeSelf);
        Assert.True(wall.activeSelf);
        World.Teleport(12.5f);
        Step(2);
        Assert.False(wall.activeSelf);
        // The plain activator stays in the scene, while the one with _deleteAfter removes itself
        // after playing its sound once.
        Assert.NotNull(Object.FindObjectOfType<SimpleActivator>());
        Assert.Null(Object.FindObjectOfType<SimpleDeactivatorWithSound>());
        Assert.Equal(1, World.OneShots("event:/Environment/Crumble"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ATimedShelterStaysForItsTimespanThenGoes()
    {
        TimedDeactivator shelter = null;
        World.LoadRoom(() =>
        {
            shelter = Scenes.Add<TimedDeactivator>(Scenes.Make("Shelter"), ("_activeTimespan", 1f),
                ("_platformExpand", "event:/Environment/Expand"), ("_platformDeactivate", "event:/Environment/Shrink"));
            // Starts inactive; Activate is then called on the component of the inactive object.
            shelter.gameObject.SetActive(false);
        });
        // With a timespan of 1, it is still active after 50 frames and gone by 70; a second
        // Activate brings it back.
        shelter.Activate();
        Step(50);
        Assert.True(shelter.gameObject.activeSelf);
        Step(20);
        Assert.False(shelter.gameObject.activeSelf);
        Assert.Equal(1, World.OneShots("event:/Environment/Expand"));
        Assert.Equal(1, World.OneShots("event:/Environment/Shrink"));

        shelter.Activate();
        Step(50);
        Assert.True(shelter.gameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheIconMovesToATileOnlyOnceThePlayerHasLeftTheTileHoldingIt()
    {
        Load("Room000");
        Transform icon = GameObject.Find("PlayerIcon").transform;
        World.Teleport(10f);
        Step(5);
        // At x 10 the player is still in R0_West and R0_East remains undiscovered.
        Assert.Same(World.Tile("R0_West").transform, icon.parent);
        Assert.Null(World.Opened("R0_East"));
        Assert.Equal("R0_West", World.Entity.GetCurrentMapTileId());

        World.Teleport(12f);
        Step(5);
        // At x 12 the icon moves under R0_East, which becomes discovered, and takes a scale of
        // 0.075.
        Assert.Same(World.Tile("R0_East").transform, icon.parent);
        Assert.Equal(0f, World.Opened("R0_East"));
        Assert.Equal(new Vector3(0.075f, 0.075f, 1f), icon.localScale);

        World.Teleport(0f);
        Step(5);
        Assert.Same(World.Tile("R0_West").transform, icon.parent);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheMiniMapCameraKeepsTheIconInItsCentreInTheNextRoom()
    {
        Load("Room000");
        World.Teleport(35f);
        for (int i = 0; i < 120 && SceneManager.GetActiveScene().name == "Room000"; i++)
        {
            Hold("MoveHorizontal=1");
        }
        Step(30);

        Assert.Equal(Scenes.Room001, SceneManager.GetActiveScene().name);
        // The icon sits exactly on R1_Hall's position, and the minimap camera copies its x and y
        // at z -10.
        Vector3 icon = GameObject.Find("PlayerIcon").transform.position;
        Assert.Equal(World.Tile("R1_Hall").transform.position, icon);
        Vector3 miniMap = Assert.Single(GameObject.FindGameObjectsWithTag("MiniMapCamera")).transform.position;
        Assert.Equal(new Vector3(icon.x, icon.y, -10f), miniMap);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheCameraFollowsTheCameraPointInsideTheLevelBoundary()
    {
        Load("Room000");
        Assert.Equal(new Vector3(0f, 3f, -10f), Camera.main.transform.position);
        World.Teleport(-19f);
        Step(2);
        // The expected x is -20 + 5 × 16/9 ≈ -11.111: the camera's half-width at half-height 5 and
        // 16:9, measured in from a boundary at -20.
        Assert.Equal(-20f + 5f * 16f / 9f, Camera.main.transform.position.x, 3);
        // Set directly rather than by Teleport; one frame later the camera is centred on the
        // player, and y above 3 shows it follows upward too.
        World.Player.transform.position = new Vector3(25f, 6f, 0f);
        Step(1);
        Assert.Equal(25f, Camera.main.transform.position.x, 3);
        Assert.Equal(World.Player.transform.position.y, Camera.main.transform.position.y, 3);
        Assert.True(Camera.main.transform.position.y > 3f);
    }

    [Fact]
    public void ShakeCamShakesTheCameraForItsDurationOnly()
    {
        Load("Room000");
        ShakeCam shake = Object.FindObjectOfType<ShakeCam>();
        var noise = Object.FindObjectOfType<Cinemachine.CinemachineVirtualCamera>()
            .GetCinemachineComponent<Cinemachine.CinemachineBasicMultiChannelPerlin>();
        Assert.Equal(0f, noise.m_AmplitudeGain);
        // Amplitude 2 and frequency 3 for 0.5 s: after 20 frames the gains are set, and after 35
        // both are back to 0.
        shake.Shake(2f, 3f, 0.5f);
        Step(20);
        Assert.Equal(2f, noise.m_AmplitudeGain);
        Assert.Equal(3f, noise.m_FrequencyGain);
        Step(15);
        Assert.Equal(0f, noise.m_AmplitudeGain);
        Assert.Equal(0f, noise.m_FrequencyGain);
    }

    [Fact]
    public void AVirtualCameraWithCMGetPlayerFollowsThePlayerItself()
    {
        Cinemachine.CinemachineVirtualCamera vcam = null;
        World.LoadRoom(() => vcam = Scenes.VirtualCamera(-20f, 14f, 60f, 16f, true));
        // This camera follows the player's own transform, while World.Camera follows its
        // CameraPoint child.
        Assert.Same(World.Player.transform, vcam.Follow);
        Assert.Same(World.Player.transform.Find("CameraPoint"), World.Camera.Follow);
        World.Teleport(12f);
        Step(2);
        Assert.Equal(12f, vcam.transform.position.x, 3);
    }

    [Fact]
    public void TheEndingFadesShowsToBeContinuedAndLoadsItsRoomAfresh()
    {
        World.LoadRoom(() => World.Zone<Ending>(5f, 1f, ("_roomId", "Room000"), ("_toBeContinuedSound", "event:/UI/ToBeContinued")));
        GameObject player = World.Player;
        // The text is the third child of the MessageUI object and is found only by index.
        GameObject text = GameObject.FindGameObjectWithTag("MessageUI").transform.GetChild(2).gameObject;
        World.Teleport(5.5f);
        // After entering the ending the text is still hidden at 170 frames and shows within 20
        // more, with its sound played once.
        Step(170);
        Assert.False(text.activeSelf);
        Step(20);
        Assert.True(text.activeSelf);
        Assert.Equal(1, World.OneShots("event:/UI/ToBeContinued"));
        Assert.Equal(World.Room, SceneManager.GetActiveScene().name);

        // 180 frames later Room000 loads afresh; the old player is destroyed, so the comparison
        // with null holds, and a single new player stands at x 0.
        Step(180);
        Assert.Equal("Room000", SceneManager.GetActiveScene().name);
        Assert.True(player == null);
        Assert.Single(GameObject.FindGameObjectsWithTag("Player"));
        Assert.Equal(0f, World.X);
        Assert.Single(GameObject.FindGameObjectsWithTag("LevelLoader"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheEndOfRoom000RaisesTheCameraOutOfTheRoomThenLoadsTheNextRoomAfresh()
    {
        World.LoadRoom(() => World.Zone<EndScreenRoom000>(5f, 1f, ("_cineMachine", World.Camera.gameObject),
            ("_cameraPoint", World.BuiltPlayer.transform.Find("CameraPoint").gameObject), ("_cameraTriggerHeight", 3f),
            ("_roomId", Scenes.Room001), ("_blendScreen", World.Loader.BlendScreen)));
        GameObject player = World.Player;
        var confiner = World.Camera.GetComponent<Cinemachine.CinemachineConfiner>();
        World.Teleport(5.5f);
        // At 8 frames the confiner still has its shape; by 24 it is cleared, so the camera may
        // leave the room's bounds.
        Step(8);
        Assert.NotNull(confiner.m_BoundingShape2D);
        Step(16);
        Assert.Null(confiner.m_BoundingShape2D);
        // The CameraPoint has risen to between 1 and 3, and the main camera follows it to three
        // decimals.
        float pointY = player.transform.Find("CameraPoint").position.y;
        Assert.True(pointY > 1f && pointY < 3f, "y=" + pointY);
        Assert.Equal(pointY, Camera.main.transform.position.y, 3);

        // Within 50 more frames Room001 loads with a new player at its entrance.
        Step(50);
        Assert.Equal(Scenes.Room001, SceneManager.GetActiveScene().name);
        Assert.True(player == null);
        Assert.Single(GameObject.FindGameObjectsWithTag("Player"));
        Assert.Equal(Scenes.Room001Entrance.x, World.X);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheOverlayStartsHiddenWhenSetSoAndAFadeCallsEachCallbackOnce()
    {
        // Sets _initialVisible to false on the loader's blend screen inside the build, before the
        // room starts.
        World.LoadRoom(() => Serialized.Set(World.Loader.BlendScreen, "_initialVisible", false));
        ScreenBlending blending = World.Loader.BlendScreen;
        SpriteRenderer overlay = blending.GetComponent<SpriteRenderer>();
        float highest = 0f;
        // Tracks the highest alpha over 60 frames; 0 means the overlay never showed at all.
        for (int i = 0; i < 60; i++)
        {
            Step();
            highest = Mathf.Max(highest, overlay.color.a);
        }
        Assert.Equal(0f, highest);

        // No frame of this fade-out falls in its last hundredth.
        blending.FadingTime = 0.49f;
        var calls = new List<int>();
        // Each of the three callbacks must run exactly once and in order, and the overlay must end
        // clear.
        blending.StartBlending(() => calls.Add(1), () => calls.Add(2), () => calls.Add(3));
        Step(120);
        Assert.Equal(new[] { 1, 2, 3 }, calls);
        Assert.Equal(0f, overlay.color.a);
    }

    [Fact]
    public void TheTorchFlickersTheBackdropLagsBehindTheCameraAndTheBirdPecksOnItsInterval()
    {
        Load("Room000");
        var light = GameObject.Find("Torch").GetComponent<UnityEngine.Experimental.Rendering.Universal.Light2D>();
        Animator bird = GameObject.Find("Bird").GetComponent<Animator>();
        // Records the lowest and highest intensity over 400 frames; the ranges asserted are 0.58
        // to 0.6 and 1.2 to 1.22.
        float low = light.intensity, high = light.intensity;
        int pecks = 0;
        for (int i = 0; i < 400; i++)
        {
            Step();
            low = Mathf.Min(low, light.intensity);
            high = Mathf.Max(high, light.intensity);
            // Counts only frames near the start of a Peck, normalized time under 0.05.
            if (bird.CurrentStateName == "Peck" && bird.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.05f) pecks++;
        }
        Assert.InRange(high, 1.2f, 1.22f);
        Assert.InRange(low, 0.58f, 0.6f);
        Assert.True(pecks >= 2, "pecks=" + pecks);

        World.Teleport(20f);
        Step(2);
        Assert.Equal(20f, Camera.main.transform.position.x, 3);
        // With the camera at x 20, the backdrop is at x 10 and y 5.
        Assert.Equal(10f, GameObject.Find("Backdrop").transform.position.x, 3);
        Assert.Equal(5f, GameObject.Find("Backdrop").transform.position.y, 3);
    }

    [Fact]
    public void AZonePutsOutTheLightAndEffectsEndWithTheirAnimation()
    {
        GameObject light = null;
        World.LoadRoom(() =>
        {
            light = Scenes.Make("Light");
            World.Zone<TabeaLightDeactivator>(8f, 1f, ("LightObject", light));
            GameObject dust = Scenes.Make("Dust");
            Animator anim = dust.AddComponent<Animator>();
            // Poof lasts 0.5 s and fires PlaySound with 1 at 0.1 s; index 1 of the sounds list is
            // the Poof event, with an empty entry at 0.
            anim.SetDefaultState("Poof").SetStateLength("Poof", 0.5f).AddEvent("Poof", 0.1f, "PlaySound", 1);
            Scenes.Add<DestroyAfterAnimation>(dust, ("Anim", anim), ("AnimationName", "Poof"));
            Scenes.Add<SoundEventHelper>(dust, ("_sounds", new List<string> { "", "event:/Effects/Poof" }));
        });
        Step(20);
        // After 20 frames the sound has played once and the object is still there; by 40 frames
        // DestroyAfterAnimation has removed it.
        Assert.NotNull(GameObject.Find("Dust"));
        Assert.Equal(1, World.OneShots("event:/Effects/Poof"));
        Step(20);
        Assert.Null(GameObject.Find("Dust"));

        World.Teleport(5f);
        Step(2);
        Assert.True(light.activeSelf);
        World.Teleport(8.5f);
        Step(2);
        Assert.False(light.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AnExitWithoutAnEntryIndexDoesNothingAndAnUnmatchedIndexLeavesThePlayerWhereItCameIn()
    {
        World.LoadRoom(() =>
        {
            // An index of -1: teleporting onto this exit neither changes the room nor starts a
            // fade.
            Scenes.ExitTo(Scenes.Room001, -1, 5f);
            // Index 1 has no matching entrance in Room001, so the player keeps the x of 10 it had
            // when it took the exit.
            Scenes.ExitTo(Scenes.Room001, 1, 10f);
        });
        SpriteRenderer blender = World.Loader.BlendScreen.GetComponent<SpriteRenderer>();
        Step(60);
        World.Teleport(5f);
        Step(60);
        Assert.Equal(World.Room, SceneManager.GetActiveScene().name);
        Assert.Equal(0f, blender.color.a);

        World.Teleport(10f);
        Step(40);
        Assert.Equal(Scenes.Room001, SceneManager.GetActiveScene().name);
        Step(60);
        Assert.Equal(10f, World.X, 2);
        Assert.Equal(0f, blender.color.a);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AChestOpensOnceTurnsItsMapSymbolAndStaysOpenWhenTheRoomLoadsAgain()
    {
        Load("Room000");
        Assert.True(World.Tile("R0_West").transform.Find("ChestClosed").gameObject.activeSelf);
        World.Teleport(Scenes.Room000Chest.x + 1f);
        Step(2);
        // Pressed twice, 10 frames apart, the chest still gives one heart and one open sound.
        PressUp();
        Step(10);
        PressUp();
        Step(10);
        Assert.Single(Object.FindObjectsOfType<Heart>());
        Assert.Equal(1, World.OneShots("event:/Environment/Chest_Open"));
        Assert.False(World.Tile("R0_West").transform.Find("ChestClosed").gameObject.activeSelf);
        Assert.True(World.Tile("R0_West").transform.Find("ChestOpened").gameObject.activeSelf);

        Load("Room000");
        Assert.Equal("Open", GameObject.Find("TreasureChest").GetComponent<Animator>().CurrentStateName);
        World.Teleport(Scenes.Room000Chest.x + 1f);
        Step(2);
        PressUp();
        // Calling Trigger directly on the reloaded, already open chest must spawn no heart either.
        GameObject.Find("TreasureChest").GetComponent<TreasureChest>().Trigger("");
        Step(10);
        Assert.Empty(Object.FindObjectsOfType<Heart>());
        Assert.Equal(1, World.OneShots("event:/Environment/Chest_Open"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ACountingLeverOpensItsDoorOnlyAtItsValue()
    {
        World.LoadRoom(() =>
        {
            GameObject door = Scenes.Door("Door", 5f, 3f);
            // With a value to reach of 2, the first increment leaves the door at 0 and the second
            // raises it to about 3.
            Scenes.Add<OpenDoorLever>(door, ("_leverId", "Counting"), ("_endPos", new Vector2(5.5f, 3f)), ("_speed", 6f),
                ("_direction", "Up"), ("_valueToReach", 2));
            Scenes.Switch(2f, "increment", door);
        });
        Transform door = GameObject.Find("Door").transform;
        World.Teleport(2f);
        Step(2);
        PressUp();
        Step(40);
        Assert.Equal(0f, door.position.y);
        Step(30);
        PressUp();
        Step(40);
        Assert.InRange(door.position.y, 3f, 3.1f);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheAudioManagerPlaysOneTrackPerTagAndLeavesTheTagToSetMusicTag()
    {
        World.LoadRoom();
        AudioManager audio = Object.FindObjectOfType<AudioManager>();
        Assert.True(World.Playing("event:/Music/Forest"));
        // Setting the tag that is already playing does not start its track again: it has still
        // been played once.
        audio.SetMusicTag(MusicTag.Forest);
        Assert.Equal(1, FMODUnity.RuntimeManager.Played.Count(p => p.Path == "event:/Music/Forest"));

        audio.SetMusicTag(MusicTag.Atmo);
        Assert.False(World.Playing("event:/Music/Forest"));
        Assert.True(World.Playing("event:/Music/Wind"));
        Assert.True(World.Playing("event:/Music/Fire"));
        // StartMusic with false plays Torch without changing CurrentMusicTag.
        audio.StartMusic(MusicTag.Torch, false);
        Assert.Equal(MusicTag.Atmo, audio.CurrentMusicTag);

        audio.SetMusicTag(MusicTag.Boss);
        Assert.False(World.Playing("event:/Music/Wind"));
        Assert.False(World.Playing("event:/Music/Fire"));
        Assert.True(World.Playing("event:/Music/Boss"));
        // Torch keeps playing through the tag change.
        Assert.True(World.Playing("event:/Music/Torch"));

        // The first StopCurrentMusic stops only the tag's track and resets the tag to None; the
        // second, with no tag left, stops the Torch track.
        audio.StopCurrentMusic();
        Assert.False(World.Playing("event:/Music/Boss"));
        Assert.True(World.Playing("event:/Music/Torch"));
        Assert.Equal(MusicTag.None, audio.CurrentMusicTag);
        audio.StopCurrentMusic();
        Assert.False(World.Playing("event:/Music/Torch"));

        // The volume reaches the Music bus on the next frame; the Master bus is expected at 0.9,
        // which this test never sets.
        audio.MusicVolume = 0.4f;
        Step();
        Assert.Equal(0.4f, FMODUnity.RuntimeManager.BusVolumes["bus:/Master/Music"]);
        Assert.Equal(0.9f, FMODUnity.RuntimeManager.BusVolumes["bus:/Master"]);
    }
}
