using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A class that manages the interaction of the current map with the mapManager.cs. If one would like to open a specific MapTile,
/// one could reach this via the static Instance of the mapManger.cs.
/// </summary>
public class MapManager : MonoBehaviour
{
    private static MapManager instance;
    private GameObject _map;
    private GameObject _playerSymbol;
    private MaskActivator _maskActivator;

    public static MapManager Instance
    {
        get
        {
            if (instance == null)
            {
                //Instantiate New Object and add component
                GameObject managerObject = new GameObject();
                instance = managerObject.AddComponent<MapManager>();
                managerObject.name = "MapManager";

                //Add object to Parent of Singeltons
                GameObject parent = GameObject.FindGameObjectWithTag("Singletons");

                // Unlike InputManager and PauseManager, this path does not register the new parent
                // with ResetManager.
                if (parent == null)
                {
                    parent = new GameObject();
                    parent.name = "ProvingPathSingletons";
                    parent.tag = "Singletons";
                    DontDestroyOnLoad(parent);
                }

                managerObject.transform.parent = parent.transform;
            }
            return instance;
        }
    }

    private void Awake()
    {
        // The first instance is kept while it lives. A later MapManager's Awake replaces it only once it was destroyed.
        instance = instance == null ? this : instance;

        // Init throws when GameManager has no map, so creating this manager in a scene without a
        // map fails in Awake.
        Init();
    }

    private void Init()
    {
        // The map is cached and only fetched again while the field is null, which includes a
        // destroyed map.
        if (_map == null)
        {
            _map = GameManager.Instance.map;
        }

        if (_map == null)
        {
            throw new Exception("No Mapobject found!");
        }

        _maskActivator = _map.GetComponentInChildren<MaskActivator>();
        // The player symbol is the first Animator under the map. If the map has no Animator, this
        // line throws.
        _playerSymbol = _map.GetComponentInChildren<Animator>().gameObject;

        if (_maskActivator == null)
        {
            throw new Exception("No MaskActivator found!");
        }
    }

    public void OpenMapTile(string tileMapId, float alpha = 0)
    {
        _maskActivator.OpenMapTileIfExists(tileMapId, alpha);
    }

    public void ShowOpenChestSymbol(string tileMapId)
    {
        _maskActivator.ShowOpenChestSymbol(tileMapId);
    }

    public void DisplayCurrentPlayerPosition(string tileMapId)
    {
        _maskActivator.DisplayCurrentPlayerPosition(tileMapId, _playerSymbol);
    }

    public void LoadDiscoveredMapTiles(
        Dictionary<string, float> discoveredMapTiles,
        Dictionary<string, bool> tresureChests,
        Dictionary<string, bool> collectibles)
    {
        // Init runs again so the references are fetched anew after a scene reload.
        Init();

        foreach (KeyValuePair<string, float> tile in discoveredMapTiles)
        {
            string tileMapId = tile.Key;
            OpenMapTile(tileMapId, tile.Value);
            // A tile missing from tresureChests counts as not opened. The symbol toggles, so it
            // is swapped once per tile: for an opened chest or else for the first collected item.
            if(tresureChests.ContainsKey(tileMapId) && tresureChests[tileMapId])
            {
                _maskActivator.ShowOpenChestSymbol(tileMapId);
                continue;
            }

            // Collectibles are matched by substring. Tile "R1" matches the keys "R1_a" and
            // "R12_a".
            foreach (KeyValuePair<string, bool> collectible in collectibles)
            {
                if (collectible.Key.Contains(tileMapId) && collectible.Value)
                {
                    _maskActivator.ShowOpenChestSymbol(tileMapId);
                    break;
                }
            }
        }
    }


}
