/*
 * Drives a wolf enemy through four behaviours: wandering, keeping a set distance from the player,
 * attacking, and searching. Each frame it reads perception, lets the state machine pick a
 * behaviour, tries a melee or jump attack, and then steers, turns and jumps for that behaviour.
 * _currentBehaviour, _moveRight and _speed are shared between these steps, so their order within a
 * frame matters. OnValidate draws the same probe geometry that JumpIfNecessary and Attack use.
 */
using System;
using UnityEngine;

public class Wolf : MonoBehaviour
{
	public enum WolfBehaviour { Normal, SurroundPlayer, AttackPlayer, SearchForPlayer }

	[Header("References")]
	[SerializeField] private EntityController _entityController;
	[SerializeField] private BoxCollider2D _collider;
	/// <summary>
	/// Added to Time.time before the modulo by _attackCycleLength, which shifts when this wolf's
	/// attack rounds start. With offset 5 and cycle 20, a round starts near t = 15, 35, 55.
	/// </summary>
	[SerializeField] private float _attackCycleOffset = 0.0f;
	[SerializeField] private SpriteRenderer _spriteRenderer;

	[Header("Movement")]
	[SerializeField] private float _jumpStartDistanceToWall = 2.5f;
	[SerializeField] private float _jumpGapDistance = 4.2f;
	[SerializeField] private float _maxTileHeightToJump = 2.0f;
	[SerializeField] private float _wallDistToTurn = 0.4f;
	[SerializeField] private float _waitTimeDuringIdle = 2.0f;
	/// <summary>
	/// The idle phase lasts base * (1 + r), where r lies between -randomness and +randomness. A 2 s
	/// wait with 0.25 gives 1.5 to 2.5 s.
	/// </summary>
	[SerializeField, Range(0.0f, 1.0f)] private float _waitTimeDuringIdleRandomness = 0.25f;
	[SerializeField] private float _moveTimeDuringIdle = 10.0f;
	[SerializeField, Range(0.0f, 1.0f)] private float _moveTimeDuringIdleRandomness = 0.25f;
	[SerializeField] private float _followTimeAfterPlayerEscaped = 10.0f;
	[SerializeField] private float _lookingInOneDirectionTimeWhenSearchingPlayer = 1.0f;
	/// <summary>
	/// While the wolf is in position or cornered and facing the player, it advances only when the
	/// horizontal distance to the player is below this value.
	/// </summary>
	[SerializeField] private float _corneredThreshold = 3.5f;

	[Header("Attack and Skills")]
	[SerializeField] private float _attackCycleLength = 20.0f;
	/// <summary>
	/// Horizontal offset from the player that SurroundPlayer aims for. Cornering is cleared once
	/// the player is farther away than this.
	/// </summary>
	[SerializeField] private float _maintainDistanceToPlayer = 6.0f;
	[SerializeField] private float _jumpAttackRange = 4.0f;
	[SerializeField] private float _jumpAttackHeight = 1.9f;
	[SerializeField] private float _attackRange = 1.5f;
	/// <summary>
	/// AttackPlayer gives up after this many seconds if the entity never reaches the Attack state.
	/// </summary>
	[SerializeField] private float _maxAttackTime = 4.5f;

	[Header("Perception")]
	[SerializeField] private float _perceptionRangeFront = 15.0f;
	[SerializeField] private float _perceptionRangeBack = 15.0f;

	[Header("Debug")]
	[SerializeField] private float _visibleTimeOnChange = 0.5f;

	private static System.Random rng = new System.Random();
	private bool _grounded = true;
	private bool _moveRight = true;
	/// <summary>
	/// JumpIfNecessary only jumps above 0.15. Turning in place at 0.1 or standing still therefore
	/// never starts a jump.
	/// </summary>
	private float _speed = 1.0f;
	private AiHelperFunctions _aiHelper;
	/// <summary>
	/// Compared with the current state in SwitchBehaviour to find the single frame where the wolf
	/// enters Hit.
	/// </summary>
	private StateType _previousState;
	/// <summary>
	/// Target height of the current jump: Move releases the jump once the wolf rises 0.1 above it.
	/// Abyss jumps set it to float.MaxValue, so they are never released early.
	/// </summary>
	private float _wantToJumpHeight;
	private WolfBehaviour _currentBehaviour;
	private float _behaviourStartedAt;
	private float _playerLastPerceptedTimeStamp = float.MinValue;
	/// <summary>
	/// Target for SearchForPlayer. It is updated only on frames where the player is seen.
	/// </summary>
	private Vector2 _playerLastPerceptedPosition = Vector2.zero;
	private bool _waiting = true;
	private Vector2 _entityToPlayer = Vector2.zero;
	private Vector2 _playerPos = Vector2.zero;
	private bool _playerDetected;
	/// <summary>
	/// Starts at 0, so the first Normal frame begins a phase at once. Because _waiting starts true,
	/// that first phase is a move phase.
	/// </summary>
	private float _nextNormalPhaseAt;
	private bool _attackExecuted;
	private float _attackExecutedTimeStamp = -1.0f;
	private bool _growlExecuted;
	private float _growlExecutedTimeStamp = -1.0f;
	private float _lastGrowledTimestamp;
	private bool _cornered;
	/// <summary>
	/// Hysteresis flag: it is set within 0.1 of the target x and cleared beyond 1.0, and keeps its
	/// value in between, so the wolf doesn't jitter at the edge.
	/// </summary>
	private bool _withinWantedSurroundArea;
	private float _attackStateStartedTimestamp;


	void Awake()
	{
		// The SpriteRenderer found on children replaces whatever was assigned in the inspector.
		_spriteRenderer = gameObject.GetComponentInChildren<SpriteRenderer>();
		// Initial facing is taken from the entity controller, so the wolf's own direction matches
		// it from the first frame.
		if (!_entityController.IsMovingRight())
		{
			_moveRight = false;
		}
		if (_aiHelper == null)
		{
			_aiHelper = new AiHelperFunctions(GameObject.FindGameObjectWithTag("Player"), _collider.size);
		}
	}

	void Update()
	{
		// Perception runs first so that switching, attacking and moving all use this frame's data.
		// _previousState is stored last so that the next frame can detect a change.
		GatherInformation();
		SwitchBehaviour();

		if (_playerDetected && _grounded) {
			Attack();
		}
		Move();

		_previousState = _entityController.GetCurrentState();
	}

	private void GatherInformation()
	{
		// Also requires a vertical velocity below 0.1, so the wolf doesn't count as grounded on
		// the frame it starts rising from a jump.
		_grounded = _entityController.IsGrounded() && _entityController.GetVelocity().y < 0.1f;
		_entityToPlayer = _aiHelper.GetPositionToPlayer(transform.position);
		_playerPos = _aiHelper.GetPlayerPos();

		// Front or back range is picked by whether the wolf currently faces the player. Sight is
		// cast from the origin and from one collider height above it.
		float perceptionRangeFrontBack = _aiHelper.IsLookingInPlayerDirection(_moveRight, transform.position) ?
					_perceptionRangeFront : _perceptionRangeBack;
		Vector3 raySourceWolfPosFaceHeight = transform.position;
		Vector3 raySourceWolfPosBodyHeight = transform.position + new Vector3(0.0f, _collider.size.y, 0.0f);

		_playerDetected = _aiHelper.IsPlayerInSight(
			perceptionRangeFrontBack, raySourceWolfPosFaceHeight, raySourceWolfPosBodyHeight);

		if (_playerDetected)
		{
			_playerLastPerceptedTimeStamp = Time.time;
			_playerLastPerceptedPosition = _playerPos;
		}
	}

	private void SwitchBehaviour()
	{
		// Getting hit forces SearchForPlayer. Because the switch below then runs on the new value,
		// a visible player moves the wolf straight on to SurroundPlayer in the same frame.
		if (_previousState != StateType.Hit && _entityController.GetCurrentState() == StateType.Hit)
		{
			ChangeBehaviourTo(WolfBehaviour.SearchForPlayer);
		}

		switch (_currentBehaviour)
		{

			case WolfBehaviour.Normal:
				_cornered = false;
				if (_playerDetected)
				{
					ChangeBehaviourTo(WolfBehaviour.SurroundPlayer);
				}
				break;

			case WolfBehaviour.AttackPlayer:
				_cornered = false;
				// The attack round ends either once the entity is actually attacking or after
				// _maxAttackTime. It then returns to surrounding if the player is visible, or
				// searches otherwise.
				if (_entityController.GetCurrentState() == StateType.Attack ||
					Time.time - _attackStateStartedTimestamp > _maxAttackTime)
				{
					if (_playerDetected)
					{
						ChangeBehaviourTo(WolfBehaviour.SurroundPlayer);
					}
					else
					{
						ChangeBehaviourTo(WolfBehaviour.SearchForPlayer);
					}
				}
				break;

			case WolfBehaviour.SurroundPlayer:
				if (!_playerDetected)
				{
					ChangeBehaviourTo(WolfBehaviour.SearchForPlayer);
					return;
				}

				// A round starts only in the first 0.1 s of each cycle. With offset 0 and cycle 20
				// that is t in [20, 20.1), [40, 40.1) and so on. The flags are reset so the new
				// round can growl and attack once again.
				if ((Time.time + _attackCycleOffset) % _attackCycleLength < 0.1f)
				{
					_attackExecuted = false;
					_attackExecutedTimeStamp = -1.0f;
					_growlExecuted = false;
					_growlExecutedTimeStamp = -1.0f;
					_attackStateStartedTimestamp = Time.time;
					ChangeBehaviourTo(WolfBehaviour.AttackPlayer);
				}
				break;

			case WolfBehaviour.SearchForPlayer:
				_cornered = false;
				if (_playerDetected)
				{
					ChangeBehaviourTo(WolfBehaviour.SurroundPlayer);
				}
				else if (Time.time - _behaviourStartedAt > _followTimeAfterPlayerEscaped)
				{
					ChangeBehaviourTo(WolfBehaviour.Normal);
				}
				break;
		}
	}

	private bool Attack() {
		// A melee attack fires if a ray in the facing direction reaches the player within
		// _attackRange, or if the straight-line distance is shorter than that range.
		bool PlayerInSight = _aiHelper.CheckForPlayer(_moveRight, _attackRange, transform.position);
		bool PlayerIsClose = _aiHelper.GetPositionToPlayer(transform.position).magnitude < _attackRange;

		if (PlayerInSight || PlayerIsClose) {
			_entityController.Attack<NormalAttack>();

			_attackExecutedTimeStamp = Time.time;
			_attackExecuted = true;
		}
		else if (_currentBehaviour == WolfBehaviour.AttackPlayer && !_attackExecuted)
		{
			// Two segments model the jump arc in front of the wolf. With a collider 1 wide, attack
			// range 1.5, jump range 4 and height 1.9, facing right, they run from (2, 0.95) to
			// (3.25, 1.9) to (4.5, 1.9) relative to the wolf.
			int dir = _moveRight ? 1 : -1;
			float halfWolfBodyWitdh = _collider.size.x * 0.5f;
			Vector2 jumpAttackStart = new Vector2((halfWolfBodyWitdh + _attackRange) * dir, _jumpAttackHeight / 2);
			Vector2 jumpAttackPeak = new Vector2((halfWolfBodyWitdh + _attackRange + (_jumpAttackRange - _attackRange) / 2) * dir, _jumpAttackHeight);
			Vector2 jumpAttackEnd = new Vector2((halfWolfBodyWitdh + _jumpAttackRange) * dir, _jumpAttackHeight);
			Vector2 wolfPos = new Vector2(transform.position.x, transform.position.y);

			jumpAttackStart = wolfPos + jumpAttackStart;
			jumpAttackPeak = wolfPos + jumpAttackPeak;
			jumpAttackEnd = wolfPos + jumpAttackEnd;

			// A jump attack happens only once per round, and only when neither melee check
			// succeeded.
			if (_aiHelper.CheckForPlayerLine(jumpAttackStart, jumpAttackPeak, out RaycastHit2D hit1) ||
				_aiHelper.CheckForPlayerLine(jumpAttackPeak, jumpAttackEnd, out RaycastHit2D hit2))
			{
				_entityController.Attack<JumpAttack>();
				_attackExecutedTimeStamp = Time.time;
				_attackExecuted = true;
			}
		}

		return false;
	}

	private void Move()
	{
		// Both probes look in the facing direction. Their results feed both the jump decision and
		// the turn decision.
		float distanceToNextWall = _aiHelper.CheckForWall(_moveRight, transform.position);
		float abyssDepth = _aiHelper.CheckForAbysm(_moveRight, transform.position);

		bool isJumping = false;
		if (_grounded) {
			isJumping = JumpIfNecessary(distanceToNextWall, abyssDepth);
		}

		// Releasing the jump once above the target height shortens the hop to what the obstacle
		// needs.
		if (!_grounded && transform.position.y > _wantToJumpHeight + 0.1f) {
			_entityController.ReleaseJump();
		}

		// The wolf turns only on the ground and when not jumping this frame: for an abyss deeper
		// than it can climb back, or for a wall closer than _wallDistToTurn.
		bool abysmAhead = (_grounded && !isJumping && abyssDepth > _maxTileHeightToJump + 0.1f);
		bool wallAhead = (_grounded && !isJumping && distanceToNextWall < _wallDistToTurn);
		bool turnAround = abysmAhead || wallAhead;

		switch (_currentBehaviour) {

			case WolfBehaviour.Normal:
				if (turnAround) {
					_moveRight = !_moveRight;
				}

				if (_nextNormalPhaseAt < Time.time) {
					if (_waiting)
					{
						// Example: move time 10, randomness 0.25, NextDouble 0.8 gives r = (1.6 -
						// 1) * 0.25 = 0.15, so the move phase lasts 11.5 s.
						float randFactorMove = ((float)rng.NextDouble() * 2 - 1) * _moveTimeDuringIdleRandomness;
						_nextNormalPhaseAt = Time.time + _moveTimeDuringIdle + _moveTimeDuringIdle * randFactorMove;
						_waiting = false;
					}
					else
					{
						float randFactorWait = ((float)rng.NextDouble() * 2 - 1) * _waitTimeDuringIdleRandomness;
						_nextNormalPhaseAt = Time.time + _waitTimeDuringIdle + _waitTimeDuringIdle * randFactorWait;
						_waiting = true;
					}
				}

				// Waiting stops the wolf only on the ground; while airborne it keeps moving at
				// full speed.
				if (_waiting && _grounded) {
					_speed = 0.0f;
					_entityController.Move(_speed);
					_entityController.StopMoving(false);
				} else {
					_speed = 1.0f;
					_entityController.Move(_moveRight ? _speed : -_speed);
				}
				break;

			case WolfBehaviour.AttackPlayer:
				// Entering the Skill state counts as the growl having happened.
				StateType state = _entityController.GetCurrentState();
				if (state == StateType.Skill) {
					_growlExecuted = true;
					_growlExecutedTimeStamp = Time.time;
				}

				// The steps run in priority order: face the player first, then growl once, then
				// approach once the growl has finished. Turning uses 0.1, which is below the jump
				// threshold.
				if (!_aiHelper.IsLookingInPlayerDirection(_moveRight, transform.position)) {
					_moveRight = !_moveRight;
					_speed = 0.1f;
				} else if (!_growlExecuted) {
					_entityController.Attack<Growl>();
					_speed = 0.0f;
				} else if (state != StateType.Skill) {
					if (!_aiHelper.IsLookingInPlayerDirection(_moveRight, transform.position)) {
						_moveRight = !_moveRight;
					}
					// The wolf closes in until the horizontal gap is within _attackRange. If a
					// wall blocks the way, or once it is close, it stands and growls at most every
					// 2 s.
					if (Mathf.Abs(_entityToPlayer.x) > _attackRange) {
						if (wallAhead) {
							_speed = 0.0f;
							if (Time.time - _lastGrowledTimestamp > 2.0f) {
								_entityController.Attack<Growl>();
								_lastGrowledTimestamp = Time.time;
							}
						} else {
							_speed = 1.0f;
						}
					}
					else
					{
						Debug.Log("Growl?");
						if (Time.time - _lastGrowledTimestamp > 2.0f)
						{
							_entityController.Attack<Growl>();
							_lastGrowledTimestamp = Time.time;
						}
						_speed = 0.0f;
					}
				}

				_entityController.Move(_moveRight ? _speed : -_speed);
				break;

			case WolfBehaviour.SurroundPlayer:
				// The target lies _maintainDistanceToPlayer from the player on the wolf's side.
				// With the player at x = 10 and distance 6, that is x = 4 or x = 16.
				Vector2 wantedSurroundPos = _entityToPlayer.x > 0.0f ?
					new Vector2(_playerPos.x - _maintainDistanceToPlayer, _playerPos.y) :
					new Vector2(_playerPos.x + _maintainDistanceToPlayer, _playerPos.y);

				Debug.DrawLine( // up down marker
					new Vector3(wantedSurroundPos.x, wantedSurroundPos.y - 0.5f, 0.0f),
					new Vector3(wantedSurroundPos.x, wantedSurroundPos.y + 0.5f, 0.0f),
					Color.blue);
				Vector2 playerDir = (_playerPos - wantedSurroundPos).normalized;
				Vector2 vertLeft = wantedSurroundPos + playerDir * 1.0f;
				Vector2 vertRight = wantedSurroundPos - playerDir * 1.0f;

				float xDistToSurround = Mathf.Abs(transform.position.x - wantedSurroundPos.x);
				if (xDistToSurround < 0.1f)
				{
					_withinWantedSurroundArea = true;
				}
				else if (xDistToSurround > 1.0f)
				{
					_withinWantedSurroundArea = false;
				}

				// Blocked ahead while facing away from the player means the wolf cannot back off
				// any further, so it holds its ground instead.
				if (wallAhead || abysmAhead)
				{
					if (!_aiHelper.IsLookingInPlayerDirection(_moveRight, transform.position))
					{
						Debug.Log("Cornered");
						_cornered = true;
					}
				}

				if (Mathf.Abs(_entityToPlayer.x) > _maintainDistanceToPlayer)
				{
					_cornered = false;
				}

				// In position or cornered, the wolf turns to face the player. It charges only when
				// the player is within _corneredThreshold, and otherwise stands still.
				if (_withinWantedSurroundArea || _cornered)
				{
					if (!_aiHelper.IsLookingInPlayerDirection(_moveRight, transform.position))
					{
						_moveRight = !_moveRight;
						_speed = 0.1f;
					}
					else if (Mathf.Abs(_entityToPlayer.x) < _corneredThreshold)
					{
						_speed = 1;
					}
					else
					{
						_speed = 0.0f;
					}
				}
				else
				{
					_speed = 1.0f;
					// Outside the area, the wolf walks toward the target x at full speed.
					_moveRight = wantedSurroundPos.x - transform.position.x > 0.0f;
				}

				_entityController.Move(_moveRight ? _speed : -_speed);
				break;

			case WolfBehaviour.SearchForPlayer:
				_speed = 0.0f;
				Vector2 wolfPos = new Vector2(transform.position.x, transform.position.y);
				Vector2 playerLastPerceptedRel = _playerLastPerceptedPosition - wolfPos;

				// If the last sighting is more than 3 units away horizontally, the wolf walks
				// there.
				if (Mathf.Abs(playerLastPerceptedRel.x) > 3.0f)
				{
					_moveRight = playerLastPerceptedRel.x > 0.0f ? true : false;
					_speed = 1.0f;
				}
				else
				{
					// Near the last sighting, the wolf looks left and right in turns. The sine
					// holds each direction for _lookingInOneDirectionTimeWhenSearchingPlayer
					// seconds: with 1 s, it faces right for t in (0, 1) and left for (1, 2).
					if (Mathf.Sin(Time.time * Mathf.PI / _lookingInOneDirectionTimeWhenSearchingPlayer) > 0.0f)
					{
						_moveRight = true;
						_speed = 1.0f;
						// The wolf turns to look but stops instead of walking more than 0.3 away
						// from the last seen point.
						if (playerLastPerceptedRel.x < -0.3f)
						{
							_speed = 0.0f;
						}
					}
					else
					{
						_moveRight = false;
						_speed = 1.0f;
						if (playerLastPerceptedRel.x > 0.3f)
						{
							_speed = 0.0f;
						}
					}
				}
				_entityController.Move(_moveRight ? _speed : -_speed);
				break;
		}
	}

	/// <summary>
	/// A wall jump needs a wall within _jumpStartDistanceToWall and a rise just beyond it no taller
	/// than _maxTileHeightToJump + 0.1. The helper also reports the target height through the out
	/// parameter. Both jump kinds require _speed above 0.15.
	/// </summary>
	private bool JumpIfNecessary(float distanceToNextWall, float abyssDepth)
	{
		// case for wall Jump
		if (distanceToNextWall < _jumpStartDistanceToWall &&
			_aiHelper.IsJumpableRisingAhead(
					_moveRight,
					_jumpStartDistanceToWall + 0.01f, _maxTileHeightToJump + 0.1f,
					transform.position,
					out _wantToJumpHeight) &&
			_speed > 0.15f) {
			_entityController.Jump();
			return true;
		}

		// case for abyss jump
		if (abyssDepth > 0.7f)
		{
			float entityPosY = transform.position.y;
			// For a gap deeper than 0.7, ground is probed _jumpGapDistance plus half the body
			// width ahead, within half the max tile height of the current y. The landing must be
			// more than 0.5 above the abyss floor.
			float abyssCenterDist = _jumpGapDistance + _collider.size.x / 2;
			float posToCheckAbysmX = _moveRight ? transform.position.x + abyssCenterDist : transform.position.x - abyssCenterDist;
			if (_aiHelper.IsGroundInYRangeAt(posToCheckAbysmX, entityPosY, _maxTileHeightToJump / 2.0f, out float otherSideYPos) &&
				otherSideYPos > entityPosY - abyssDepth + 0.5f &&
				_speed > 0.15f)
			{
				_wantToJumpHeight = float.MaxValue;
				_entityController.Jump();
				return true;
			}
		}

		return false;
	}

	private void ChangeBehaviourTo(WolfBehaviour newBehaviour)
	{
		// Repeated calls with the current behaviour leave _behaviourStartedAt unchanged, so timers
		// such as the search timeout are not extended.
		if (_currentBehaviour != newBehaviour)
		{
			_behaviourStartedAt = Time.time;
			_currentBehaviour = newBehaviour;
		}
	}

	// Draws the wolf's jump, wall and attack debug rays
	void OnValidate()
	{
		// OnValidate runs in the editor whenever a field changes, even before the references are
		// assigned.
		if (_entityController == null || _collider == null)
		{
			return;
		}

		// Yellow: the abyss landing probe used by JumpIfNecessary.
		float abyssCenterDist = _jumpGapDistance + _collider.size.x / 2;
		float posToCheckAbysmX = _moveRight ? transform.position.x + abyssCenterDist : transform.position.x - abyssCenterDist;
		Vector2 rayOrigin = new Vector2(posToCheckAbysmX, transform.position.y + _maxTileHeightToJump / 2 + 0.1f);
		Debug.DrawRay(rayOrigin, Vector2.down.normalized * (_maxTileHeightToJump + 0.2f), Color.yellow, _visibleTimeOnChange);

		// Blue: the rising-ground probe just beyond the wall-jump start distance.
		float stepWidth = _moveRight ? _collider.size.x * 0.5f + _jumpStartDistanceToWall + 0.01f :
			-(_collider.size.x * 0.5f) - (_jumpStartDistanceToWall + 0.01f);
		rayOrigin = new Vector2(transform.position.x + stepWidth, transform.position.y + _maxTileHeightToJump + 0.1f + 0.1f);
		Debug.DrawRay(rayOrigin, Vector2.down.normalized * (_maxTileHeightToJump + 0.1f), Color.blue, _visibleTimeOnChange);

		Vector2 center = new Vector2(transform.position.x, transform.position.y);
		// Red: wall rays of length _wallDistToTurn, cast at the feet and slightly higher.
		stepWidth = _moveRight ? _collider.size.x * 0.5f : -(_collider.size.x * 0.5f);
		Vector2 feet = center + new Vector2(stepWidth, 0.1f);
		Vector2 head = center + new Vector2(stepWidth, 0.2f);
		Vector2 raySide = _moveRight ? Vector2.right : Vector2.left;
		Debug.DrawRay(feet, raySide.normalized * _wallDistToTurn, Color.red, _visibleTimeOnChange);
		Debug.DrawRay(head, raySide.normalized * _wallDistToTurn, Color.red, _visibleTimeOnChange);

		stepWidth = _moveRight ? _collider.size.x * 0.5f : -(_collider.size.x * 0.5f);
		// Cyan ray: melee reach from face height.
		Vector2 facePositionlocal = center + new Vector2(stepWidth, _collider.size.y * 0.5f);
		raySide = _moveRight ? Vector2.right : Vector2.left;
		Debug.DrawRay(facePositionlocal, raySide.normalized * _attackRange, Color.cyan, _visibleTimeOnChange);

		// Jump Attack
		int dir = _moveRight ? 1 : -1;
		// The same jump-attack segments that Attack tests, drawn as lines.
		float halfWolfBodyWitdh = _collider.size.x * 0.5f;
		Vector2 jumpAttackStart = new Vector2((halfWolfBodyWitdh + _attackRange) * dir, _jumpAttackHeight / 2);
		Vector2 jumpAttackPeak = new Vector2((halfWolfBodyWitdh + _attackRange + (_jumpAttackRange - _attackRange) / 2) * dir, _jumpAttackHeight);
		Vector2 jumpAttackEnd = new Vector2((halfWolfBodyWitdh + _jumpAttackRange) * dir, _jumpAttackHeight);
		Vector2 wolfPos = new Vector2(transform.position.x, transform.position.y);

		jumpAttackStart = wolfPos + jumpAttackStart;
		jumpAttackPeak = wolfPos + jumpAttackPeak;
		jumpAttackEnd = wolfPos + jumpAttackEnd;

		Debug.DrawLine(jumpAttackStart, jumpAttackPeak, Color.cyan, _visibleTimeOnChange);
		Debug.DrawLine(jumpAttackPeak, jumpAttackEnd, Color.cyan, _visibleTimeOnChange);
	}

}
