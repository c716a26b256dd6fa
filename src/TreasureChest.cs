/*
 * Opens a chest once. Trigger saves it as opened, marks it on the map, plays the open animation
 * and sound, and spawns a drop with _healthAmount. Awake shows the opened look for chests saved as
 * opened and sets the flag, so Trigger does nothing for them.
 */
using FMODUnity;
using UnityEngine;

public class TreasureChest : MonoBehaviour, ITriggerable
{
    public string ChestId;
    public string MapTileId;
    public Animator _anim;
    private bool _hasAlreadyBeenTriggered;
    
    [SerializeField] private Drop _drop;
    [SerializeField] private int _healthAmount = 10;
    [SerializeField] [EventRef] private string _openChestSound;

    /// <summary>
    /// An already opened chest ignores the trigger, so it never drops or saves a second time.
    /// </summary>
    public void Trigger(string message)
    {
        if (_hasAlreadyBeenTriggered) return;
        //saving state
        Serializer.Instance.TreasureChestChanged(MapTileId, true);
        MapManager.Instance.ShowOpenChestSymbol(MapTileId);
        _hasAlreadyBeenTriggered = true;

        //animation
        _anim.SetTrigger("openChest");
        RuntimeManager.PlayOneShotAttached(_openChestSound, gameObject);

        //gameplay
        EventManager.Instance.SpawnDrop(this.transform.position, 1f, _healthAmount, this._drop);
    }

    public bool HasAlreadyBeenTriggered()
    {
        return _hasAlreadyBeenTriggered;
    }

    public void SetHasAlreadyBeenTriggeredState(bool value)
    {
        _hasAlreadyBeenTriggered = value;
    }

    private void Awake()
    {
        // The save key is MapTileId, the same key Trigger uses for saving and for the map symbol.
        Serializer.Instance.LoadChestIfNotExists(MapTileId);

        if (Serializer.Instance.GetTresureChestState(MapTileId))
        {
            _hasAlreadyBeenTriggered = true;
            // Playing the Open state directly shows the opened chest without going through the
            // openChest trigger.
            _anim.Play("Open");
        }
    }
}
