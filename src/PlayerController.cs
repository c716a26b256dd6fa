using System.Collections.Generic;
using Rewired;
using UnityEngine;

/// <summary>
/// The player's brain: reads Rewired's "Player0" InGame actions once a frame and drives the
/// EntityController beside it. Before reading, it lets InputManager react to the game state, which
/// also enables the InGame map only while the game is in play. DidAction tells others what was
/// done this frame, whichever Update runs first.
/// </summary>
[RequireComponent(typeof(EntityController))]
public class PlayerController : MonoBehaviour
{
    [SerializeField] private EntityController _entityController;

    /// <summary>
    /// MoveVertical at or below minus this value counts as ducking.
    /// </summary>
    [SerializeField] private float _duckThreshold = 0.5f;

    private Rewired.Player _player0Input;
    private HashSet<InputType> _actions = new HashSet<InputType>();
    private int _readFrame = -1;

    private void Awake()
    {
        if (_entityController == null)
        {
            _entityController = GetComponent<EntityController>();
        }
        _player0Input = ReInput.players.GetPlayer("Player0");
    }

    private void Update()
    {
        ReadInput();
    }

    /// <summary>
    /// Whether the action was done this frame.
    /// </summary>
    public bool DidAction(InputType inputType)
    {
        ReadInput();
        return _actions.Contains(inputType);
    }

    /// <summary>
    /// Runs once a frame: reads the actions and hands them to the EntityController. A dead player
    /// is not driven.
    /// </summary>
    private void ReadInput()
    {
        if (_readFrame == Time.frameCount)
        {
            return;
        }
        _readFrame = Time.frameCount;
        _actions.Clear();

        InputManager.Instance.GameStateChange();

        float moveAxis = _player0Input.GetAxis("MoveHorizontal");
        if (Mathf.Abs(moveAxis) > .001f)
        {
            _actions.Add(InputType.Move);
        }
        if (_player0Input.GetAxis("MoveVertical") <= -_duckThreshold)
        {
            _actions.Add(InputType.Duck);
        }
        if (_player0Input.GetButtonDown("Jump"))
        {
            _actions.Add(InputType.Jump);
        }
        if (_player0Input.GetButtonUp("Jump"))
        {
            _actions.Add(InputType.ReleaseJump);
        }
        if (_player0Input.GetButtonDown("Attack"))
        {
            _actions.Add(InputType.Attack);
        }
        if (_player0Input.GetButtonDown("Dash"))
        {
            _actions.Add(InputType.Dash);
        }
        if (_player0Input.GetButtonDown("FireCombustion"))
        {
            _actions.Add(InputType.FireCombustion);
        }
        if (_player0Input.GetButtonDown("FireRecall"))
        {
            _actions.Add(InputType.FireRecall);
        }

        if (_entityController.IsDead)
        {
            _entityController.Move(0);
            return;
        }

        _entityController.Move(moveAxis);

        // Duck and jump on a one-way platform drops through it (OneWayPlatform reacts), so the
        // entity does not jump then.
        if (_actions.Contains(InputType.Jump) && !(_actions.Contains(InputType.Duck) && IsOnOneWayPlatform()))
        {
            _entityController.Jump();
        }
        if (_actions.Contains(InputType.ReleaseJump))
        {
            _entityController.ReleaseJump();
        }
        if (_actions.Contains(InputType.Attack))
        {
            _entityController.Attack<NormalAttack>();
        }
        if (_actions.Contains(InputType.Dash))
        {
            _entityController.Dash();
        }
        if (_actions.Contains(InputType.FireCombustion))
        {
            _entityController.Attack<FireCombustion>();
        }
        if (_actions.Contains(InputType.FireRecall))
        {
            _entityController.Attack<FireRecall>();
        }
    }

    private bool IsOnOneWayPlatform()
    {
        GameObject ground = _entityController.GetGround();
        return ground != null && ground.GetComponent<OneWayPlatform>() != null;
    }
}
