/*
 * Reveals a set of map tiles once. Trigger plays a sound, saves its lever as true and opens each
 * listed tile with the configured alpha, both in the player's discovered tiles and in the
 * MapManager. Awake registers the lever and marks the object as already triggered when the saved
 * state is true.
 */
using FMODUnity;
using System.Collections.Generic;
using UnityEngine;

public class MapTileUncoverer : MonoBehaviour, ITriggerable
{
    [SerializeField]
    private List<string> _mapTileIds = new List<string>();
    /// <summary>
    /// Visibility passed along with each tile id, 0.2 by default.
    /// </summary>
    [SerializeField]
    private float _alpha = 0.2f;
    public string LeverId;
    [SerializeField]
    [EventRef] private string _uncovererSound;

    private bool _hasAlreadyBeenTriggered = false;
    private GameObject _player;

    //ITriggerable
    public bool HasAlreadyBeenTriggered()
    {
        return _hasAlreadyBeenTriggered;
    }

    public void SetHasAlreadyBeenTriggeredState(bool value)
    {
        _hasAlreadyBeenTriggered = value;
    }

    public void Trigger(string message)
    {
        RuntimeManager.PlayOneShotAttached(_uncovererSound, gameObject);
        Serializer.Instance.LeverChanged(LeverId, true);
        MapManager mapManager = MapManager.Instance;
        _hasAlreadyBeenTriggered = true;
        foreach (string s in _mapTileIds)
        {
            //update player
            _player?.GetComponent<EntityController>().AddDiscoveredTile(s, _alpha);
            //update map
            mapManager.OpenMapTile(s, _alpha);
        }
    }
    //ITriggerable Ende

    private void Awake()
    {
        _hasAlreadyBeenTriggered = false;

        //with this variant we automatically add the leverId to the serialized dataset
        Serializer.Instance.LoadLeverIfNotExists(LeverId);
        if (Serializer.Instance.GetLeverState(LeverId))
        {
            _hasAlreadyBeenTriggered = true;
        }

        _player = GameObject.FindGameObjectWithTag("Player");
    }
}
