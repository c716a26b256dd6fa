/*
 * Remembers that the player passed through this trigger when _shouldSerialize is set. Player entry
 * saves the trigger id, and on load the object is deactivated if that id is already saved.
 */
using UnityEngine;
public class TriggerSerialization : MonoBehaviour
{
    [SerializeField] private string _triggerId;
    [SerializeField] private bool _shouldSerialize;

    private void Awake()
    {
        if (!_shouldSerialize) return;

        Serializer.Instance.LoadTriggerIfNotExists(_triggerId);

        if (Serializer.Instance.GetTriggerState(_triggerId))
        {
            gameObject.SetActive(false);
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (!_shouldSerialize) return;

        if(collision.CompareTag("Player"))
        {
            Serializer.Instance.TriggerChanged(_triggerId, true);
        }
    }
}
