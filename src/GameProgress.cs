/*
 * Holds one save's progress: the current room, the player's health, flux and damage values, skill
 * names, heart pieces and states, plus string-keyed tables of discovered map tiles, world-object
 * flags and mission values. It is plain data marked [Serializable], with no logic of its own.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GameProgress
{
    /// <summary>
    /// RoomId defaults to "Room" and every stat defaults to zero. Each list and dictionary starts
    /// as an empty instance rather than null, so code can add entries to a fresh object straight
    /// away.
    /// </summary>
    public string RoomId { get; set; } = "Room";
    public int PlayerHealth { get; set; } = 0;
    public int PlayerMaxHealth { get; set; } = 0;
    public int PlayerFlux { get; set; } = 0;
    public int PlayerMaxFlux { get; set; } = 0;
    public int PlayerDamage { get; set; } = 0;
    public List<string> SkillNames { get; set; } = new List<string>();
    public int HeartPieces { get; set; } = 0;

    public List<StateType> States { get; set; } = new List<StateType>();

    /// <summary>
    /// Keyed by id string; the values are floats here, unlike the bool-valued tables below.
    /// </summary>
    public Dictionary<string, float> DiscoveredMapTiles { get; set; } = new Dictionary<string, float>();
    public Dictionary<string, bool> TresureChests { get; set; } = new Dictionary<string, bool>();

    public Dictionary<string, bool> Levers { get; set; } = new Dictionary<string, bool>();

    public Dictionary<string, bool> Collectibles { get; set; } = new Dictionary<string, bool>();

    public Dictionary<string, bool> BossEnemies { get; set; } = new Dictionary<string, bool>();
    public Dictionary<string, bool> Triggers { get; set; } = new Dictionary<string, bool>();
    public Dictionary<string, bool> EnvironmentObjects { get; set; } = new Dictionary<string, bool>();

    public Dictionary<string, bool> Npcs { get; set; } = new Dictionary<string, bool>();

    /// <summary>
    /// Missions map an id to an int, unlike the bool flags above.
    /// </summary>
    public Dictionary<string, int> Missions { get; set; } = new Dictionary<string, int>();
}
