/*
 * Controls a burrowing worm enemy with three behaviours: Wait, Move and Attack. While waiting, it
 * unburrows once a player within perception range, and no more than 1.5 above it, is in front of
 * it. It then enables its collider after 0.3 s and stops flying, patrols by turning at walls and
 * drops, and switches to attacking when the player is within attack range while it stands on the
 * ground. During Attack it turns to face the player between hits and falls back to Move when the
 * player leaves range.
 */
using System;
using UnityEngine;

public class Worm : MonoBehaviour
{
	[Header("RayStats")]
	[SerializeField] private float _rayVerticalLength = 1.0f;
	[SerializeField] private float _rayHorizontalLength = 0.4f;

	[Header("Stats")]
	[SerializeField] private float _attackRange = 2.5f;
	/// <summary>
	/// Used only while buried, to decide when to unburrow.
	/// </summary>
	[SerializeField] private float _perceptionRange = 7.0f;

	[Header("Time Stats")]
	[SerializeField] private float _waitTimeDuringIdle = 2.0f;
	[SerializeField, Range(0.0f, 1.0f)] private float _waitTimeDuringIdleRandomness = 0.25f;
	[SerializeField] private float _moveTimeDuringIdle = 10.0f;
	[SerializeField, Range(0.0f, 1.0f)] private float _moveTimeDuringIdleRandomness = 0.25f;

	[Header("References")]
	[SerializeField] private BoxCollider2D _collider;
	[SerializeField] private EntityController _entityController;
	// used to turn on sorting order when attacking to, not to draw the ground above
	[SerializeField] private SpriteRenderer _spriteRenderer;

	private static System.Random rng = new System.Random();
	private bool _moveRight = true;
	private AiHelperFunctions _aiHelper;
	/// <summary>
	/// Defaults to Wait, the first enum value.
	/// </summary>
	private WormBehaviour _currentBehaviour;
	private bool _activatedCollider;
	private float _activateColliderTimeStamp;
	private GameObject _player;
	private bool _playerInAttackRange;
	/// <summary>
	/// Makes the first landing after unburrowing set contact damage exactly once.
	/// </summary>
	private bool _isLandedForContactDamage;

	private enum WormBehaviour
	{
		Wait, Move, Attack
	}

	private void Start()
	{
		_player = GameObject.FindGameObjectWithTag("Player");
		if (!_entityController.IsMovingRight())
		{
			_moveRight = false;
		}
		if (_aiHelper == null)
		{
			_aiHelper = new AiHelperFunctions(_player, GetComponent<BoxCollider2D>().size);
		}
		// The collider stays off until the unburrow delay has passed in Move.
		_collider.enabled = false;
	}

	void Update()
	{
		switch (_currentBehaviour)
		{
			case WormBehaviour.Wait:
				// perception ray
				Vector3 dirWP = _moveRight ? Vector3.left * -1 : Vector3.left;
				Debug.DrawRay(transform.position, dirWP * _perceptionRange, Color.cyan);

				if (_player == null)
				{
					return;
				}

				// The player counts as detected when within _perceptionRange and no more than 1.5
				// above the worm.
				_playerInAttackRange = _aiHelper.GetPositionToPlayer(transform.position).magnitude < _perceptionRange &&
					_player.transform.position.y < transform.position.y + 1.5f;

				bool isLookingTowardsPlayer = _aiHelper.IsLookingInPlayerDirection(_moveRight, transform.position);

				if (_playerInAttackRange && isLookingTowardsPlayer)
				{
					_entityController.SendMessageToSkill<UnburrowAttack>("attack");
					_currentBehaviour = WormBehaviour.Move;
					// A raised sorting order draws the worm in front while it emerges.
					_spriteRenderer.sortingOrder = (4);
					_activateColliderTimeStamp = Time.time + 0.3f;
					return;
				}
				break;

			case WormBehaviour.Move:
				// Nothing else happens in Move until the collider time is reached. Then the
				// collider is enabled and the entity stops flying.
				if (!_activatedCollider) {
					if (Time.time > _activateColliderTimeStamp) {
						_activatedCollider = true;
						_collider.enabled = true;
						_entityController.SetFlying(false);
					}
					break;
				}

				Move();

				_playerInAttackRange = _aiHelper.GetPositionToPlayer(transform.position).magnitude < _attackRange &&
					_player.transform.position.y < transform.position.y + 1.5f;

				// An attack starts only on the ground, and movement is halted first.
				if (_playerInAttackRange && _entityController.IsGrounded())
				{
					_currentBehaviour = WormBehaviour.Attack;
					_entityController.StopMoving(true);
					return;
				}
				break;

			case WormBehaviour.Attack:
				_playerInAttackRange = _aiHelper.GetPositionToPlayer(transform.position).magnitude < _attackRange &&
					_player.transform.position.y < transform.position.y + 1.5f;

				isLookingTowardsPlayer = _aiHelper.IsLookingInPlayerDirection(_moveRight, transform.position);

				// The worm leaves Attack when the player is out of range. Between attacks, it
				// flips facing with a tiny move toward the new side. While an attack is running,
				// it does nothing more this frame.
				if (!_playerInAttackRange) {
					_currentBehaviour = WormBehaviour.Move;
				} else if (!isLookingTowardsPlayer && _entityController.GetCurrentState() != StateType.Attack) {
					_moveRight = !_moveRight;
					_entityController.Move(_moveRight ? 0.01f : -0.01f);
				} else if (_entityController.GetCurrentState() == StateType.Attack) {
					break;
				}

				if (_playerInAttackRange)
				{
					_entityController.Attack<NormalAttack>();
				}
				break;
		}
	}

	private void Move()
	{
		// Nothing happens in the air, so the worm neither turns nor moves until it lands.
		if (_entityController.IsGrounded())
		{
			if (!_isLandedForContactDamage) {
				_isLandedForContactDamage = true;
				_entityController.Stats.ContactDamage = 1;
			}

			bool wallAhead = _aiHelper.CheckForWall(_moveRight, transform.position) < _rayHorizontalLength;
			bool abysmAhead = _aiHelper.CheckForAbysm(_moveRight, transform.position) > _rayVerticalLength;

			if (wallAhead || abysmAhead)
			{
				_moveRight = !_moveRight;
			}

			_entityController.Move(_moveRight ? 1 : -1);
		}
	}
}
