// The player and the level pieces, built as the player prefab and the tile colliders of a room would hold them.
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>The player: entity, brain, physics, stats, skills, an Animator child and a CameraPoint child.</summary>
    public static GameObject Player(Vector2 position)
    {
        GameObject player = Make("Player", null, "Player");
        // The player sits on Entity, which is not among the layers handed to UnityPhysics below as
        // _affectedLayers; Terrain and PassThroughBottom are the layers that Ground and OneWay
        // give their colliders.
        player.layer = LayerMask.NameToLayer("Entity");
        player.transform.position = position;
        player.AddComponent<Rigidbody2D>();
        BoxCollider2D box = player.AddComponent<BoxCollider2D>();
        // A height of 2 with offset 1 puts the box from local y 0 to 2 and x -0.5 to 0.5, so the
        // position argument marks the bottom centre of the body, at the feet.
        box.size = new Vector2(1f, 2f);
        box.offset = new Vector2(0f, 1f);
        EntityStats stats = Add<EntityStats>(player,
            ("Health", 5), ("MaxHealth", 5), ("MaxFlux", 100), ("Damage", 1),
            ("AllowedStateTypes", new List<StateType>
            {
                StateType.Idle, StateType.Move, StateType.TakeOff, StateType.JumpIdle, StateType.JumpTransition,
                StateType.Fall, StateType.Land, StateType.Attack, StateType.Resheath, StateType.Hit, StateType.Death,
                StateType.Dash
            }));
        // The mask covers both solid blocks and one-way platforms; the cast is needed because
        // GetMask returns an int.
        Add<UnityPhysics>(player, ("_boxCollider", box), ("_affectedLayers", (LayerMask)LayerMask.GetMask("Terrain", "PassThroughBottom")),
            ("_rayLength", 0.3f), ("_cutJumpLimit", 300f));

        GameObject body = Make("Body", player.transform);
        Animator anim = body.AddComponent<Animator>();
        // Idle, Move, Fall and JumpIdle loop, and every other state gets a fixed length. The Dash
        // event fires at 0, the start of its state, and NormalAttack's fires at 0.15 into its 0.4;
        // Body gets an EventHelper below that holds the controller.
        anim.SetDefaultState("Idle").SetStateLoop("Idle").SetStateLoop("Move").SetStateLoop("Fall").SetStateLoop("JumpIdle")
            .SetStateLength("TakeOff", 0.1f).SetStateLength("JumpTransition", 0.5f).SetStateLength("Land", 0.1f)
            .SetStateLength("Hit", 0.3f).SetStateLength("Death", 0.5f).SetStateLength("Resheath", 0.2f)
            .SetStateLength("Dash", 0.3f).AddEvent("Dash", 0f, "ApplyDashForce")
            .SetStateLength("NormalAttack", 0.4f).AddEvent("NormalAttack", 0.15f, "ExecuteSkill");

        GameObject skills = Make("Skills", player.transform);
        SkillSet skillSet = Add<SkillSet>(skills);
        // The SkillSet is made first so the controller can be handed it; its Controller and
        // SkillContainer are filled in afterwards, because the controller did not exist when the
        // set was added.
        EntityController controller = Add<EntityController>(player, ("_unitFaction", UnitFaction.Player),
            ("_animator", anim), ("_skillSet", skillSet));
        Add<EventHelper>(body, ("_entityController", controller));
        skillSet.Controller = controller;
        skillSet.SkillContainer = skills;

        GameObject normalAttack = Make("NormalAttack", skills.transform);
        BoxCollider2D hitbox = normalAttack.AddComponent<BoxCollider2D>();
        // The hitbox is a trigger that starts disabled, so it touches nothing until it is turned
        // on.
        hitbox.isTrigger = true;
        hitbox.enabled = false;
        // Size 1.5 with offset (1, 1) spans local x 0.25 to 1.75 and y 0.25 to 1.75 of
        // NormalAttack, which is ahead on +x and clear of y 0.
        hitbox.size = new Vector2(1.5f, 1.5f);
        hitbox.offset = new Vector2(1f, 1f);
        Skill attack = Add<NormalAttack>(normalAttack, ("Collider", hitbox), ("_skillName", "NormalAttack"),
            ("_skillType", SkillType.Attack), ("Damage", 1), ("Cooldown", 0.1f));
        // As with the SkillSet, these references can only be set now that both objects exist.
        attack.EntityController = controller;
        attack.SkillSet = skillSet;

        Add<PlayerController>(player, ("_entityController", controller));
        Add<ScriptedPlayerControl>(player);
        Make("CameraPoint", player.transform, "CameraPoint");
        return player;
    }

    /// <summary>A solid block of terrain with its top-left corner at (x, y).</summary>
    public static GameObject Ground(float x, float y, float width, float height, string name = "Ground")
    {
        GameObject ground = Make(name);
        ground.layer = LayerMask.NameToLayer("Terrain");
        // The top-left corner becomes the centre: Ground(0, 0, 10, 2) sits at (5, -1) and spans x
        // 0 to 10 and y -2 to 0, so y is the top surface.
        ground.transform.position = new Vector3(x + width / 2f, y - height / 2f, 0f);
        ground.AddComponent<BoxCollider2D>().size = new Vector2(width, height);
        return ground;
    }

    /// <summary>A platform the player can jump up through and drop down through (duck and jump).</summary>
    public static GameObject OneWay(float x, float y, float width)
    {
        // This reuses Ground for a strip 0.25 thick with its top at y, then moves it from Terrain
        // to PassThroughBottom.
        GameObject platform = Ground(x, y, width, 0.25f, "OneWayPlatform");
        platform.layer = LayerMask.NameToLayer("PassThroughBottom");
        // With usedByEffector set, the collider's contacts go through the PlatformEffector2D added
        // next.
        platform.GetComponent<BoxCollider2D>().usedByEffector = true;
        platform.AddComponent<PlatformEffector2D>();
        platform.AddComponent<OneWayPlatform>();
        return platform;
    }
}
