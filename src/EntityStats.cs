using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An entity's stats, learned skills and states, and discovered map tiles.
/// </summary>
public class EntityStats : MonoBehaviour
{
    public int Health;
    public int MaxHealth;
    public int Flux;
    public int MaxFlux;
    public int Damage;
    public int HeartPieces;
    public int ContactDamage;
    public List<string> SkillNames = new List<string>();
    public List<StateType> AllowedStateTypes = new List<StateType>();
    public Dictionary<string, float> DiscoveredMapTiles = new Dictionary<string, float>();
}
