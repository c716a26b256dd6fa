using UnityEngine;

//this class should be attached to a child gameObject of an GameObject that needs to be triggered when the player
//stands in the trigger area and pushes up

public class InteractionTrigger : MonoBehaviour
{
    [SerializeField]
    private float _interactionUpInputTreshhold = 0.9f;

    private Rewired.Player _player0Input;
    public GameObject InteractionHint;
    private Transform _hintPos;
    public GameObject AssosiatedGameObject;
    public bool ResetAfterTriggerExit = false;
    [SerializeField]
    private bool _activateNpc = false;

    private GameObject _interactionHint;
    private ITriggerable _triggerableScript;
    private GameObject _player;

    private bool _isTriggered = false;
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
        // An unassigned AssosiatedGameObject is left to Start, which switches the trigger off.
        if (AssosiatedGameObject != null)
            _triggerableScript = AssosiatedGameObject.GetComponent<ITriggerable>();
        _hintPos = transform.GetChild(0);
        // Input is read from the Rewired player registered as "Player0".
        _player0Input = Rewired.ReInput.players.GetPlayer("Player0");
    }

    private void Start()
    {
        if (AssosiatedGameObject == null)
        {
            gameObject.SetActive(false);
            return;
        }

        //Deactivates the InteractionTrigger when the NPC assigned to it is not activated at game start
        //NPC Activation is handled by the NPCActivationManager
        if (!_activateNpc && !AssosiatedGameObject.activeSelf)
        {
            gameObject.SetActive(false);
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Fails loudly on contact when the associated object has no ITriggerable component.
        if (_triggerableScript == null)
        {
            throw new System.Exception("AssosiatedGameObject needs to implement ITriggerable");
        }

        if (collision.gameObject.CompareTag("Player") && !_triggerableScript.HasAlreadyBeenTriggered())
        {
            _player = collision.gameObject;
            _isTriggered = true;
            ShowInteractionHint();
        }
    }

    private void Update()
    {
        if (_isTriggered && !_triggerableScript.HasAlreadyBeenTriggered())
        {
            // MoveVertical must exceed the threshold, by default 0.9, which means nearly full up.
            if (_player0Input.GetAxis("MoveVertical") > _interactionUpInputTreshhold)
            {
                DeleteInteractionHint();
                // Triggered first, then the player is stopped, so the target sees the player as it
                // was.
                _triggerableScript.Trigger("");

                EntityController controller = _player.GetComponent<EntityController>();
                controller.StopMoving(true);
                controller.ClearForcePool();

                // Needs leaving and re-entering the area before the hint shows again.
                _isTriggered = false;
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("Player"))
        {
            _player = null;
            _isTriggered = false;
            if(_interactionHint != null)
            {
                DeleteInteractionHint();
            }
            if (ResetAfterTriggerExit)
            {
                // Lets targets become triggerable again after the player leaves.
                _triggerableScript.SetHasAlreadyBeenTriggeredState(false);
            }
        }
    }
}
