/*
 * Starts a mission's dialog when an object tagged Player enters this 2D trigger.
 */
using UnityEngine;

public class DialogTrigger : MonoBehaviour
{
    [SerializeField] private MissionType _missionType;
    [SerializeField] public string _missionId;

    private bool _active;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // _active blocks a second start while the player stays inside, and leaving clears it. A
        // null dialog leaves _active false, so the next entry asks StoryManager again.
        if(!_active && collision.CompareTag("Player"))
        {
            var dialog = StoryManager.Instance.StartMission(_missionId, _missionType);
            if(dialog == null)
            {
                return;
            }
            InputManager.Instance.ChangeStateTo(GameState.Dialog);
            DialogManager.Instance.StartDialog(dialog);
            _active = true;
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            _active = false;
        }
    }
}
