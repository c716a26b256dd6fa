/*
 * Gives the player one or more named skills when they touch this pickup, once per save. Awake
 * hides the pickup and its associated object if the collectible id is already saved. Otherwise it
 * starts the dialog mission so the returned container can be registered on pickup. On pickup it
 * stops the player, clears the player's forces, adds the skills, saves the collectible, updates
 * the map symbol and then hides both objects.
 */
using FMODUnity;
using System.Collections.Generic;
using UnityEngine;

public class SkillActivator : MonoBehaviour
{
    [SerializeField] private GameObject _assosiatedGameObject;
    [SerializeField] private List<string> _skillNames;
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

        //Add Dialog
        if (_dialogCommand != null)
        {
            // The mission starts when the scene loads for an uncollected pickup, not when the item
            // is taken.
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
            // Skills are added in list order, one AddSkill call per name.
            foreach (var skillName in _skillNames)
            {
                entityController.AddSkill(skillName);
            }

            //saveState
            Serializer.Instance.CollectibleChanged(_collectibleId, true);

            //map
            MapManager.Instance.ShowOpenChestSymbol(_mapTileId);

            //dialog
            if (_dialogContainer != null)
            {
                EventManager.Instance.RegisterDialogCommandWithContainer(_dialogContainer, collision.gameObject);
            }

            // Disabling this object stops further trigger calls, so the skills are granted once
            // per load.
            gameObject.SetActive(false);
            _assosiatedGameObject.SetActive(false);
        }
    }
}
