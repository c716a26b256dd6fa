/*
 * Queues a scripted sequence of move, dialog and camera commands with the EventManager when the
 * player enters this trigger. Awake prepares everything once: it switches itself off when its
 * serialized trigger has already fired, resets the counters of dialog missions and starts a
 * mission for each dialog command. It then sorts all commands by CommandOrder. On entry the player
 * is stopped, the sorted commands are registered, and the trigger state is saved when
 * serialization is on. A one-time trigger then deactivates itself.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class CommandTrigger : MonoBehaviour
{
    [SerializeField]
    private List<MoveCommandContainer> _moveCommands = new List<MoveCommandContainer>();
    [SerializeField]
    private List<DialogCommandConatiner> _dialogCommands = new List<DialogCommandConatiner>();
    [SerializeField]
    private List<CameraPointCommandConatiner> _cameraPointCommands = new List<CameraPointCommandConatiner>();
    [SerializeField]
    private List<CameraPointCommandConatinerAdvanced> _cameraPointCommandsAdv = new List<CameraPointCommandConatinerAdvanced>();

    [SerializeField]
    private string _triggerId;
    [SerializeField]
    private bool _shouldSerialize = false;
    /// <summary>
    /// When false, the trigger stays active and registers the whole sequence again on every player
    /// entry.
    /// </summary>
    public bool IsOneTimeTrigger = false;

    List<CommandContainer> _orderdByCommandOrder = new List<CommandContainer>();
    List<DialogContainer> _dialogContainers = new List<DialogContainer>();

    private void Awake()
    {
        if (_shouldSerialize)
        {
            Serializer serializer = Serializer.Instance;
            serializer.LoadTriggerIfNotExists(_triggerId);
            // A saved true state means this sequence already ran, so the object is switched off
            // before any missions are started.
            if (serializer.GetTriggerState(_triggerId))
            {
                gameObject.SetActive(false);
                return;
            }
        }

        foreach (DialogCommandConatiner d in _dialogCommands)
        {
            // Only counters other than -1 are reset to 0, so a value of -1 stays as it is.
            if(Serializer.Instance.GetMissionCounter(d.MissionId) != -1)
            {
                Serializer.Instance.ResetMissionCounter(d.MissionId, 0);
            }
        }

        //we want to order all commands by their ordernumber to ensure the correct execution of the commands
        List<CommandContainer> commandList = new List<CommandContainer>();
        foreach (MoveCommandContainer m in _moveCommands)
        {
            commandList.Add(m);
        }
        StoryManager manager = StoryManager.Instance;
        //Load dialog instances
        foreach (DialogCommandConatiner d in _dialogCommands)
        {
            commandList.Add(d);
            // Dialog containers are kept in _dialogCommands order, so each command's container
            // stands at its own index.
            _dialogContainers.Add(manager.StartMission(d.MissionId, d.MissionType));
        }

        foreach (CameraPointCommandConatiner c in _cameraPointCommands)
        {
            commandList.Add(c);
        }

        foreach (CameraPointCommandConatinerAdvanced c in _cameraPointCommandsAdv)
        {
            commandList.Add(c);
        }

        // OrderBy is stable, so commands with equal CommandOrder keep their insertion order:
        // moves, then dialogs, then camera points, then advanced camera points. For example Move
        // 2, Dialog 1 and CameraPoint 1 run as Dialog, CameraPoint, Move.
        _orderdByCommandOrder = commandList.OrderBy(c => c.CommandOrder).ToList();
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            EntityController controller = collision.GetComponent<EntityController>();
            controller.StopMoving(true);
            controller.ClearForcePool();

            RegisterCommands(collision.gameObject);

            if (_shouldSerialize)
            {
                // Awake reads this saved state on the next load to skip the trigger.
                Serializer.Instance.TriggerChanged(_triggerId, true);
            }
            if (IsOneTimeTrigger)
            {
                gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Register the commands at the eventmanager in the predefined order
    /// </summary>
    /// <param name="obj"></param>
    private void RegisterCommands(GameObject obj)
    {
        EventManager eventManager = EventManager.Instance;

        //go through all commands in the specified execution order
        foreach (CommandContainer c in _orderdByCommandOrder)
        {
            // Each container is cast to the concrete type that matches its CommandType, and a type
            // with no case is skipped.
            switch (c.CommandType)
            {
                case CommandType.Move:
                    MoveCommandContainer m = (MoveCommandContainer)c;

                    eventManager.RegisterMoveCommand(m.Distance, m.MoveValue, obj);
                    break;
                case CommandType.Dialog:
                    eventManager.RegisterDialogCommandWithContainer(_dialogContainers[_dialogCommands.IndexOf((DialogCommandConatiner)c)], obj);
                    break;
                case CommandType.CameraPoint:
                    CameraPointCommandConatiner cConc = (CameraPointCommandConatiner)c;
                    eventManager.RegisterCameraPointCommand(cConc.MoveValue, cConc.Speed, cConc.Direction, cConc.Duration, obj);
                    break;
                case CommandType.CameraPointAdvanced:
                    CameraPointCommandConatinerAdvanced cConca = (CameraPointCommandConatinerAdvanced)c;
                    eventManager.RegisterCameraPointCommandAdvanced(cConca.Target, cConca.Speed, cConca.Duration, obj, cConca.MoveBack);
                        break;
                default:
                    break;
            }
        }
    }
}
