/*
 * Collects the map's sprite masks, keyed by the name of each child that has a SpriteMask, and uses
 * those names as map tile ids. Callers pass a tile id to move the player icon into that tile, to
 * reveal the tile with a given alpha and show its item symbol, or to swap its item symbols once
 * the item is collected. Ids that are not in the dictionary are ignored.
 */
using System.Collections.Generic;
using UnityEngine;
using MoreLinq;
using UnityEngine.Tilemaps;

public class MaskActivator : MonoBehaviour
{
    private Dictionary<string, GameObject> _maskDictionary;

    private void Awake()
    {
        _maskDictionary = new Dictionary<string, GameObject>();
        
        foreach (var item in gameObject.GetComponentsInChildren<SpriteMask>())
        {
            // The indexer assignment means a later child with the same name replaces an earlier
            // one instead of throwing.
            _maskDictionary[item.name] = item.gameObject;
        }
    }

    public void DisplayCurrentPlayerPosition(string tileMapId, GameObject playerSymbol)
    {
        if (_maskDictionary.ContainsKey(tileMapId))
        {
            // Parenting the icon to the mask and zeroing its local position centres it on the
            // tile. The scale is set again because it is now relative to the mask.
            playerSymbol.transform.parent = _maskDictionary[tileMapId].transform;
            playerSymbol.transform.localPosition = Vector3.zero;
            playerSymbol.transform.localScale = new Vector3(0.075f,0.075f, 1);
        }
    }

    public void OpenMapTileIfExists(string tileMapId, float alpha = 0 )
    {
        if (_maskDictionary.ContainsKey(tileMapId))
        {
            var obj = _maskDictionary[tileMapId];
            // A tile that is already enabled at alpha 0 is left alone, so a later call cannot
            // raise its alpha or show its symbol again.
            if (obj.GetComponent<SpriteMask>().enabled == true && obj.GetComponent<SpriteRenderer>().color.a == 0)
            {
                return;
            }
            obj.GetComponent<SpriteMask>().enabled = true;
            var color = obj.GetComponent<SpriteRenderer>().color;
            color.a = alpha;
            obj.GetComponent<SpriteRenderer>().color = color;
            ShowCloseChestSymbol(obj);
        }
    }

    public void ShowCloseChestSymbol(GameObject mask)
    {
        // Only the first child tagged ItemSymbol is activated.
        var childList = mask.GetChilds();
        foreach (var item in childList)
        {
            if (item.CompareTag("ItemSymbol"))
            {
                item.SetActive(true);
                break;
            }
        }
    }

    public void ShowOpenChestSymbol(string tileMapId)
    {
        if (_maskDictionary.ContainsKey(tileMapId))
        {
            var obj = _maskDictionary[tileMapId];
            var childList = obj.GetChilds();
            foreach (var item in childList)
            {
                //swap item symbol
                if (item.CompareTag("ItemSymbol") && item.activeSelf)
                {
                    item.SetActive(false);
                }
                else if (item.CompareTag("ItemSymbol"))
                {
                    item.SetActive(true);
                }
            }
        }
    }
}
