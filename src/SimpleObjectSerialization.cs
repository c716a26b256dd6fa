/*
 * Hides an object at load time when its saved state for _id is true, using _serializationType to
 * choose the Serializer category. Each handler first asks the Serializer to register the id if it
 * is missing and then reads that category's state. A saved true state deactivates the object, and
 * a value with no case leaves it active.
 */
using UnityEngine;
public class SimpleObjectSerialization : MonoBehaviour
{
    [SerializeField] private string _id;
    [SerializeField] private SerializationType _serializationType;
    private void Awake()
    {
        // Running in Awake means a hidden object is switched off before its first frame.
        switch (_serializationType)
        {
            case SerializationType.TresureChests:
                HandleTreasureChest();
                break;
            case SerializationType.Levers:
                HandleLevers();
                break;
            case SerializationType.Collectibles:
                HandleCollectibles();
                break;
            case SerializationType.Triggers:
                HandleTriggers();
                break;
            case SerializationType.EnvironmentObjects:
                HandleEnvironmentObjects();
                break;
            case SerializationType.Boss:
                HandleBoss();
                break;
            case SerializationType.Npc:
                HandleNpc();
                break;
            default:
                break;
        }
    }

    private void HandleTreasureChest()
    {
        Serializer.Instance.LoadChestIfNotExists(_id);
        if (Serializer.Instance.GetTresureChestState(_id))
        {
            // An object deactivated in Awake gets no Start or Update calls until something
            // activates it again. The same applies to every handler below.
            gameObject.SetActive(false);
        }
    }

    private void HandleLevers()
    {
        Serializer.Instance.LoadLeverIfNotExists(_id);
        if (Serializer.Instance.GetLeverState(_id))
        {
            gameObject.SetActive(false);
        }
    }

    private void HandleCollectibles()
    {
        Serializer.Instance.LoadCollectibleIfNotExists(_id);
        if (Serializer.Instance.GetCollectibleState(_id))
        {
            gameObject.SetActive(false);
        }
    }

    private void HandleTriggers()
    {
        Serializer.Instance.LoadTriggerIfNotExists(_id);
        if (Serializer.Instance.GetTriggerState(_id))
        {
            gameObject.SetActive(false);
        }
    }

        /// <summary>
        /// The extra indentation here and in HandleBoss does not change behaviour.
        /// </summary>
        private void HandleEnvironmentObjects()
    {
        Serializer.Instance.LoadEnvironmentObjectIfNotExists(_id);
        if (Serializer.Instance.GetEnvironmentObjectState(_id))
        {
            gameObject.SetActive(false);
        }
    }

        private void HandleBoss()
    {
        Serializer.Instance.LoadBossIfNotExists(_id);
        if (Serializer.Instance.GetBossState(_id))
        {
            gameObject.SetActive(false);
        }
    }

    private void HandleNpc()
    {
        Serializer.Instance.LoadNpcIfNotExists(_id);
        if (Serializer.Instance.GetNpcState(_id))
        {
            gameObject.SetActive(false);
        }
    }
}
