/*
 * Relays triggers to a set of listed objects. Awake caches each object's first ITriggerable
 * component and skips objects without one. TriggerAll sends an empty message, and SendMessageToAll
 * forwards the given one.
 */
using System.Collections.Generic;
using UnityEngine;

public class Trigger : MonoBehaviour
{
    [SerializeField] private List<GameObject> _triggerableObjects = new List<GameObject>();
    private List<ITriggerable> _triggerables = new List<ITriggerable>();

    public virtual void Awake()
    {
        foreach (GameObject obj in _triggerableObjects)
        {
            ITriggerable triggerable = obj.GetComponent<ITriggerable>();
            // Objects without an ITriggerable are dropped silently, so they never receive
            // triggers.
            if (triggerable != null) _triggerables.Add(triggerable);
        }
    }

    public virtual void TriggerAll()
    {
        foreach (ITriggerable triggerable in _triggerables)
        {
            triggerable.Trigger("");
        }
    }

    public virtual void SendMessageToAll(string message)
    {
        foreach (ITriggerable triggerable in _triggerables)
        {
            triggerable.Trigger(message);
        }
    }

}
