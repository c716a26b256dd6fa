/*
 * Makes the beetle patrol the ground. Each frame it is grounded, it asks AiHelperFunctions how far
 * the wall ahead is and how deep the drop past its front edge is. It turns around when either
 * check fails, then moves one step. When it is first hit, it also turns to face the player. It
 * relies on Controller being assigned in the inspector and on an object tagged "Player" existing
 * at Awake.
 */
using UnityEngine;

public class BasicBeetle : MonoBehaviour
{
    public EntityController Controller;

    private bool _moveRight = true;
    private StateType _lastState = StateType.Idle;

    [SerializeField]
    private float _rayVerticalLength;
    [SerializeField]
    private float _rayHorizontalLength;

    private AiHelperFunctions _aiHelper;
    private BoxCollider2D _entityCollider;


    private void Awake()
    {
        if (Controller.IsMovingRight() == false)
        {
            _moveRight = false;
        }

        if (_aiHelper == null)
        {
            _aiHelper = new AiHelperFunctions(GameObject.FindGameObjectWithTag("Player"), GetComponent<BoxCollider2D>().size);
        }
    }

    private void Update()
    {
        if (Controller.IsGrounded())
        {
            float wallCheck = _aiHelper.CheckForWall(_moveRight, transform.position);
            float abysmCheck = _aiHelper.CheckForAbysm(_moveRight, transform.position);

            // A wall closer than _rayHorizontalLength, or ground ahead lower than
            // _rayVerticalLength, flips direction. When the 10-unit downward probe finds no
            // ground, CheckForAbysm returns float.MaxValue, so the beetle always turns at a bare
            // edge.
            if (wallCheck < _rayHorizontalLength || abysmCheck > _rayVerticalLength)
            {
                _moveRight = !_moveRight;
            }

            Controller.Move(_moveRight ? 1 : -1 );

            // Extra check if the entity was hit to turn around
            if (_lastState != StateType.Hit && Controller.GetCurrentState() == StateType.Hit)
            {
                // This runs only on the first frame the state changes to Hit, because _lastState
                // still holds the old state. The beetle then turns toward the player if it was
                // facing away.
                if (!_aiHelper.IsLookingInPlayerDirection(_moveRight, transform.position))
                {
                    _moveRight = !_moveRight;
                }
            }

            _lastState = Controller.GetCurrentState();
        }
    }
}
