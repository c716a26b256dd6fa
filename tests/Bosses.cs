// Builders for the two boss fights, as the boss prefabs and their rooms would hold them: the Minotaurus with its
// cutscene and wake trigger, the Golem with its fists, activator, arena switch, traps and boss bar, and the prefab
// assets their skills instantiate (kept under an inactive "Prefabs" object, so they never run themselves).
// Call them inside Engine.Build; tests tune the serialized fields afterwards, before the first frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Cinemachine;
using StandIn;
using TMPro;
using UnityEngine;

public static class Bosses
{
    public const string BossMusic = "event:/Music/Boss";

    private static readonly StateType[] WalkerStates =
    {
        StateType.Idle, StateType.Move, StateType.Fall, StateType.Attack, StateType.Skill, StateType.Death
    };

    private static readonly StateType[] FistStates =
    {
        StateType.Idle, StateType.Move, StateType.Attack, StateType.Skill, StateType.Death
    };

    /// <summary>The Minotaurus room's pieces the tests look at.</summary>
    public sealed class MinotaurusFight
    {
        public GameObject Player;
        public GameObject Trigger;
        public AwakeMinotaurus Cutscene;
        public Minotaurus Boss;
        public EntityController BossEntity;
        public GameObject RoomCenter;
    }

    /// <summary>The Golem room's pieces the tests look at.</summary>
    public sealed class GolemFight
    {
        public GameObject Player;
        public GameObject Prefabs;
        public GameObject EnemyContainer;
        public ShakeCam Shake;
        public CinemachineBasicMultiChannelPerlin Noise;
        public Transform LeftBound;
        public Transform RightBound;
        public GameObject FistPrefab;
        public GameObject SpawnHandPrefab;
        public GameObject RockPrefab;
        public GameObject ShockwavePrefab;
        public Golem Golem;
        public GolemFist FistRight;
        public GolemFist FistLeft;
        public TimedDeactivator Shelter;
        public ThrowStuff Trap;
        public GolemActivator Activator;
        public GolemToArena ToArena;
        public Golem ArenaGolem;
        public GameObject Platforms;
        public GameObject Stones;
    }

    // ---------------------------------------------------------------- shared pieces

    /// <summary>The music player, tagged as the scripts look it up; only the boss and area tracks are set.</summary>
    private static AudioManager Audio()
    {
        GameObject go = Scenes.Make("AudioManager", null, "AudioManager");
        return Scenes.Add<AudioManager>(go, ("_bossMusicPath", BossMusic), ("_forestMusicPath", "event:/Music/Forest"));
    }

    /// <summary>The virtual camera with its noise module and the ShakeCam that drives it.</summary>
    private static ShakeCam CameraShake(out CinemachineBasicMultiChannelPerlin noise)
    {
        GameObject cam = Scenes.Make("VirtualCamera");
        CinemachineVirtualCamera virtualCamera = cam.AddComponent<CinemachineVirtualCamera>();
        noise = Scenes.Make("Noise", cam.transform).AddComponent<CinemachineBasicMultiChannelPerlin>();
        return Scenes.Add<ShakeCam>(cam, ("_camToRumble", virtualCamera));
    }

    /// <summary>Objects kept as prefab assets: their holder is inactive, an instance of one is active.</summary>
    private static GameObject PrefabHolder()
    {
        GameObject holder = Scenes.Make("Prefabs");
        holder.SetActive(false);
        return holder;
    }

    private static ParticleSystem Particles(Transform parent, string name)
    {
        return Scenes.Make(name, parent).AddComponent<ParticleSystem>();
    }

    private static BoxCollider2D Box(GameObject go, Vector2 offset, Vector2 size, bool trigger = true)
    {
        BoxCollider2D box = go.AddComponent<BoxCollider2D>();
        box.isTrigger = trigger;
        box.offset = offset;
        box.size = size;
        return box;
    }

    private static Transform Point(Transform parent, string name, float x, float y)
    {
        Transform point = Scenes.Make(name, parent).transform;
        point.localPosition = new Vector3(x, y, 0f);
        return point;
    }

    /// <summary>A short push away from the attacker along the ground.</summary>
    private static ForceOverTime Push(float x)
    {
        return new ForceOverTime { InitialVelocity = new Vector2(x, 0f), Duration = 0.2f, VelocityFunction = ForceFunction.Linear };
    }

    /// <summary>
    /// An enemy entity as its prefab holds it: body, physics and stats on the root, an Animator child with the
    /// event relay, a SkillSet child. Position is the feet (walkers) or the centre (flyers).
    /// </summary>
    private static EntityController Entity(string name, Transform parent, Vector2 position, Vector2 size, int health,
        bool flying, StateType[] states)
    {
        GameObject root = Scenes.Make(name, parent);
        root.layer = LayerMask.NameToLayer("Entity");
        root.transform.position = position;
        root.AddComponent<Rigidbody2D>();
        BoxCollider2D box = Box(root, new Vector2(0f, flying ? 0f : size.y / 2f), size, false);
        Scenes.Add<EntityStats>(root, ("Health", health), ("MaxHealth", health),
            ("AllowedStateTypes", new List<StateType>(states)));
        Scenes.Add<UnityPhysics>(root, ("_boxCollider", box),
            ("_affectedLayers", (LayerMask)LayerMask.GetMask("Terrain", "PassThroughBottom")), ("_rayLength", 0.3f),
            ("_isFlying", flying));

        GameObject body = Scenes.Make("Body", root.transform);
        Animator anim = body.AddComponent<Animator>();
        anim.SetDefaultState("Idle").SetStateLoop("Idle").SetStateLoop("Move").SetStateLoop("Fall")
            .SetStateLength("Death", 0.5f);
        GameObject skills = Scenes.Make("Skills", root.transform);
        SkillSet skillSet = Scenes.Add<SkillSet>(skills);
        EntityController controller = Scenes.Add<EntityController>(root, ("_unitFaction", UnitFaction.Enemy),
            ("_animator", anim), ("_skillSet", skillSet));
        skillSet.Controller = controller;
        skillSet.SkillContainer = skills;
        Scenes.Add<EventHelper>(body, ("_entityController", controller));
        return controller;
    }

    /// <summary>A learned skill on its own child of the owner's SkillSet, named after its class (its clip's name).</summary>
    private static T Skill<T>(EntityController owner, int damage, float cooldown, params (string field, object value)[] fields)
        where T : Skill
    {
        GameObject go = Scenes.Make(typeof(T).Name, owner.SkillSet.transform);
        T skill = Scenes.Add<T>(go, ("_skillName", typeof(T).Name), ("_skillType", SkillType.Attack), ("Damage", damage),
            ("Cooldown", cooldown));
        skill.EntityController = owner;
        skill.SkillSet = owner.SkillSet;
        foreach ((string field, object value) in fields) Serialized.Set(skill, field, value);
        return skill;
    }

    /// <summary>The ground wave the shockwave skills send (EarthShockwave prefab).</summary>
    private static GameObject ShockwavePrefab(GameObject prefabs)
    {
        GameObject wave = Scenes.Make("EarthShockwave", prefabs.transform);
        Scenes.Add<EarthShockwave>(wave, ("_collider", Box(wave, new Vector2(0f, 0.5f), new Vector2(1f, 1f))), ("_speed", 8f));
        return wave;
    }

    /// <summary>A projectile prefab (rock or falling debris); speed 0 with gravity drops it.</summary>
    private static GameObject BulletPrefab(GameObject prefabs, string name, float speed, float gravity)
    {
        GameObject bullet = Scenes.Make(name, prefabs.transform);
        bullet.AddComponent<SpriteRenderer>();
        Scenes.Add<Bullet>(bullet, ("_collider", Box(bullet, Vector2.zero, new Vector2(0.6f, 0.6f))), ("_speed", speed),
            ("_gravity", gravity));
        return bullet;
    }

    // ---------------------------------------------------------------- the Minotaurus

    /// <summary>
    /// The Minotaurus room: ground, the player at playerX, the music player and camera, the boss at bossX
    /// (facing right) with its room centre marker under it. With awake false the boss waits inactive behind its
    /// cutscene and the wake trigger stands at triggerX.
    /// </summary>
    public static MinotaurusFight MinotaurusRoom(float playerX, float bossX, bool awake, float triggerX = 2f)
    {
        var fight = new MinotaurusFight();
        Scenes.Ground(-40f, 0f, 80f, 2f);
        fight.Player = Scenes.Player(new Vector2(playerX, 0f));
        Audio();
        ShakeCam shake = CameraShake(out _);
        GameObject prefabs = PrefabHolder();
        fight.RoomCenter = Scenes.Make("RoomCenter");
        fight.RoomCenter.transform.position = new Vector3(bossX, 0f, 0f);
        fight.Boss = Minotaurus(new Vector2(bossX, 0f), fight.RoomCenter, shake, ShockwavePrefab(prefabs));
        fight.BossEntity = fight.Boss.GetComponent<EntityController>();
        if (awake) return fight;

        fight.Boss.gameObject.SetActive(false);
        GameObject cutscene = Scenes.Make("MinotaurusCutscene");
        cutscene.transform.position = new Vector3(bossX, 0f, 0f);
        Animator anim = cutscene.AddComponent<Animator>();
        anim.SetStateLength("Awake", 1f).AddEvent("Awake", 0.5f, "Trigger", "playSound").SetStateLength("BreakFree", 1f);
        fight.Cutscene = Scenes.Add<AwakeMinotaurus>(cutscene, ("_anim", anim),
            ("_spriteRenderer", cutscene.AddComponent<SpriteRenderer>()), ("_minotaurusToActivate", fight.Boss.gameObject),
            ("_particleEffects", new List<ParticleSystem> { Particles(cutscene.transform, "ChainDust") }),
            ("_awakesound", "event:/Boss/MinotaurusAwake"));

        fight.Trigger = Scenes.Make("MinotaurusAwakeTrigger");
        fight.Trigger.transform.position = new Vector3(triggerX, 0f, 0f);
        Box(fight.Trigger, new Vector2(0f, 2f), new Vector2(2f, 4f));
        Scenes.Add<AwakeEntity>(fight.Trigger, ("_bossId", "Minotaurus"), ("_serializationType", SerializationType.Boss),
            ("_triggerableObjects", new List<GameObject> { cutscene }), ("_triggerMessage", "awake"));
        return fight;
    }

    /// <summary>The Minotaurus prefab: a heavy walker with NormalAttack, Shockwave, SideSlash, Chomp and ChargeAttack.</summary>
    private static Minotaurus Minotaurus(Vector2 position, GameObject roomCenter, ShakeCam shake, GameObject wavePrefab)
    {
        EntityController boss = Entity("Minotaurus", null, position, new Vector2(3f, 3f), 20, false, WalkerStates);
        GameObject root = boss.gameObject;

        Hitbox(Skill<NormalAttack>(boss, 1, 0.5f, ("_enemyKnockback", new List<ForceOverTime> { Push(4f) })),
            new Vector2(1.5f, 1.5f), new Vector2(2.5f, 2f));
        Shockwave shockwave = Skill<Shockwave>(boss, 1, 1f, ("_camHandle", shake), ("_shockwavePrefab", wavePrefab),
            ("_shockwaveSound", "event:/Boss/MinotaurusShockwave"));
        Hitbox(shockwave, new Vector2(1.5f, 0.5f), new Vector2(2.5f, 1f));
        Serialized.Set(shockwave, "_shockwaveSpawnMarker", Point(shockwave.transform, "SpawnMarker", 2.5f, 0f).gameObject);
        Hitbox(Skill<SideSlash>(boss, 1, 0.5f, ("_enemyKnockback", new List<ForceOverTime> { Push(5f) })),
            new Vector2(1.5f, 1f), new Vector2(3f, 2f));
        Hitbox(Skill<Chomp>(boss, 1, 0.5f, ("_enemyKnockback", new List<ForceOverTime> { Push(6f) })),
            new Vector2(1.8f, 1.5f), new Vector2(2f, 1.5f));
        Hitbox(Skill<ChargeAttack>(boss, 2, 1f, ("_enemyKnockback", new List<ForceOverTime> { Push(8f) })),
            new Vector2(1.8f, 1f), new Vector2(1.5f, 1.5f));

        boss.Anim.SetStateLength("Death", 1f)
            .SetStateLength("NormalAttack", 0.8f).AddEvent("NormalAttack", 0.4f, "ExecuteSkill")
            .SetStateLength("Shockwave", 1.2f).AddEvent("Shockwave", 0.6f, "ExecuteSkill")
            .AddEvent("Shockwave", 0.6f, "MessageToSkill", "spawnShockwave").AddEvent("Shockwave", 0.6f, "MessageToSkill", "playSound")
            .SetStateLength("SideSlash", 0.8f).AddEvent("SideSlash", 0.45f, "ExecuteSkill")
            .SetStateLength("Chomp", 0.6f).AddEvent("Chomp", 0.3f, "ExecuteSkill")
            .SetStateLength("ChargeAttack", 1.5f);

        return Scenes.Add<Minotaurus>(root, ("_collider", root.GetComponent<BoxCollider2D>()), ("_entityController", boss),
            ("_roomCenterMarker", roomCenter));
    }

    // ---------------------------------------------------------------- the Golem

    /// <summary>
    /// The Golem room: ground, the player at playerX, camera, level bounds at ±12, the enemy container, the
    /// prefabs (fist, spawn effect, rock, shockwave) and the awake Golem at x 0 facing right with both fists at
    /// its shoulders. Add the activator, arena, traps and bar with the builders below.
    /// </summary>
    public static GolemFight GolemRoom(float playerX, int golemHealth = 40, bool withGolem = true)
    {
        var fight = new GolemFight();
        Scenes.Ground(-30f, 0f, 60f, 2f);
        fight.Player = Scenes.Player(new Vector2(playerX, 0f));
        Audio();
        fight.Shake = CameraShake(out fight.Noise);
        fight.LeftBound = Point(null, "LeftLevelBound", -12f, 0f);
        fight.RightBound = Point(null, "RightLevelBound", 12f, 0f);
        fight.EnemyContainer = Scenes.Make("EnemyContainer", null, "EnemyContainer");

        fight.Prefabs = PrefabHolder();
        fight.RockPrefab = BulletPrefab(fight.Prefabs, "Rock", 10f, 0f);
        fight.ShockwavePrefab = ShockwavePrefab(fight.Prefabs);
        fight.SpawnHandPrefab = SpawnHandPrefab(fight.Prefabs);
        fight.FistPrefab = Fist("GolemFist", fight.Prefabs.transform, Vector2.zero, fight, false).gameObject;

        if (!withGolem) return fight;
        fight.Golem = Golem("Golem", new Vector2(0f, 0f), golemHealth, fight, true);
        fight.FistRight = (GolemFist)Serialized.Get(fight.Golem, "_fistRight");
        fight.FistLeft = (GolemFist)Serialized.Get(fight.Golem, "_fistLeft");
        return fight;
    }

    /// <summary>
    /// The Golem prefab: a slow walker whose floating body (Hover) and stone feet follow it; its fists are separate
    /// entities (placed at its shoulders, or spawned when fistsAtStart is false). Body skills: MultipleShockwaves,
    /// FireMultipleShockwave, ThrowRocks and the two mode switches. Below half health it turns to fire mode.
    /// </summary>
    private static Golem Golem(string name, Vector2 position, int health, GolemFight fight, bool fistsAtStart)
    {
        EntityController golem = Entity(name, fight.EnemyContainer.transform, position, new Vector2(3f, 5f), health, false,
            WalkerStates);
        GameObject root = golem.gameObject;
        Transform t = root.transform;
        Serialized.Set(golem.OurUnityPhysics, "_maxMovementVelocity", 2f);

        Transform frontShoulder = Point(t, "FrontShoulder", 2.5f, 3.5f);
        Transform backShoulder = Point(t, "BackShoulder", -2.5f, 4f);
        GolemFist right = null, left = null;
        if (fistsAtStart)
        {
            right = Fist(name + "FistRight", fight.EnemyContainer.transform, frontShoulder.position, fight, true);
            left = Fist(name + "FistLeft", fight.EnemyContainer.transform, backShoulder.position, fight, true);
        }

        // The slam around the golem and the two ground waves it sends, in stone and in fire.
        foreach (Skill waves in new Skill[]
        {
            Skill<MultipleShockwaves>(golem, 1, 2f, ("_shockwavePrefab", fight.ShockwavePrefab), ("_camHandle", fight.Shake)),
            Skill<FireMultipleShockwave>(golem, 2, 2f, ("_shockwavePrefab", fight.ShockwavePrefab), ("_camHandle", fight.Shake))
        })
        {
            Hitbox(waves, new Vector2(0f, 0.75f), new Vector2(7f, 1.5f));
            Serialized.Set(waves, "_shockwaveSpawnMarkers", new List<GameObject>
            {
                Point(waves.transform, "MarkerFront", 3.5f, 0f).gameObject, Point(waves.transform, "MarkerBack", -3.5f, 0f).gameObject
            });
        }
        ThrowRocks throwRocks = Skill<ThrowRocks>(golem, 1, 1f, ("_rock", fight.RockPrefab),
            ("_rockSprites", new List<Sprite> { new Sprite { name = "Rock" } }));
        Serialized.Set(throwRocks, "_spawnPos", Point(throwRocks.transform, "SpawnPos", 1.5f, 4f));
        Skill<SwitchToFireMode>(golem, 0, 0f);
        Skill<SwitchToNormalMode>(golem, 0, 0f);

        GameObject body = golem.Anim.gameObject;
        body.GetComponent<Animator>().SetStateLength("Death", 1.5f).AddEvent("Death", 0.2f, "PlayDeathParticles")
            .SetStateLength("MultipleShockwaves", 2.5f).AddEvent("MultipleShockwaves", 2f, "ExecuteSkill")
            .AddEvent("MultipleShockwaves", 2f, "MessageToSkill", "spawnShockwave")
            .SetStateLength("FireMultipleShockwave", 2.5f).AddEvent("FireMultipleShockwave", 2f, "ExecuteSkill")
            .AddEvent("FireMultipleShockwave", 2f, "MessageToSkill", "spawnShockwave")
            .SetStateLength("ThrowRocks", 1f).AddEvent("ThrowRocks", 0.4f, "MessageToSkill", "throw")
            .SetStateLength("SwitchToFireMode", 1.5f).SetStateLength("SwitchToNormalMode", 1.5f);
        Scenes.Add<EventHelperGolem>(body, ("_entityController", golem),
            ("_deathParticles", new List<ParticleSystem> { Particles(body.transform, "CrumbleDust") }));

        GameObject feet = Scenes.Make("StoneFeet", t);
        var stones = new List<Transform>();
        for (int i = 0; i < 5; i++) stones.Add(Point(feet.transform, "Stone" + i, 0f, i * 0.7f));
        GolemStoneFeet stoneFeet = Scenes.Add<GolemStoneFeet>(feet, ("_stones", stones), ("_entityStats", golem.Stats));

        Golem brain = Scenes.Add<Golem>(root, ("_collider", root.GetComponent<BoxCollider2D>()), ("_entityController", golem),
            ("_feet", stoneFeet), ("_fistPrefab", fight.FistPrefab), ("_fistCreationEffect", fight.SpawnHandPrefab),
            ("_enemyContainer", fight.EnemyContainer.transform), ("_shakeCamHandle", fight.Shake),
            ("_shelterFromHailOfRocks", fight.Shelter),
            ("_frontShoulderPosition", frontShoulder), ("_backShoulderPosition", backShoulder),
            ("_punchPosFrontFist", Point(t, "PunchPosFront", 4f, 1f)), ("_punchPosBackFist", Point(t, "PunchPosBack", 5f, 1f)),
            ("_shockwavePosFrontFistDown", Point(t, "ShockwaveFrontDown", 2.5f, 0.6f)),
            ("_shockwavePosBackFistDown", Point(t, "ShockwaveBackDown", -2.5f, 0.6f)),
            ("_shockwavePosFrontFistUp", Point(t, "ShockwaveFrontUp", 2.5f, 6f)),
            ("_shockwavePosBackFistUp", Point(t, "ShockwaveBackUp", -2.5f, 6f)),
            ("_hailOfRocksPosFrontFist", Point(t, "HailFront", 1.5f, 7f)), ("_hailOfRocksPosBackFist", Point(t, "HailBack", -1.5f, 7f)),
            ("_clawPosFrontFist", Point(t, "ClawFront", 3.5f, 1.2f)),
            ("_homingPosFrontFist", Point(t, "HomingFront", 3f, 5f)), ("_homingPosBackFist", Point(t, "HomingBack", -3f, 5f)),
            ("_leftLevelBounds", fight.LeftBound), ("_rightLevelBounds", fight.RightBound),
            ("_attackConfigurations", Structs<Golem>("AttackConfiguration",
                Attack("Punch", 2.5f, false), Attack("FirePunch", 2.5f, false), Attack("DoublePunch", 2.5f, false),
                Attack("FireDoublePunch", 2.5f, false), Attack("Claw", 2.5f, false), Attack("FireClaw", 2.5f, false),
                Attack("Shockwave", 3f, true), Attack("FireShockwave", 3f, true), Attack("HailOfRocks", 3f, false),
                Attack("FireHoming", 6f, false), Attack("ThrowStones", 1.5f, true), Attack("SpawnFist", 1.5f, false),
                Attack("SwitchToFire", 2f, true), Attack("SwitchToNormal", 2f, true))),
            ("_whenLowerThanSwitchTo", Structs<Golem>("ModeLifeThreshold", new (string, object)[] { ("threshold", 0.5f), ("mode", "Fire") })),
            ("_fistRight", right), ("_fistLeft", left), ("_fistsSpawnedAtStart", fistsAtStart),
            ("_spawnFistSound", "event:/Boss/GolemSpawnFist"));
        Serialized.Set(brain, "_bodyHover", Scenes.Add<Hover>(body, ("_golem", brain), ("horizontalFloatingAmplitude", 0.3f),
            ("verticalFloatingAmplitude", 0.3f)));
        return brain;
    }

    /// <summary>
    /// A Golem fist: a flying entity whose trigger box passes through everything, with the skills Punch, FirePunch,
    /// Claw, FireClaw, Groundslam, FireGroundslam, HailOfRocks and FireHoming. A fist placed in the scene knows the
    /// level bounds and camera for its hail; the Golem tells a spawned one.
    /// </summary>
    private static GolemFist Fist(string name, Transform parent, Vector2 position, GolemFight fight, bool inScene)
    {
        EntityController fist = Entity(name, parent, position, new Vector2(1.2f, 1.2f), 10, true, FistStates);
        GameObject root = fist.gameObject;
        BoxCollider2D box = root.GetComponent<BoxCollider2D>();
        box.isTrigger = true;
        Serialized.Set(fist.OurUnityPhysics, "_flyingAcceleration", 12f);
        Serialized.Set(fist.OurUnityPhysics, "_flyingMaxMovementVelocity", 12f);
        Serialized.Set(fist.OurUnityPhysics, "_flyingMaxAbsoluteVelocity", 15f);
        var knockback = new List<ForceOverTime> { Push(5f) };

        Hitbox(Skill<Punch>(fist, 1, 0.5f, ("_enemyKnockback", knockback), ("_punchSounds", new List<string> { "event:/Boss/GolemPunch" })),
            Vector2.zero, new Vector2(1.6f, 1.6f));
        GameObject trail = Scenes.Make("FireTrail", fight.Prefabs.transform);
        Box(trail, Vector2.zero, new Vector2(1f, 0.5f));
        FirePunch firePunch = Skill<FirePunch>(fist, 2, 0.5f, ("_enemyKnockback", knockback), ("_damageAndKnockbackInAreaPrefab", trail));
        Hitbox(firePunch, Vector2.zero, new Vector2(1.6f, 1.6f));
        Serialized.Set(firePunch, "_particles", new List<ParticleSystem> { Particles(firePunch.transform, "Flames") });
        Hitbox(Skill<Claw>(fist, 1, 0.5f, ("_enemyKnockback", knockback)), new Vector2(1f, 0f), new Vector2(2f, 1.5f));
        FireClaw fireClaw = Skill<FireClaw>(fist, 2, 0.5f, ("_enemyKnockback", knockback));
        // The fire claw stays at the shoulder and sprays its flames forward and down.
        Hitbox(fireClaw, new Vector2(2.5f, -1.5f), new Vector2(5f, 4f));
        Serialized.Set(fireClaw, "_sprayParticles", new List<ParticleSystem> { Particles(fireClaw.transform, "Spray") });
        Groundslam slam = Skill<Groundslam>(fist, 1, 0.5f, ("_enemyKnockback", knockback));
        Hitbox(slam, new Vector2(0f, -0.3f), new Vector2(2f, 1.2f));
        Serialized.Set(slam, "_particleSystems", new List<ParticleSystem> { Particles(slam.transform, "SlamDust") });
        FireGroundslam fireSlam = Skill<FireGroundslam>(fist, 2, 0.5f, ("_enemyKnockback", knockback));
        Hitbox(fireSlam, new Vector2(0f, -0.3f), new Vector2(2f, 1.2f));
        Serialized.Set(fireSlam, "_particleSystems", new List<ParticleSystem> { Particles(fireSlam.transform, "SlamFire") });
        HailOfRocks hail = Skill<HailOfRocks>(fist, 1, 0.5f, ("_rock", fight.RockPrefab), ("_amountOfRocks", 6), ("_timeBetweenRocks", 0.15f));
        if (inScene)
        {
            hail._spawnPosLeft = fight.LeftBound;
            hail._spawnPosRight = fight.RightBound;
            hail._shakeCameraHandle = fight.Shake;
        }
        FireHoming homing = Skill<FireHoming>(fist, 1, 0.5f, ("_enemyKnockback", knockback));
        Hitbox(homing, Vector2.zero, new Vector2(1.6f, 1.6f));
        Serialized.Set(homing, "_particles", new List<ParticleSystem> { Particles(homing.transform, "Trail") });

        Animator anim = fist.Anim.SetStateLength("Death", 0.8f)
            .SetStateLength("Punch", 2.2f).AddEvent("Punch", 1f, "MessageToSkill", "playSound")
            .SetStateLength("FirePunch", 2.2f).AddEvent("FirePunch", 1f, "MessageToSkill", "startPunch")
            .AddEvent("FirePunch", 1f, "MessageToSkill", "spawnParticles").AddEvent("FirePunch", 1.6f, "MessageToSkill", "spawnTrailCollider")
            .SetStateLength("Claw", 2f).SetStateLength("FireClaw", 2f).AddEvent("FireClaw", 0.8f, "MessageToSkill", "sprayFire")
            .SetStateLength("Groundslam", 2.6f).SetStateLength("FireGroundslam", 2.6f)
            .SetStateLength("HailOfRocks", 1.6f).AddEvent("HailOfRocks", 1.3f, "ExecuteSkill")
            .SetStateLength("FireHoming", 6f);
        foreach (float at in new[] { 1.5f, 1.7f, 1.9f })
        {
            anim.AddEvent("Punch", at, "ExecuteSkill").AddEvent("FirePunch", at, "ExecuteSkill");
        }
        foreach (float at in new[] { 1f, 1.3f, 1.6f })
        {
            anim.AddEvent("Claw", at, "ExecuteSkill").AddEvent("FireClaw", at, "ExecuteSkill");
        }
        foreach (float at in new[] { 1.9f, 2.1f, 2.3f })
        {
            anim.AddEvent("Groundslam", at, "ExecuteSkill").AddEvent("FireGroundslam", at, "ExecuteSkill");
        }
        for (float at = 1f; at < 6f; at += 0.5f)
        {
            anim.AddEvent("FireHoming", at, "ExecuteSkill");
        }

        return Scenes.Add<GolemFist>(root, ("_entityController", fist), ("_collider", box),
            ("_deathParticles", new List<ParticleSystem> { Particles(root.transform, "Crumble") }));
    }

    private static void Hitbox(Skill skill, Vector2 offset, Vector2 size)
    {
        Serialized.Set(skill, "Collider", Box(skill.gameObject, offset, size));
    }

    /// <summary>The effect a new fist rises from (SpawnGolemHand): dust, four bursts, then it hides itself.</summary>
    private static GameObject SpawnHandPrefab(GameObject prefabs)
    {
        GameObject hand = Scenes.Make("GolemHandSpawn", prefabs.transform);
        Animator anim = hand.AddComponent<Animator>();
        anim.SetDefaultState("Spawn").SetStateLength("Spawn", 1.2f).AddEvent("Spawn", 0f, "PlayDustAtSpawn")
            .AddEvent("Spawn", 1.2f, "DeactivateSelf");
        var fields = new List<(string, object)> { ("_dustAtSpawn", Particles(hand.transform, "DustAtSpawn")) };
        for (int i = 0; i < 4; i++)
        {
            anim.AddEvent("Spawn", 0.3f + 0.2f * i, "PlayParticles", i);
            fields.Add(("_explosion" + i, Particles(hand.transform, "Explosion" + i)));
            fields.Add(("_dust" + i, Particles(hand.transform, "Dust" + i)));
        }
        Scenes.Add<SpawnGolemHand>(hand, fields.ToArray());
        return hand;
    }

    /// <summary>A serialized list of a script's private struct, as the inspector holds it: one field list an entry.</summary>
    private static IList Structs<TOwner>(string structName, params (string field, object value)[][] entries)
    {
        Type type = typeof(TOwner).GetNestedType(structName, BindingFlags.NonPublic);
        var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
        foreach ((string field, object value)[] entry in entries)
        {
            object item = Activator.CreateInstance(type);
            foreach ((string field, object value) in entry) Serialized.Set(item, field, value);
            list.Add(item);
        }
        return list;
    }

    private static (string, object)[] Attack(string type, float duration, bool hasBodySkill)
    {
        return new (string, object)[] { ("type", type), ("duration", duration), ("probability", 1f), ("hasBodySkill", hasBodySkill) };
    }

    /// <summary>Leaves only the named attacks a weight (1), the others 0, as a designer would tune the golem.</summary>
    public static void OnlyAttacks(Golem golem, params string[] attacks)
    {
        IList configs = (IList)Serialized.Get(golem, "_attackConfigurations");
        for (int i = 0; i < configs.Count; i++)
        {
            object config = configs[i];
            Serialized.Set(config, "probability", Array.IndexOf(attacks, Serialized.Get(config, "type").ToString()) >= 0 ? 1f : 0f);
            configs[i] = config;
        }
    }

    /// <summary>A golem tuned for a short test: brief wake and stand phases, standing still, always attacking after a stand, never chaining.</summary>
    public static void Decisive(Golem golem)
    {
        Serialized.Set(golem, "_awakeDuration", 0.3f);
        Serialized.Set(golem, "_minStandDuration", 0.2f);
        Serialized.Set(golem, "_maxStandDuration", 0.3f);
        Serialized.Set(golem, "_moveForewardProbability", 0f);
        Serialized.Set(golem, "_moveBackwardProbability", 0f);
        Serialized.Set(golem, "_attackProbability", 1f);
        Serialized.Set(golem, "_consecutiveAttackProbability", 0f);
    }

    /// <summary>
    /// The golem's wake-up: it sleeps (inactive) until the player enters the GolemActivator at x; the hail shelter
    /// (a roof that the golem raises during its hail) and the falling-stuff trap stay only if lever leverId was pulled.
    /// </summary>
    public static void WakeTrigger(GolemFight fight, float x, string leverId)
    {
        GameObject shelter = Scenes.Ground(-5f, 3.5f, 3f, 0.5f, "HailShelter");
        fight.Shelter = Scenes.Add<TimedDeactivator>(shelter, ("_activeTimespan", 5f));
        shelter.SetActive(false);
        Serialized.Set(fight.Golem, "_shelterFromHailOfRocks", fight.Shelter);

        GameObject trap = Scenes.Make("FallingStuffTrap");
        fight.Trap = Scenes.Add<ThrowStuff>(trap, ("_spawnPosLeft", Point(trap.transform, "SpawnLeft", -8f, 10f)),
            ("_spawnPosRight", Point(trap.transform, "SpawnRight", 8f, 10f)),
            ("_throwableObjects", new List<GameObject> { BulletPrefab(fight.Prefabs, "FallingDebris", 0f, 10f) }),
            ("_unityPhysics", fight.Golem.GetComponent<UnityPhysics>()), ("_entityStats", fight.Golem.GetComponent<EntityStats>()));

        GameObject activator = Scenes.Make("GolemActivator");
        activator.transform.position = new Vector3(x, 0f, 0f);
        Box(activator, new Vector2(0f, 3f), new Vector2(2f, 6f));
        Animator anim = activator.AddComponent<Animator>();
        anim.SetStateLength("Awake", 1.5f).AddEvent("Awake", 0.2f, "PlayAwakeEffects");
        fight.Activator = Scenes.Add<GolemActivator>(activator, ("_golem", fight.Golem.gameObject), ("_anim", anim),
            ("_id", leverId), ("_shelter", shelter), ("_shakeCamHandle", fight.Shake),
            ("_awakeParticles", new List<ParticleSystem> { Particles(activator.transform, "AwakeDust") }),
            ("_activateGolemSound", "event:/Boss/GolemAwake"), ("_throwStuffObject", trap));
        fight.Golem.gameObject.SetActive(false);
    }

    /// <summary>
    /// The move to the arena: the first phase's platforms, the arena stones that the Powerup animation places, a
    /// second Golem waiting inactive at x -6 that spawns its own fists, and GolemToArena watching the first golem.
    /// </summary>
    public static void Arena(GolemFight fight)
    {
        fight.Platforms = Scenes.Make("Platforms");
        Scenes.OneWay(-9f, 3f, 3f).transform.SetParent(fight.Platforms.transform, true);
        Scenes.OneWay(6f, 3f, 3f).transform.SetParent(fight.Platforms.transform, true);
        fight.Stones = Scenes.Make("ArenaStones");
        for (int i = 0; i < 6; i++)
        {
            Scenes.Make("ArenaStone" + i, fight.Stones.transform).SetActive(false);
        }
        fight.ArenaGolem = Golem("ArenaGolem", new Vector2(-6f, 0f), 40, fight, false);
        fight.ArenaGolem.gameObject.SetActive(false);

        GameObject arena = Scenes.Make("GolemToArena");
        arena.transform.position = new Vector3(0f, 8f, 0f);
        Animator anim = arena.AddComponent<Animator>();
        anim.SetStateLength("Powerup", 3f).AddEvent("Powerup", 0.2f, "PlayBreakOutParticles").AddEvent("Powerup", 0.3f, "ShakeCam")
            .AddEvent("Powerup", 1f, "SetNewGolemActive").AddEvent("Powerup", 1f, "PlayTransitionParticles")
            .AddEvent("Powerup", 1.5f, "SetStonesActive").AddEvent("Powerup", 2f, "DropHeart", 3);
        fight.ToArena = Scenes.Add<GolemToArena>(arena, ("_oldGolemController", fight.Golem.GetComponent<EntityController>()),
            ("_newGolemController", fight.ArenaGolem.GetComponent<EntityController>()), ("_anim", anim),
            ("_platforms", fight.Platforms), ("_me", arena),
            ("_platformParticleSystems", new List<ParticleSystem> { Particles(fight.Platforms.transform, "PlatformDust") }),
            ("_breakOutParticles", new List<ParticleSystem> { Particles(arena.transform, "BreakOut") }),
            ("_transitionToRealGolemParticles", new List<ParticleSystem> { Particles(arena.transform, "Transition") }),
            ("_shakeCamHandle", fight.Shake), ("_stoneContainer", fight.Stones), ("_allStonesActiveTime", 1f));
    }

    /// <summary>The boss health bar of the HUD: a bar that slides with the boss's health, its number and name.</summary>
    public static BossBarUI BossBar()
    {
        GameObject bar = Scenes.Make("BossBar");
        bar.AddComponent<Animator>().SetStateLength("FadeIn", 0.5f).SetStateLength("FadeOut", 0.5f);
        GameObject hp = Scenes.Make("HpBar", bar.transform);
        hp.AddComponent<RectTransform>();
        GameObject text = Scenes.Make("HpText", bar.transform);
        text.AddComponent<TextMeshProUGUI>();
        return Scenes.Add<BossBarUI>(bar, ("_hpBar", hp), ("_optionalHpText", text),
            ("_bossName", Scenes.Make("BossName", bar.transform).AddComponent<TextMeshProUGUI>()));
    }

    /// <summary>
    /// A golem stuck in the wall at x, of which only the left fist moves: GolemStuck rains rocks at the start of each
    /// interval and punches ten seconds in.
    /// </summary>
    public static GolemStuck StuckGolem(GolemFight fight, float x)
    {
        EntityController body = Entity("GolemStuck", fight.EnemyContainer.transform, new Vector2(x, 0f), new Vector2(3f, 5f),
            30, false, WalkerStates);
        Transform t = body.transform;
        Transform shoulder = Point(t, "LeftShoulder", 2.5f, 3.5f);
        GolemFist fist = Fist("GolemStuckFist", fight.EnemyContainer.transform, shoulder.position, fight, true);
        return Scenes.Add<GolemStuck>(body.gameObject, ("_collider", body.GetComponent<BoxCollider2D>()),
            ("_entityController", body), ("_fistLeft", fist), ("_leftShoulderPosition", shoulder),
            ("_punchPosition", Point(t, "PunchPosition", 5f, 1f)), ("_hailOfRockPosition", Point(t, "HailPosition", 2f, 7f)));
    }

    /// <summary>
    /// A stone bomb hanging at (x, top) from a vine on the ground at vineX: when the vine burns (a fire or slam hits
    /// it) it sends "drop" and the stone falls to (x, bottom).
    /// </summary>
    public static StoneBomb HangingStone(float x, float top, float bottom, float vineX)
    {
        GameObject stone = Scenes.Make("StoneBomb");
        stone.transform.position = new Vector3(x, top, 0f);
        StoneBomb bomb = Scenes.Add<StoneBomb>(stone, ("_objectId", "GolemStoneBomb"), ("_endPos", new Vector2(x, bottom)),
            ("maxSpeed", 12f), ("_acceleration", 1f), ("_dust", new List<ParticleSystem> { Particles(stone.transform, "Dust") }));

        GameObject vine = Scenes.Make("Vine");
        vine.transform.position = new Vector3(vineX, 0f, 0f);
        Scenes.Add<FlammablePlant>(vine, ("_objectId", "GolemVine"), ("_optionalAssociatedGameobject", stone),
            ("_colliders", new List<BoxCollider2D> { Box(vine, new Vector2(0f, 0.5f), new Vector2(1f, 1f)) }),
            ("_fireParticleSystems", new List<ParticleSystem> { Particles(vine.transform, "Fire") }),
            ("_spriteRendererOfPlants", new List<SpriteRenderer> { vine.AddComponent<SpriteRenderer>() }));
        return bomb;
    }
}
