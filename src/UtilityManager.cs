/*
 * Gives scripts one place to find the player, enemies, NPCs, idle animators and bullets in the
 * current scene by tag. On first use the Instance getter builds the manager and parents it under
 * the object tagged "Singletons". If no such holder exists, it creates one, registers it with
 * ResetManager and marks it DontDestroyOnLoad. Each lookup searches the scene again on every call,
 * so results reflect the scene at that moment.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UtilityManager : MonoBehaviour
{
    private static UtilityManager instance;

    private void Awake()
    {
        // A manager placed in a scene becomes the instance only if none exists yet; a later one
        // leaves the first in place.
        instance = instance == null ? this : instance;
    }

    public static UtilityManager Instance
    {
        get
        {
            if (instance == null)
            {
                var utilityManager = new GameObject();
                instance = utilityManager.AddComponent<UtilityManager>();
                utilityManager.name = "UtilityManager";
                
                var singletons = GameObject.FindGameObjectWithTag("Singletons");
                if (singletons == null)
                {
                    singletons = new GameObject { name = "ProvingPathSingletons", tag = "Singletons" };
                    ResetManager.Instance.AddToDontDestroy(singletons);
                    DontDestroyOnLoad(singletons);
                }

                utilityManager.transform.parent = singletons.transform;
            }
            return instance;
        }
    }

    //get player
    public GameObject GetPlayer()
    {
        return GameObject.FindGameObjectWithTag("Player");
    }

    //get all enemies that are in our enemycontainer
    public List<GameObject> GetAllEnemies()
    {
        return GameObject.FindGameObjectWithTag("EnemyContainer").GetChilds().ToList();
    }

    //get a specific enemy
    public List<GameObject> GetEnemiesWithName(string name)
    {
        return GameObject.FindGameObjectWithTag("EnemyContainer").GetChilds().Where(c => c.name == name).ToList();
    }

    //get all npcs that are in our npccontainer
    public List<GameObject> GetAllNpc()
    {
        return GameObject.FindGameObjectWithTag("NpcContainer").GetChilds().ToList();
    }

    public GameObject GetNpcWithName(string name)
    {
        // Single throws unless exactly one child has the name, so a missing or duplicated NPC name
        // fails here instead of returning null.
        return GameObject.FindGameObjectWithTag("NpcContainer").GetChilds().Where(c => c.name == name).Single();
    }

    //get all objects that are in our idleobejectscontainer
    public List<Animator> GetAllIdleObjects()
    {
        // Returns Animator components from the container and all its descendants, skipping
        // inactive ones by default.
        return GameObject.FindGameObjectWithTag("IdleObjectsContainer").GetComponentsInChildren<Animator>().ToList();
    }

    public List<GameObject> GetAllBullets()
    {
        return GameObject.FindGameObjectWithTag("BulletContainer").GetChilds().ToList();
    }
}
