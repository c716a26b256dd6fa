// Builders the combat and player tests share: entities and skills as an enemy prefab or the player prefab holds them.
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Combat
{
    /// <summary>Loads Room000 as the start does and gives its player once it has settled.</summary>
    public static EntityController EnterRoom000()
    {
        SceneManager.LoadScene("Room000");
        Engine.Step(30);
        return GameObject.FindGameObjectWithTag("Player").GetComponent<EntityController>();
    }

    /// <summary>
    /// An entity standing at position: EntityController of the faction, EntityStats, UnityPhysics, Rigidbody2D, a
    /// 1×1 BoxCollider2D on its feet (and a slightly wider trigger when it deals contact damage), an Animator child
    /// with EventHelper and an empty SkillSet child.
    /// </summary>
    public static EntityController Entity(Vector2 position, UnitFaction faction = UnitFaction.Enemy, int health = 3,
        int contactDamage = 0)
    {
        EntityController entity = null;
        Engine.Build(() =>
        {
            GameObject go = Scenes.Make(faction + "Entity");
            go.layer = LayerMask.NameToLayer("Entity");
            go.transform.position = position;
            go.AddComponent<Rigidbody2D>();
            BoxCollider2D box = go.AddComponent<BoxCollider2D>();
            box.offset = new Vector2(0f, 0.5f);
            if (contactDamage > 0)
            {
                // The hurtbox that touching players meet.
                BoxCollider2D hurtbox = go.AddComponent<BoxCollider2D>();
                hurtbox.isTrigger = true;
                hurtbox.size = new Vector2(1.2f, 1f);
                hurtbox.offset = box.offset;
            }
            Scenes.Add<EntityStats>(go, ("Health", health), ("MaxHealth", health), ("ContactDamage", contactDamage),
                ("AllowedStateTypes", new List<StateType>
                {
                    StateType.Idle, StateType.Move, StateType.Fall, StateType.Land, StateType.Attack, StateType.Skill,
                    StateType.Resheath, StateType.Hit, StateType.Death
                }));
            Scenes.Add<UnityPhysics>(go, ("_boxCollider", box),
                ("_affectedLayers", (LayerMask)LayerMask.GetMask("Terrain", "PassThroughBottom")), ("_rayLength", 0.3f));

            GameObject body = Scenes.Make("Body", go.transform);
            Animator anim = body.AddComponent<Animator>();
            anim.SetDefaultState("Idle").SetStateLoop("Idle").SetStateLength("Hit", 0.2f).SetStateLength("Death", 0.3f);
            GameObject skills = Scenes.Make("Skills", go.transform);
            SkillSet skillSet = Scenes.Add<SkillSet>(skills);
            entity = Scenes.Add<EntityController>(go, ("_unitFaction", faction), ("_animator", anim), ("_skillSet", skillSet));
            Scenes.Add<EventHelper>(body, ("_entityController", entity));
            skillSet.Controller = entity;
            skillSet.SkillContainer = skills;
        });
        return entity;
    }

    /// <summary>
    /// Adds a not yet learned skill T to the owner's SkillSet, as a prefab holds it: an inactive child with a disabled
    /// trigger hitbox (its "Collider" where the skill has one: only its size and offset are read), the serialized
    /// fields, and an animation state named after the skill that sends ExecuteSkill at executeAt seconds.
    /// </summary>
    public static T Skill<T>(EntityController owner, SkillType type, float length, float executeAt,
        params (string field, object value)[] fields) where T : Skill
    {
        T skill = null;
        Engine.Build(() =>
        {
            GameObject go = Scenes.Make(typeof(T).Name, owner.SkillSet.transform);
            go.SetActive(false);
            BoxCollider2D hitbox = go.AddComponent<BoxCollider2D>();
            hitbox.isTrigger = true;
            hitbox.enabled = false;
            hitbox.size = new Vector2(1.5f, 1.5f);
            hitbox.offset = new Vector2(1f, 1f);
            skill = Scenes.Add<T>(go, fields);
            if (Serialized.Find(typeof(T), "Collider") != null) Serialized.Set(skill, "Collider", hitbox);
            skill.SkillName = typeof(T).Name;
            skill.SkillType = type;
            skill.EntityController = owner;
            skill.SkillSet = owner.SkillSet;
            owner.Anim.SetStateLength(skill.SkillName, length).AddEvent(skill.SkillName, executeAt, "ExecuteSkill");
        });
        return skill;
    }

    /// <summary>Learns the skill as a pickup would teach it.</summary>
    public static T Learned<T>(this T skill) where T : Skill
    {
        skill.EntityController.AddSkill(skill.SkillName);
        return skill;
    }
}
