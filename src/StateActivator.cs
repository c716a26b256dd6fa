/*
 * Grants the player one StateType when they touch this pickup, once per save. Awake hides the
 * pickup and its associated object if the collectible id is already saved. Otherwise it starts the
 * dialog mission ahead of time. On pickup it stops the player, clears forces, adds the state,
 * saves the collectible, updates the map symbol, registers the dialog and hides both objects.
 */
using FMODUnity;
using UnityEngine;

public class StateActivator : MonoBehaviour
{
    [SerializeField] private GameObject _assosiatedGameObject;
    [SerializeField] private StateType _stateType;
    [SerializeField] private string _collectibleId;
    [SerializeField] private string _mapTileId;
    [SerializeField] private DialogCommandConatiner _dialogCommand;
    [SerializeField] [EventRef] private string _collectSound;
    
    private DialogContainer _dialogContainer;

    private void Awake()
    {
        Serializer.Instance.LoadCollectibleIfNotExists(_collectibleId);

        if (Serializer.Instance.GetCollectibleState(_collectibleId))
        {
            gameObject.SetActive(false);
            _assosiatedGameObject.SetActive(false);
            return;
        }
        
        // Add Dialog
        if (_dialogCommand != null)
        {
            // The mission starts when the scene loads for an uncollected pickup, so the container
            // is ready for registration on pickup.
            _dialogContainer = StoryManager.Instance.StartMission(_dialogCommand.MissionId, _dialogCommand.MissionType);
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            RuntimeManager.PlayOneShotAttached(_collectSound, gameObject);
            var entityController = collision.GetComponent<EntityController>();
            entityController.StopMoving(true);
            entityController.ClearForcePool();
            // Only the single configured state is added per pickup.
            entityController.AddState(_stateType);

            //saveState
            Serializer.Instance.CollectibleChanged(_collectibleId, true);

            //map
            MapManager.Instance.ShowOpenChestSymbol(_mapTileId);

            //dialog
            if (_dialogContainer != null)
            {
                EventManager.Instance.RegisterDialogCommandWithContainer(_dialogContainer, collision.gameObject);
            }
            // Hiding this object stops further trigger calls, so the state is granted once per
            // load.
            gameObject.SetActive(false);
            _assosiatedGameObject.SetActive(false);
        }
    }
}
