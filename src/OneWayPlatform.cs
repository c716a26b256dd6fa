/*
 * Lets the player drop through this one-way platform. While the player stands on this object and
 * presses duck and jump together, the effector's rotational offset is set to 180 so the player
 * falls through. The offset goes back to 0 once the player is one collider height below the
 * platform or more than _heightOffset above it.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class OneWayPlatform : MonoBehaviour
{
    private EntityController _player;
    private PlatformEffector2D _effector;
    private float _playerHeight;

    private PlayerController _playerController;

    private float _heightOffset = 0.5f;

    // Start is called before the first frame update
    void Start()
    {
        _playerController = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerController>();
        _effector = GetComponent<PlatformEffector2D>();
        _player = GameObject.FindGameObjectWithTag("Player")?.GetComponent<EntityController>();
        _playerHeight = _player.GetComponent<BoxCollider2D>().size.y;
    }

    // Update is called once per frame
    void Update()
    {
        if (_player == null)
            return;

        // The drop only works while GetGround reports this exact platform, so duck plus jump on
        // other ground does not flip it.
        if (_player.GetGround() == gameObject)
        {
            if (_playerController.DidAction(InputType.Duck) && _playerController.DidAction(InputType.Jump))
            {
                _effector.rotationalOffset = 180;
            }
        }

        // Example: a platform at y 10 and a player collider height of 2 restore the offset once
        // the player is below y 8.
        if (_player.transform.position.y < transform.position.y - _playerHeight)
        {
            _effector.rotationalOffset = 0;
        }                                       

        if (_player.transform.position.y > transform.position.y + _heightOffset)
        {
            _effector.rotationalOffset = 0;
        }
    }


}
