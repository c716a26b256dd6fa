/*
 * Hides itself if the serializer already knows its NPC id; otherwise, the first time the player
 * enters its trigger, it asks the serializer to load that NPC.
 */
using UnityEngine;

public class NpcActivator : MonoBehaviour
{
    [SerializeField] private string _npcId;
    
    private bool _active = true;
    
    private void Awake()
    {
        if (Serializer.Instance.NpcExistsAlready(_npcId))
        {
            gameObject.SetActive(false);
        }
    }
    
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player") && _active)
        {
            // Cleared before loading, so later entries do nothing.
            _active = false;
            
            Serializer.Instance.LoadNpcIfNotExists(_npcId);
        }
    }
}
