/*
 * Keeps a boss encounter dormant until the player walks into its trigger, then stores the boss
 * state as true in the Serializer and sends one message to every linked ITriggerable. Awake
 * decides whether the object stays active at all. If a condition id is set, that condition entry
 * must be stored as true. The boss entry itself must still be false. If either check fails, the
 * GameObject is deactivated for the scene. Once OnTriggerEnter2D has stored the boss state as
 * true, every later Awake for the same _bossId takes the deactivation path.
 */
using System.Collections.Generic;
using UnityEngine;

public class AwakeEntity : MonoBehaviour
{
    [SerializeField]
    private string _bossId;

    // Entity to be put to sleep until one condition is met when entering the trigger
    [SerializeField]
    private string _optionalConditionId = "";
    
    [SerializeField]
    private SerializationType _serializationType;

    // the list of Objects to trigger once the boss has triggered this
    [SerializeField]
    private List<GameObject> _triggerableObjects = new List<GameObject>();
    
    [SerializeField]
    private string _triggerMessage = "awake";

    // if it already has been triggered or not
    private bool _triggered;
    
    // Internal list of ITriggerable which is populated during Awake
    private List<ITriggerable> _triggerables = new List<ITriggerable>();

    private void Awake()
    {
        var serializer = Serializer.Instance;
        // Handle this object if it has Condition refID set to enable and disable the entity on awake accordingly
        if (!string.IsNullOrEmpty(_optionalConditionId))
        {
            // if it's not true, it means it has not been triggered yet and we should deactivate it
            if (!HandleOptionalCondition())
            {
                gameObject.SetActive(false);
                // Returning here skips loading the boss entry and collecting triggerables, so a
                // hidden entity registers nothing.
                return;
            }
        }

        // Creates the boss entry when it is absent, so the GetBossState read below has a value.
        serializer.LoadBossIfNotExists(_bossId);

        if (serializer.GetBossState(_bossId))
        {
            gameObject.SetActive(false);
            return;
        }

        foreach (var triggerableObject in _triggerableObjects)
        {
            // Objects without an ITriggerable component are skipped rather than added as null.
            if (triggerableObject.GetComponent<ITriggerable>() is ITriggerable triggerableScript)
            {
                _triggerables.Add(triggerableScript);
            }
        }
    }

    private bool HandleOptionalCondition()
    {
        // Example: type Levers with a lever id that has never been saved gives false, so Awake
        // deactivates the entity.
        switch (_serializationType)
        {
            case SerializationType.TresureChests:
                return HandleTreasureChest();
            case SerializationType.Levers:
                return HandleLevers();
            case SerializationType.Collectibles:
                return HandleCollectibles();
            case SerializationType.Triggers:
                return HandleTriggers();
            case SerializationType.EnvironmentObjects:
                return HandleEnvironmentObjects();
            case SerializationType.Boss:
                return HandleBoss();
            case SerializationType.Npc:
                return HandleNpc();
        }

        // Any SerializationType not listed falls through to false, which Awake treats as an unmet
        // condition.
        return false;
    }

    private bool HandleTreasureChest()
    {
        // Each Handle method returns true only when the entry exists and its stored state is true;
        // the existence check runs first, so an unknown id never reaches the state getter.
        if (!Serializer.Instance.TresureChestExistsAlready(_optionalConditionId))
            return false;
        if (!Serializer.Instance.GetTresureChestState(_optionalConditionId))
            return false;
        return true;
    }

    private bool HandleLevers()
    {
        if (!Serializer.Instance.LeverExistsAlready(_optionalConditionId))
            return false;
        if (!Serializer.Instance.GetLeverState(_optionalConditionId))
            return false;
        return true;
    }

    private bool HandleCollectibles()
    {
        if (!Serializer.Instance.CollectibleExistsAlready(_optionalConditionId))
            return false;
        if (!Serializer.Instance.GetCollectibleState(_optionalConditionId))
            return false;
        return true;
    }

    private bool HandleTriggers()
    {
        if (!Serializer.Instance.TriggerExistsAlready(_optionalConditionId))
            return false;
        if (!Serializer.Instance.GetTriggerState(_optionalConditionId))
            return false;
        return true;
    }

    private bool HandleEnvironmentObjects()
    {
        if (!Serializer.Instance.EnvironmentObjectExistsAlready(_optionalConditionId))
            return false;
        if (!Serializer.Instance.GetEnvironmentObjectState(_optionalConditionId))
            return false;
        return true;
    }

    private bool HandleBoss()
    {
        if (!Serializer.Instance.BossExistsAlready(_optionalConditionId))
            return false;
        if (!Serializer.Instance.GetBossState(_optionalConditionId))
            return false;
        return true;
    }

    private bool HandleNpc()
    {
        if (!Serializer.Instance.NpcExistsAlready(_optionalConditionId))
            return false;
        if (!Serializer.Instance.GetNpcState(_optionalConditionId))
            return false;
        return true;
    }
    
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (_triggered)
            return;
        if (collision.CompareTag("Player"))
        {
            // The boss is persisted before any Trigger call, so it is recorded even if a notified
            // object throws.
            Serializer.Instance.BossChanged(_bossId, true);
            _triggered = true;
            foreach (ITriggerable triggerable in _triggerables)
            {
                triggerable.Trigger(_triggerMessage);
            }
        }
    }
}
