/*
 * Groups scene-wide event helpers under one lazily created singleton. One helper rolls a random
 * item drop. The others wrap their arguments in a scripted command and pass it to the target
 * entity's ScriptedPlayerControl, which receives it through RegisterCommand.
 */
using UnityEngine;

public class EventManager : MonoBehaviour
{
    private static EventManager instance;
    /// <summary>
    /// Same lazy creation as the other managers: a named object parented under the shared
    /// "Singletons" root.
    /// </summary>
    public static EventManager Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject();
                instance = go.AddComponent<EventManager>();
                go.name = "EventManager";

                GameObject singletons = GameObject.FindGameObjectWithTag("Singletons");
                if (singletons == null)
                {
                    singletons = new GameObject();
                    singletons.name = "ProvingPathSingletons";
                    singletons.tag = "Singletons";
                    ResetManager.Instance.AddToDontDestroy(singletons);
                    DontDestroyOnLoad(singletons);
                }
                go.transform.parent = singletons.transform;
            }
            return instance;
        }
    }

    void Awake()
    {
        instance = instance == null ? this : instance;
    }    

    /// <summary>
    /// Spawns the item only when a uniform roll in [0, 1] is at most dropChance; for example, 0.25
    /// drops on about a quarter of calls, and 1 drops on every call.
    /// </summary>
    public void SpawnDrop(Vector2 position, float dropChance, int dropAmount, Drop drop = Drop.Heart)
    {
        float probability = Random.Range(0.0f, 1.0f);

        if (dropChance >= probability)
        {
            // The prefab path is "Items/" plus the enum name, so each Drop value needs a prefab of
            // that name.
            GameObject itemObj = Resources.Load<GameObject>("Items/" + drop.ToString());

            // Placed one unit above the given point at z = -1; every drop prefab must carry a
            // Heart component, and only heart drops receive dropAmount as their HP amount.
            Heart item = Instantiate(itemObj, new Vector3(position.x, position.y + 1, -1), Quaternion.identity).GetComponent<Heart>();
            item.SetDropType(drop);
            if(drop == Drop.Heart)
                item.SetHpAmount(dropAmount);
            } 
        
    }

    /// <summary>
    /// Builds a MoveCommand for the entity; the entity must have a ScriptedPlayerControl.
    /// </summary>
    public void RegisterMoveCommand(float distance, float moveValue, GameObject entity)
    {
        ScriptedPlayerControl entityControl = entity.GetComponent<ScriptedPlayerControl>();
        MoveCommand moveCmd = new MoveCommand(distance, moveValue, entity);
        entityControl.RegisterCommand(moveCmd);
    }

    /// <summary>
    /// Builds a dialog command from a mission id and type; RegisterDialogCommandWithContainer
    /// builds one from a ready container instead.
    /// </summary>
    public void RegisterDialogCommand(string missionId, MissionType missionType, GameObject entity)
    {
        ScriptedPlayerControl entityControl = entity.GetComponent<ScriptedPlayerControl>();
        DialogCommand dialogCmd = new DialogCommand(missionId, missionType, entity);
        entityControl.RegisterCommand(dialogCmd);
    }

    public void RegisterDialogCommandWithContainer(DialogContainer dialogContainer, GameObject entity)
    {
        ScriptedPlayerControl entityControl = entity.GetComponent<ScriptedPlayerControl>();
        DialogCommand dialogCmd = new DialogCommand(dialogContainer, entity);
        entityControl.RegisterCommand(dialogCmd);
    }

    public void RegisterCameraPointCommand(float moveValue, float speed, CamPointDirection direction, float duration, GameObject entity)
    {
        GameObject camPoint = null;
        // Iterating a Transform visits only direct children, so the camera point must be an
        // immediate child tagged "CameraPoint"; the first match is used.
        foreach (Transform child in entity.transform)
        {
            if (child.CompareTag("CameraPoint"))
            { 
                camPoint = child.gameObject;
                break;
            }
        }

        if (camPoint == null)
        {
            // With no camera point, nothing is registered and only a log line marks it.
            Debug.Log("No camPoint as child of entity!");
            return;
        }

        ScriptedPlayerControl entityControl = entity.GetComponent<ScriptedPlayerControl>();
        CameraPointCommand camPointCmd = new CameraPointCommand(speed,moveValue, direction, duration, camPoint, entity);
        entityControl.RegisterCommand(camPointCmd);

    }

    /// <summary>
    /// Like RegisterCameraPointCommand, but it moves toward a target position and can move back
    /// afterwards.
    /// </summary>
    public void RegisterCameraPointCommandAdvanced(Vector2 target, float speed, float duration, GameObject entity, bool moveBack)
    {
        GameObject camPoint = null;
        foreach (Transform child in entity.transform)
        {
            if (child.CompareTag("CameraPoint"))
            {
                camPoint = child.gameObject;
                break;
            }
        }

        if (camPoint == null)
        {
            Debug.Log("No camPoint as child of entity!");
            return;
        }

        ScriptedPlayerControl entityControl = entity.GetComponent<ScriptedPlayerControl>();
        AdvancedCamPointCommand camPointCmd = new AdvancedCamPointCommand(speed, target, duration, camPoint, entity, moveBack);
        entityControl.RegisterCommand(camPointCmd);

    }

    /// <summary>
    /// Registers a CustomDialogCommand that carries the given container.
    /// </summary>
    public void RegisterCustomDialogCommand(DialogContainer dialogContainer, GameObject entity)
    {
        ScriptedPlayerControl entityControl = entity.GetComponent<ScriptedPlayerControl>();
        CustomDialogCommand dialogCmd = new CustomDialogCommand(dialogContainer, entity);
        entityControl.RegisterCommand(dialogCmd);
    }
}
