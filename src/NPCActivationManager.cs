using UnityEngine;

/// <summary>
/// Activates an inactive NPC from saved state when its id has been saved before.
/// </summary>
public class NPCActivationManager : MonoBehaviour
{
    [SerializeField]
    private GameObject _associatedNpc;
    [SerializeField]
    private string _associatedNpcId;

    private void Awake()
    {
        //checking if the npc was in an activated state when it was lastly serialized
        if (!Serializer.Instance.NpcExistsAlready(_associatedNpcId))
        {
            return;
        }
        else
        {
            // Activates when the saved state is false; a missing id leaves the NPC as placed.
            if (!_associatedNpc.activeSelf && !Serializer.Instance.GetNpcState(_associatedNpcId))
            {
                _associatedNpc.SetActive(true);
            }
        }
    }
}
