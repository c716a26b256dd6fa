/*
 * Tracks which map tile the player is in. While the player stays in this trigger and its
 * PlayerIconTileChange flag is set, this script claims the flag, stores the tile id on the player
 * and moves the map icon here. The first time, it also adds the tile as discovered and opens it on
 * the map. Leaving re-arms the flag only if the player's stored tile is still this one.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class MapTileTrigger : MonoBehaviour
{
    public string MapTileId;

    private bool _discovered;
    private bool _triggered;

    private void OnTriggerStay2D(Collider2D collision)
    {
        //triggered to don't trigger twice
        if (_triggered) return;

        if (collision.CompareTag("Player"))
        {
            var go = collision.transform.gameObject;
            var ec = go.GetComponent<EntityController>();
            //true if player causes trigger entery
            if (ec.PlayerIconTileChange)
            {
                _triggered = true;
                ec.PlayerIconTileChange = false;
                ec.UpdateMapTileId(MapTileId);
                MapManager.Instance.DisplayCurrentPlayerPosition(MapTileId);
                // _discovered is never reset, so discovery and opening the map tile at alpha 0
                // happen once per object, even though _triggered resets on exit.
                if (!_discovered)
                {
                    go.GetComponent<EntityController>().AddDiscoveredTile(MapTileId, 0f);
                    _discovered = true;
                    MapManager.Instance.OpenMapTile(MapTileId, 0f);
                }
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            var go = collision.transform.gameObject;
            var ec = go.GetComponent<EntityController>();
            // When tiles overlap, the flag stays false while the player is inside a neighbour, so
            // the neighbour cannot claim it. Exiting the current tile sets the flag again, and the
            // neighbour's OnTriggerStay2D then takes over.
            if (ec.GetCurrentMapTileId() == MapTileId)
            {
                _triggered = false;
                ec.PlayerIconTileChange = true;
            }
        }
    }
}
