// The enemies, one builder a kind, built as their prefabs would hold them: an EntityController of the Enemy faction
// with EntityStats, UnityPhysics, Rigidbody2D and a body BoxCollider2D (plus a trigger for contact damage), a SkillSet
// with its skills as children, an Animator child with EventHelper and the states and events the skills need, and the
// brain script. Every enemy is placed under the object tagged "EnemyContainer". Call them inside Engine.Build.
using System.Collections.Generic;
using UnityEngine;

public static class Enemies
{
    public enum Kind { BasicBeetle, Skeleton, CrystalSlime, Worm, Ratz, Wolf, Bat, FlederRatz, Ghost, Spider }

    private static GameObject _container;
    private static GameObject _prefabs;

    public static GameObject Spawn(Kind kind, Vector2 position, bool facingRight = true)
    {
        switch (kind)
        {
            case Kind.BasicBeetle: return BasicBeetle(position, facingRight);
            case Kind.Skeleton: return Skeleton(position, facingRight);
            case Kind.CrystalSlime: return CrystalSlime(position, facingRight);
            case Kind.Worm: return Worm(position, facingRight);
            case Kind.Ratz: return Ratz(position, facingRight);
            case Kind.Wolf: return Wolf(position, facingRight);
            case Kind.Bat: return Bat(position, facingRight);
            case Kind.FlederRatz: return FlederRatz(position, facingRight);
            case Kind.Ghost: return Ghost(position);
            default: return Spider(position);
        }
    }

    /// <summary>Walks back and forth and hurts by touch only.</summary>
    public static GameObject BasicBeetle(Vector2 position, bool facingRight = true)
    {
        EntityController entity = Body("BasicBeetle", position, facingRight, new Vector2(1f, 0.6f), 2, false, States(false));
        BasicBeetle beetle = Scenes.Add<BasicBeetle>(entity.gameObject, ("_rayVerticalLength", 1f), ("_rayHorizontalLength", 1f));
        beetle.Controller = entity;
        return entity.gameObject;
    }

    public static GameObject Skeleton(Vector2 position, bool facingRight = true)
    {
        EntityController entity = Body("Skeleton", position, facingRight, new Vector2(0.8f, 1.8f), 3, false,
            States(false, StateType.Attack));
        Melee(entity, 0.6f, 0.3f);
        Scenes.Add<Skeleton>(entity.gameObject, ("_collider", Box(entity)), ("_entityController", entity));
        return entity.gameObject;
    }

    public static GameObject CrystalSlime(Vector2 position, bool facingRight = true)
    {
        EntityController entity = Body("CrystalSlime", position, facingRight, new Vector2(1f, 0.8f), 3, false,
            States(false, StateType.Skill));
        Spit(entity);
        Scenes.Add<CrystalSlime>(entity.gameObject, ("_entityController", entity), ("_collider", Box(entity)),
            ("_rayVerticalLength", 1f), ("_rayHorizontalLength", 0.4f), ("_attackRange", 6f));
        return entity.gameObject;
    }

    /// <summary>Lies buried (flying, so it does not fall with its collider off) until it bursts out.</summary>
    public static GameObject Worm(Vector2 position, bool facingRight = true)
    {
        EntityController entity = Body("Worm", position, facingRight, new Vector2(1.2f, 0.6f), 2, true,
            States(false, StateType.Attack));
        entity.Stats.ContactDamage = 0;
        AddSkill<UnburrowAttack>(entity, "UnburrowAttack", SkillType.Attack, 0.5f, null,
            ("_shotKnockback", new List<ForceOverTime> { Force(new Vector2(2f, 7f), 0.3f) }));
        Melee(entity, 0.5f, 0.25f);
        Scenes.Add<Worm>(entity.gameObject, ("_collider", Box(entity)), ("_entityController", entity),
            ("_spriteRenderer", entity.Anim.GetComponent<SpriteRenderer>()));
        return entity.gameObject;
    }

    public static GameObject Ratz(Vector2 position, bool facingRight = true)
    {
        EntityController entity = Body("Ratz", position, facingRight, new Vector2(1f, 0.7f), 2, false,
            States(true, StateType.Attack));
        Melee(entity, 0.4f, 0.2f);
        Leap(entity);
        Scenes.Add<Ratz>(entity.gameObject, ("_entityController", entity), ("_collider", Box(entity)));
        return entity.gameObject;
    }

    public static GameObject Wolf(Vector2 position, bool facingRight = true)
    {
        EntityController entity = Body("Wolf", position, facingRight, new Vector2(1.4f, 1f), 4, false,
            States(true, StateType.Attack, StateType.Skill));
        Melee(entity, 0.5f, 0.25f);
        Leap(entity);
        AddSkill<Growl>(entity, "Growl", SkillType.Skill, 0.6f, null, ("Cooldown", 1f));
        Scenes.Add<Wolf>(entity.gameObject, ("_entityController", entity), ("_collider", Box(entity)));
        return entity.gameObject;
    }

    /// <summary>Flies in passes through the player; hurts by touch.</summary>
    public static GameObject Bat(Vector2 position, bool facingRight = true)
    {
        EntityController entity = Body("Bat", position, facingRight, new Vector2(0.8f, 0.6f), 2, true, States(false));
        Scenes.Add<Bat>(entity.gameObject, ("_entityController", entity), ("_collider", Box(entity)));
        return entity.gameObject;
    }

    public static GameObject FlederRatz(Vector2 position, bool facingRight = true)
    {
        EntityController entity = Body("FlederRatz", position, facingRight, new Vector2(0.8f, 0.6f), 2, true,
            States(false, StateType.Attack));
        DiveBomb dive = AddSkill<DiveBomb>(entity, "DiveBomb", SkillType.Attack, 1f, null, ("Damage", 1), ("Cooldown", 1f),
            ("_jumpForces", new List<ForceOverTime> { Force(new Vector2(11f, -6f), 1f) }),
            ("_enemyKnockback", new List<ForceOverTime> { Force(new Vector2(4f, 1f), 0.2f) }));
        Serialize(dive, ("Collider", Hitbox(dive, new Vector2(1.4f, 1.2f), new Vector2(0.4f, 0.3f))));
        Scenes.Add<FlederRatz>(entity.gameObject, ("_entityController", entity), ("_collider", Box(entity)));
        return entity.gameObject;
    }

    /// <summary>A trigger body that flies through walls; Disappear and Appear hide and show it.</summary>
    public static GameObject Ghost(Vector2 position)
    {
        EntityController entity = Body("Ghost", position, true, new Vector2(0.8f, 1f), 2, true,
            States(false, StateType.Skill), false);
        BoxCollider2D box = Box(entity);
        var renderers = new List<SpriteRenderer> { entity.Anim.GetComponent<SpriteRenderer>() };
        AddSkill<Disappear>(entity, "Disappear", SkillType.Skill, 0.5f, 0.4f, ("_bodyRenderers", renderers), ("_bodyCollider", box));
        AddSkill<Appear>(entity, "Appear", SkillType.Skill, 0.5f, 0.1f, ("_bodyRenderers", renderers), ("_bodyCollider", box));
        Scenes.Add<Ghost>(entity.gameObject, ("_collider", box), ("_entityController", entity));
        return entity.gameObject;
    }

    /// <summary>Hangs on its thread (a LineRenderer) and spits down at the player.</summary>
    public static GameObject Spider(Vector2 position)
    {
        EntityController entity = Body("Spider", position, true, new Vector2(0.8f, 0.8f), 2, true,
            States(false, StateType.Skill));
        Spit(entity);
        entity.gameObject.AddComponent<LineRenderer>();
        Scenes.Add<Spider>(entity.gameObject, ("_collider", Box(entity)), ("_entityController", entity));
        return entity.gameObject;
    }

    /// <summary>
    /// The entity's root with its physics, stats and controller, an Animator child ("Body", with EventHelper and a
    /// SpriteRenderer) and a SkillSet child ("Skills"). A solid body gets a slightly larger trigger beside it for
    /// contact damage (EntityController takes it in OnTriggerStay2D); a body that is not solid is itself that trigger.
    /// </summary>
    private static EntityController Body(string name, Vector2 position, bool facingRight, Vector2 size, int health,
        bool flying, List<StateType> allowed, bool solid = true)
    {
        GameObject enemy = Scenes.Make(name, Container().transform);
        enemy.layer = LayerMask.NameToLayer(flying ? "EntityFlying" : "Entity");
        enemy.transform.position = position;
        enemy.transform.localScale = new Vector3(facingRight ? 1f : -1f, 1f, 1f);
        enemy.AddComponent<Rigidbody2D>();
        BoxCollider2D box = enemy.AddComponent<BoxCollider2D>();
        box.size = size;
        box.offset = new Vector2(0f, size.y / 2f);
        box.isTrigger = !solid;
        if (solid)
        {
            BoxCollider2D contact = enemy.AddComponent<BoxCollider2D>();
            contact.isTrigger = true;
            contact.size = size + new Vector2(0.2f, 0.1f);
            contact.offset = box.offset;
        }

        Scenes.Add<EntityStats>(enemy, ("Health", health), ("MaxHealth", health), ("ContactDamage", 1), ("Damage", 1),
            ("AllowedStateTypes", allowed));
        Scenes.Add<UnityPhysics>(enemy, ("_boxCollider", box), ("_isFlying", flying), ("_rayLength", 0.3f),
            ("_affectedLayers", (LayerMask)LayerMask.GetMask("Terrain", "PassThroughBottom")),
            ("_affectedLayersFlying", (LayerMask)LayerMask.GetMask("Terrain")));

        GameObject look = Scenes.Make("Body", enemy.transform);
        Animator anim = look.AddComponent<Animator>();
        anim.SetDefaultState("Idle").SetStateLoop("Idle").SetStateLoop("Move").SetStateLoop("Fall").SetStateLoop("JumpIdle")
            .SetStateLength("TakeOff", 0.1f).SetStateLength("JumpTransition", 0.1f).SetStateLength("Land", 0.1f)
            .SetStateLength("Hit", 0.3f).SetStateLength("Death", 0.5f);
        look.AddComponent<SpriteRenderer>();

        GameObject skills = Scenes.Make("Skills", enemy.transform);
        SkillSet skillSet = Scenes.Add<SkillSet>(skills);
        EntityController controller = Scenes.Add<EntityController>(enemy, ("_unitFaction", UnitFaction.Enemy),
            ("_animator", anim), ("_skillSet", skillSet));
        Scenes.Add<EventHelper>(look, ("_entityController", controller));
        skillSet.Controller = controller;
        skillSet.SkillContainer = skills;
        return controller;
    }

    /// <summary>The states every enemy may take, the jump states if it jumps, and those its skills run in.</summary>
    private static List<StateType> States(bool jumps, params StateType[] skillStates)
    {
        var states = new List<StateType> { StateType.Idle, StateType.Move, StateType.Fall, StateType.Land, StateType.Hit, StateType.Death };
        if (jumps) states.AddRange(new[] { StateType.TakeOff, StateType.JumpIdle, StateType.JumpTransition });
        states.AddRange(skillStates);
        return states;
    }

    /// <summary>A skill child of the entity's SkillSet, with its animation state (and an ExecuteSkill event at executeAt).</summary>
    private static T AddSkill<T>(EntityController entity, string name, SkillType type, float length, float? executeAt,
        params (string field, object value)[] fields) where T : Skill
    {
        GameObject go = Scenes.Make(name, entity.SkillSet.transform);
        T skill = Scenes.Add<T>(go, fields);
        Serialize(skill, ("_skillName", name), ("_skillType", type));
        skill.EntityController = entity;
        skill.SkillSet = entity.SkillSet;
        entity.Anim.SetStateLength(name, length);
        if (executeAt != null) entity.Anim.AddEvent(name, executeAt.Value, "ExecuteSkill");
        return skill;
    }

    /// <summary>A bite or swing in front of the entity.</summary>
    private static void Melee(EntityController entity, float length, float executeAt)
    {
        NormalAttack attack = AddSkill<NormalAttack>(entity, "NormalAttack", SkillType.Attack, length, executeAt,
            ("Damage", 1), ("Cooldown", 0.8f),
            ("_enemyKnockback", new List<ForceOverTime> { Force(new Vector2(4f, 1f), 0.2f) }));
        Serialize(attack, ("Collider", Hitbox(attack, new Vector2(2f, 1.2f), new Vector2(1.2f, 0.6f))));
    }

    /// <summary>A leap forward that hits what it passes.</summary>
    private static void Leap(EntityController entity)
    {
        JumpAttack leap = AddSkill<JumpAttack>(entity, "JumpAttack", SkillType.Attack, 0.8f, null, ("Damage", 1), ("Cooldown", 1.5f),
            ("_jumpForces", new List<ForceOverTime> { Force(new Vector2(8f, 1f), 0.5f) }),
            ("_enemyKnockback", new List<ForceOverTime> { Force(new Vector2(4f, 1f), 0.2f) }));
        Serialize(leap, ("Collider", Hitbox(leap, new Vector2(1.4f, 1.2f), new Vector2(0.5f, 0.6f))));
    }

    /// <summary>A spit that sends the Spit prefab at the player.</summary>
    private static void Spit(EntityController entity)
    {
        AddSkill<SpitAttack>(entity, "SpitAttack", SkillType.Skill, 0.6f, 0.3f, ("Damage", 1), ("Cooldown", 1.5f),
            ("_bullet", SpitPrefab()), ("_XPosSpitOrigin", 0.5f), ("_YPosSpitOrigin", 0.5f), ("_bulletRange", 15f),
            ("_enemyKnockback", new List<ForceOverTime> { Force(new Vector2(3f, 1f), 0.2f) }));
    }

    /// <summary>
    /// The bullet prefab: an active "Spit" kept under an inactive holder, so the template itself never runs nor is hit,
    /// while its clones are active roots. SpitAttack aims at the player's position, its feet; the blob's box sits a
    /// little above that point, so a spit along the ground reaches the player before it grazes the floor.
    /// </summary>
    public static GameObject SpitPrefab()
    {
        if (_prefabs == null)
        {
            _prefabs = Scenes.Make("EnemyPrefabs");
            _prefabs.SetActive(false);
        }
        Transform known = _prefabs.transform.Find("Spit");
        if (known != null) return known.gameObject;
        GameObject spit = Scenes.Make("Spit", _prefabs.transform);
        BoxCollider2D box = spit.AddComponent<BoxCollider2D>();
        box.isTrigger = true;
        box.size = new Vector2(0.3f, 0.3f);
        box.offset = new Vector2(0f, 0.25f);
        Scenes.Add<Bullet>(spit, ("_collider", box), ("_speed", 8f), ("_range", 15f));
        return spit;
    }

    private static GameObject Container()
    {
        if (_container == null) _container = Scenes.Make("Enemies", null, "EnemyContainer");
        return _container;
    }

    private static BoxCollider2D Box(EntityController entity) => entity.GetComponent<BoxCollider2D>();

    /// <summary>The box a skill hits in: only its shape is read (by OverlapBox), so it is kept disabled.</summary>
    private static BoxCollider2D Hitbox(Component skill, Vector2 size, Vector2 offset)
    {
        BoxCollider2D hitbox = skill.gameObject.AddComponent<BoxCollider2D>();
        hitbox.enabled = false;
        hitbox.size = size;
        hitbox.offset = offset;
        return hitbox;
    }

    /// <summary>
    /// A push that fades linearly and holds the body's own movement back while it runs. UnityPhysics adds a running
    /// force to the velocity on every physics step, so upward parts are kept small.
    /// </summary>
    private static ForceOverTime Force(Vector2 velocity, float duration)
    {
        return new ForceOverTime
        {
            InitialVelocity = velocity, Duration = duration, DisableInput = true, VelocityFunction = ForceFunction.Linear
        };
    }

    private static void Serialize(object target, params (string field, object value)[] fields)
    {
        foreach ((string field, object value) in fields) StandIn.Serialized.Set(target, field, value);
    }
}
