/*
 * Lets the player fire several ITriggerable objects at once by standing in this trigger and
 * pushing up past a threshold. Awake collects the triggerable components and deactivates the
 * object when all of them have already fired. Entering shows a hint, and the up input triggers
 * every target not yet fired with the configured message and halts the player. With resetting
 * enabled, the hint and input return after the reset time while the player stays inside.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultibleInteractionTrigger : MonoBehaviour
{
    [SerializeField]
    private List<GameObject> _assosiatedGameObjects = new List<GameObject>();
    [SerializeField]
    private GameObject InteractionHint;
    [SerializeField]
    private bool _resetAfterTime = true;
    [SerializeField]
    private float _resetTime = 1f;
    [SerializeField]
    private string _triggerMessage = "";
    [SerializeField]
    private float _interactionUpInputTreshhold = 0.9f;

    private Rewired.Player _player0Input;
    private Transform _hintPos;
    private GameObject _interactionHint;
    private GameObject _player;

    private bool _isTriggered = false;
    private float _resetTimeStamp = 0f;

    List<ITriggerable> _triggerables = new List<ITriggerable>();

    /// <summary>
    /// instantiates an interactionHint for the player visualisation
    /// </summary>
    public void ShowInteractionHint()
    {
        _interactionHint = Instantiate(InteractionHint, _hintPos.position, Quaternion.identity);
    }

    /// <summary>
    /// deletes the interactionHint
    /// </summary>
    public void DeleteInteractionHint()
    {
        Destroy(_interactionHint);
    }

    private void Awake()
    {
        foreach (GameObject g in _assosiatedGameObjects)
        {
            ITriggerable o = g.GetComponent<ITriggerable>();
            // Objects without an ITriggerable are skipped, so _triggerables can be shorter than
            // the inspector list.
            if(o != null)
            {
                _triggerables.Add(o);
            }
        }

        // An empty list also counts as all triggered and switches the object off.
        if (TriggerablesAlreadyTriggered())
        {
            gameObject.SetActive(false);
            return;
        }

        _hintPos = transform.GetChild(0);
        _player0Input = Rewired.ReInput.players.GetPlayer("Player0");
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {

        // This is checked on every entry of any collider, so once all targets have fired the
        // trigger turns itself off.
        if (TriggerablesAlreadyTriggered())
        {
            gameObject.SetActive(false);
            return;
        }

        if (collision.gameObject.CompareTag("Player"))
        {
            _player = collision.gameObject;
            _isTriggered = true;
            ShowInteractionHint();
        }
    }

    private void Update()
    {
        // Nothing runs while the player is outside, so the reset branch never re-arms without the
        // player present.
        if(_player == null)
        {
            return;
        }

        if (_isTriggered)
        {
            if (_player0Input.GetAxis("MoveVertical") > _interactionUpInputTreshhold)
            {
                DeleteInteractionHint();
                //call all triggerables
                foreach(ITriggerable t in _triggerables)
                {
                    if (!t.HasAlreadyBeenTriggered())
                    {
                        t.Trigger(_triggerMessage);
                    }
                }

                EntityController controller = _player.GetComponent<EntityController>();
                controller.StopMoving(true);
                controller.ClearForcePool();

                // With a reset time of 1 and a press at 5s, the hint reappears after 6s, and an up
                // input still held at that point fires again.
                _resetTimeStamp = Time.time + _resetTime;
                _isTriggered = false;
            }
        }
        else
        {
            if(Time.time > _resetTimeStamp && _resetAfterTime)
            {
                _isTriggered = true;
                ShowInteractionHint();
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("Player"))
        {
            _player = null;
            _isTriggered = false;
            if (_interactionHint != null)
            {
                DeleteInteractionHint();
            }
        }
    }

    /// <summary>
    /// Checks if all the assosiated triggerables already been triggered
    /// </summary>
    /// <returns></returns>
    private bool TriggerablesAlreadyTriggered()
    {
        foreach (ITriggerable triggerable in _triggerables)
        {
            if (!triggerable.HasAlreadyBeenTriggered())
            {
                return false;
            }
        }
        return true;
    }
}
