/*
 * Checks saving at a savepoint and restoring with Continue: hit points, flux, allowed states, map
 * tiles, chest symbols and serialized world objects. Each test either plays to a savepoint through
 * SaveAt or writes a GameProgress straight to DataPath with Menus.WriteSave, then calls Continue
 * and inspects the restored room. The save file under DataPath is shared by all of these: SaveAt
 * writes it, Menus.ReadSave reads it back and Continue loads from it, so any write a test relies
 * on has to come before Continue.
 */
using System.Collections.Generic;
using Cinemachine;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SaveTests : MenuTest
{
    /// <summary>
    /// Looked up on each access, so it follows whichever player object exists after Continue
    /// reloads the scene.
    /// </summary>
    private static EntityController Entity => Player.GetComponent<EntityController>();

    /// <summary>Walks right until the player stands at x, then presses up.</summary>
    private static void SaveAt(float x)
    {
        // Holds right one step at a time until x is reached, at most 600 times; the 30 frames
        // after let the player come to rest on the savepoint before up is pressed.
        for (int i = 0; i < 600 && Player.transform.position.x < x; i++)
        {
            Hold("MoveHorizontal=1");
        }
        Step(30);
        Press("MoveVertical=1");
    }

    [Fact]
    public void ASavepointHealsAndWritesTheSaveThatContinueReads()
    {
        StartNewGame();
        // Four heart pieces make a whole heart and raise max hp to 6; health 2 and flux 40 are
        // what the savepoint must heal and clear.
        Entity.ReceiveHeartPiece(4);
        Entity.Stats.Health = 2;
        Entity.ReceiveFlux(40);

        SaveAt(Scenes.Room000Savepoint.x);
        Assert.Equal((6, 6), (Entity.GetCurrentHp(), Entity.GetMaxHp()));
        // Saving heals to 6 of 6 and leaves flux at 0.
        Assert.Equal(0, Entity.Stats.Flux);
        GameProgress save = Menus.ReadSave(DataPath);
        Assert.Equal(("Room000", 6, 6), (save.RoomId, save.PlayerHealth, save.PlayerMaxHealth));

        Continue();
        Assert.Equal("Room000", SceneManager.GetActiveScene().name);
        Assert.Equal((6, 6), (Entity.GetCurrentHp(), Entity.GetMaxHp()));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ContinuePutsTheSavedStatsStatesAndMapTilesBackOnThePlayer()
    {
        // The room must be registered before the save names it, since Continue loads the room it
        // names.
        Menus.RegisterRoom();
        Menus.WriteSave(DataPath, new GameProgress
        {
            RoomId = Menus.Room, PlayerHealth = 3, PlayerMaxHealth = 7, PlayerFlux = 40, PlayerMaxFlux = 100,
            PlayerDamage = 2, SkillNames = new List<string> { "NormalAttack" },
            States = new List<StateType> { StateType.Idle, StateType.Move, StateType.Fall, StateType.Land },
            DiscoveredMapTiles = new Dictionary<string, float> { { "R1_Hall", 0f } },
        });
        Continue();

        Assert.Equal(Menus.Room, SceneManager.GetActiveScene().name);
        Assert.Equal((3, 7, 40), (Entity.GetCurrentHp(), Entity.GetMaxHp(), Entity.Stats.Flux));
        // The listed tile's mask is enabled and an unlisted tile's mask stays off.
        Assert.True(GameObject.Find("R1_Hall").GetComponent<SpriteMask>().enabled);
        Assert.False(GameObject.Find("R1_Vault").GetComponent<SpriteMask>().enabled);
        // Jumping was not saved as an allowed state.
        Hold("Jump", 10);
        // Holding jump for 10 frames leaves y at 0, so after Continue the player can only enter
        // the saved states.
        Assert.Equal(0f, Player.transform.position.y, 2);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void OpenedChestsHideTheirSymbolAndUncollectedItemsKeepTheirs()
    {
        Menus.RegisterRoom();
        Menus.WriteSave(DataPath, new GameProgress
        {
            RoomId = Menus.Room, PlayerHealth = 5, PlayerMaxHealth = 5,
            DiscoveredMapTiles = new Dictionary<string, float> { { "R0_West", 0f }, { "R1_Vault", 0f } },
            TresureChests = new Dictionary<string, bool> { { "R0_West", true } },
            Collectibles = new Dictionary<string, bool> { { "R1_Vault_heartPiece", false }, { "R0_West_key", true } },
        });
        Continue();

        // R0_West has its chest opened, so its opened symbol shows; R1_Vault has only an
        // uncollected item, so its closed symbol shows.
        Assert.Equal((false, true), Symbols("R0_West"));
        Assert.Equal((true, false), Symbols("R1_Vault"));

        // A tile with two collected items shows the opened symbol all the same.
        Transform east = GameObject.Find("R0_East").transform;
        // Gives R0_East both symbols by hand, closed showing and opened hidden, then loads it with
        // two collected item keys that share the R0_East_ prefix and no chest entry.
        Scenes.Make("ChestClosed", east, "ItemSymbol");
        Scenes.Make("ChestOpened", east, "ItemSymbol").SetActive(false);
        MapManager.Instance.LoadDiscoveredMapTiles(new Dictionary<string, float> { { "R0_East", 0f } },
            new Dictionary<string, bool>(), new Dictionary<string, bool> { { "R0_East_a", true }, { "R0_East_b", true } });
        Assert.Equal((false, true), Symbols("R0_East"));
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>Whether the closed- and the opened-chest symbol of a map tile show.</summary>
    private static (bool closed, bool opened) Symbols(string tile)
    {
        Transform mask = GameObject.Find(tile).transform;
        // Transform.Find with a plain name searches direct children only, so the symbols must sit
        // right under the tile.
        return (mask.Find("ChestClosed").gameObject.activeSelf, mask.Find("ChestOpened").gameObject.activeSelf);
    }

    [Fact]
    public void SavedObjectsComeBackAsSaved()
    {
        var objects = new Dictionary<string, GameObject>();
        // Makes a GameObject with a SimpleObjectSerialization of the given id and type and records
        // it in objects under that id.
        GameObject Saved(string id, SerializationType type)
        {
            GameObject go = Scenes.Make(id);
            Scenes.Add<SimpleObjectSerialization>(go, ("_id", id), ("_serializationType", type));
            return objects[id] = go;
        }
        ParticleSystem particles = null;
        CinemachineBasicMultiChannelPerlin noise = null;
        Menus.RegisterRoom(() =>
        {
            Saved("chest1", SerializationType.TresureChests);
            Saved("chest2", SerializationType.TresureChests);
            Saved("lever1", SerializationType.Levers);
            Saved("item1", SerializationType.Collectibles);
            Saved("trigger1", SerializationType.Triggers);
            Saved("rock1", SerializationType.EnvironmentObjects);
            Saved("boss1", SerializationType.Boss);
            Saved("npc1", SerializationType.Npc);
            // zone1 uses TriggerSerialization instead; the two bridges are ConditionalActivators
            // keyed to lever1, which the save marks true, and lever2, which it never mentions.
            Scenes.Add<TriggerSerialization>(objects["zone1"] = Scenes.Make("zone1"), ("_triggerId", "zone1"), ("_shouldSerialize", true));
            Scenes.Add<ConditionalActivator>(objects["bridge1"] = Scenes.Make("bridge1"), ("_leverPreconditionId", "lever1"));
            Scenes.Add<ConditionalActivator>(objects["bridge2"] = Scenes.Make("bridge2"), ("_leverPreconditionId", "lever2"));

            GameObject cam = Scenes.Make("ShakingCamera");
            noise = Scenes.Make("Noise", cam.transform).AddComponent<CinemachineBasicMultiChannelPerlin>();
            ShakeCam shake = Scenes.Add<ShakeCam>(cam, ("_camToRumble", cam.AddComponent<CinemachineVirtualCamera>()));
            particles = Scenes.Make("Dust").AddComponent<ParticleSystem>();
            // The collapse waits on rock1; once it is set, the dust particles are expected to play
            // and the camera noise to reach gain 5.
            Scenes.Add<SerializeParticles>(Scenes.Make("Collapse"), ("_conditionId", "rock1"), ("_id", "collapse1"),
                ("_particleSystem", new[] { particles }), ("_camHandle", shake));
            Scenes.Savepoint(new Vector2(4f, 0f), Menus.Room);
        });
        Menus.WriteSave(DataPath, new GameProgress
        {
            RoomId = Menus.Room, PlayerHealth = 5, PlayerMaxHealth = 5,
            TresureChests = new Dictionary<string, bool> { { "chest1", true }, { "chest2", false } },
            Levers = new Dictionary<string, bool> { { "lever1", true } },
            Collectibles = new Dictionary<string, bool> { { "item1", true } },
            Triggers = new Dictionary<string, bool> { { "trigger1", true }, { "zone1", true } },
            EnvironmentObjects = new Dictionary<string, bool> { { "rock1", true } },
            BossEnemies = new Dictionary<string, bool> { { "boss1", true } },
            Npcs = new Dictionary<string, bool> { { "npc1", true } },
        });
        Continue();

        // Every id saved as true is expected inactive after Continue, and so is bridge2, whose
        // lever is absent from the save; chest2, saved false, stays active.
        foreach (string id in new[] { "chest1", "lever1", "item1", "trigger1", "rock1", "boss1", "npc1", "zone1", "bridge2" })
        {
            Assert.False(objects[id].activeSelf, id);
        }
        Assert.True(objects["chest2"].activeSelf);
        // An NPC id missing from the save reads as false.
        Assert.False(Serializer.Instance.GetNpcState("npc2"));
        Assert.True(objects["bridge1"].activeSelf);
        Assert.True(particles.isPlaying);
        Assert.Equal(5f, noise.m_AmplitudeGain);

        // The collapse is recorded, so the next save holds it and it does not play again.
        SaveAt(4f);
        Assert.True(Menus.ReadSave(DataPath).EnvironmentObjects["collapse1"]);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void APassedTriggerIsSavedAndGoneAfterTheNextContinue()
    {
        GameObject zone = null;
        Menus.RegisterRoom(() =>
        {
            zone = Scenes.Make("Zone");
            zone.transform.position = new Vector3(2f, 1f, 0f);
            BoxCollider2D box = zone.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(1f, 2f);
            Scenes.Add<TriggerSerialization>(zone, ("_triggerId", "zone1"), ("_shouldSerialize", true));
            Scenes.Savepoint(new Vector2(5f, 0f), Menus.Room);
        });
        // Loads the room directly rather than by Continue, so the trigger is active on this first
        // pass.
        SceneManager.LoadScene(Menus.Room);
        Step(5);
        // Walking from the start to the savepoint at x 5 crosses the zone at x 2, which records
        // zone1 before the save is written.
        SaveAt(5f);
        Assert.True(Menus.ReadSave(DataPath).Triggers["zone1"]);
        // Passing the zone does not disable it in this session; only the next Continue does.
        Assert.True(zone.activeSelf);

        Continue();
        Assert.False(zone.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }
}
