/*
 * Hides itself when the serializer holds a true state for its NPC, and sets that state to true the
 * first time the player enters its trigger.
 */
using UnityEngine;

public class NpcDeactivator : MonoBehaviour
{
    [SerializeField] private string _npcId;
    private bool _active = true;

    private void Awake()
    {
        // Ids the serializer does not know yet leave the object active.
        if (Serializer.Instance.NpcExistsAlready(_npcId) == false)
        {
            return;   
        }
        
        var state = Serializer.Instance.GetNpcState(_npcId);
        
        if (state)
        {
            gameObject.SetActive(false);
        }
    }
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player") && _active)
        {
            // Only the first entry reports the change.
            _active = false;
            
            Serializer.Instance.NpcChanged(_npcId, true);
        }
    }
}
