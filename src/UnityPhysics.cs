/*
 * Moves a 2D character by writing its Rigidbody2D velocity on every physics step, either in a
 * walking mode with gravity or in a gravity-free flying mode. Callers only record intent through
 * Move, Fly, Jump and ApplyForce, and FixedUpdate consumes it, so input set between steps takes
 * effect on the next step. Both modes first sum the pooled timed forces, and the least progressed
 * input-blocking force decides how much input and gravity are added. Walking mode also raycasts
 * for ground, allows jumps for a short time after leaving it, freezes the body on downhill slopes
 * when idle, and clamps the result before assigning it.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class UnityPhysics : MonoBehaviour
{
    /// <summary>
    /// Timed forces are added by ApplyForce and are summed and pruned by HandleForces on every
    /// physics step.
    /// </summary>
    List<ForceOverTime> _forces = new List<ForceOverTime>();
    private Rigidbody2D _rigidBody;

    [SerializeField] private BoxCollider2D _boxCollider;
    [SerializeField] private float _jumpSpeed = 13f;
    [SerializeField] private float _lockJumpTime = .2f;
    /// <summary>
    /// Reset to _keptGroundTime on each grounded step and counting down in the air; a jump is
    /// allowed while it is above zero.
    /// </summary>
    private float _stillGroundTimer = 0;
    [SerializeField] private float _keptGroundTime = 0.25f;
    /// <summary>
    /// Counts down on every walking step, and a jump needs it below zero. Awake starts it at
    /// _lockJumpTime, so jumps are blocked for that long after start and after each jump.
    /// </summary>
    private float _lockJumpTimer = 0;
    [SerializeField] private LayerMask _affectedLayers;
    [SerializeField] private LayerMask _affectedLayersFlying;
    /// <summary>
    /// Assigned only by SetFlying and used by both ground raycasts.
    /// </summary>
    private LayerMask _currentTerrainLayerMask;

    [SerializeField] private float _maxMovementVelocity = 5f;
    [SerializeField] private float _maxAbsoluteVelocity = 10f;
    [SerializeField] private float _baseAcceleration = 58f;
    [SerializeField] private float _additionalAcceleration = 80f;
    private float _currentAcceleration = 0;
    [SerializeField] [Range(0, 1)] private float _baseDamping = .5f;
    [SerializeField] [Range(0, 1)] private float _stopDamping = .5f;
    [SerializeField] [Range(0, 1)] private float _turnDamping = .5f;
    [SerializeField] private float _cutJumpLimit = 300f;
    [SerializeField] private float _rayLength = .3f;

    [SerializeField] private bool _isLookingRightAtStart = true;

    private GameObject _ground;
    private bool _isMoving = false;
    /// <summary>
    /// x holds the input scaled by the current acceleration. y carries the jump speed for a single
    /// step and is zeroed at the end of each walking step.
    /// </summary>
    private Vector2 _movementVelocity;
    private bool _wantToJump;
    private bool _ableToInterruptJump = false;
    private bool _isPaused = false;
    private Vector2 _savedVelocity = Vector2.zero;
    private float _originalGravityScale;

    #region FlyingState
    [Header("Flying Entity")]
    [SerializeField] private bool _isFlying = false;

    private Vector2 _flyingVelocityInput = Vector2.zero;     
    [SerializeField] private float _percentualFlyingDamping = .4f;
    [SerializeField] private float _linearFlyingDamping = .01f;
    [SerializeField] private float _flyingAcceleration = 2f;

    [SerializeField] [Tooltip("This clamps only the movement")]
    private float _flyingMaxMovementVelocity = 5f;
    [SerializeField] [Tooltip("Another clamping after external forces are calculated")] 
    private float _flyingMaxAbsoluteVelocity = 10f;

    /// <summary>
    /// Last flying velocity output, which is damped and reused on the next flying step.
    /// </summary>
    private Vector2 _currentFlyingVelocity = Vector2.zero;
    #endregion

    /// <summary>
    /// Reports the full rigidbody velocity, including external forces and jumps, not just the
    /// movement part.
    /// </summary>
    public Vector2 MovementVelocity => _rigidBody.velocity;

    public bool IsGrounded { get; private set; }

    public GameObject Ground => _ground;

    public bool IsLookingRight { get; private set; }

    /// <summary>
    /// Uses the same ground condition as Executejump but ignores the jump lock timer.
    /// </summary>
    public bool CanJump => IsGrounded || _stillGroundTimer > 0;

    public bool IsPaused => _isPaused;

    public bool IsFlying => _isFlying;

    void Awake()
    {
        _rigidBody = GetComponent<Rigidbody2D>();
        _originalGravityScale = _rigidBody.gravityScale;

        if (_boxCollider == null)
            _boxCollider = GetComponent<BoxCollider2D>();

        _currentAcceleration = _baseAcceleration;
        _lockJumpTimer = _lockJumpTime;
        IsLookingRight = _isLookingRightAtStart;
        
        // SetFlying returns early when the value is unchanged, so toggling twice forces gravity
        // scale, terrain mask and layer to be applied for the initial value.
        bool _isFlyingLocal = _isFlying;
        SetFlying(!_isFlyingLocal); //force update flying
        SetFlying(_isFlyingLocal); //set back to original value
    }

    private void FixedUpdate()
    {
        if(_isFlying)
        {
            _rigidBody.gravityScale = 0;
            // While flying, IsGrounded is forced true.
            IsGrounded = true;

            FlyingMovement();
            return;
        }
        else
            _rigidBody.gravityScale = _originalGravityScale;

        GravityBasedMovement();
    }

    private void FlyingMovement()
    { 
        bool disableMovement;
        float minPercent;
        Vector2 forces = HandleForces(out disableMovement, out minPercent);

        // Player input is off until the least progressed blocking force passes 20% of its
        // duration, then it ramps linearly to full control; for example, minPercent 0.6 gives 0.5.
        float invertedMovementImpairmentPercent = 1;
        if (disableMovement)
        {
            invertedMovementImpairmentPercent = 0; //do not execute player input
            if (minPercent > .2f) 
                invertedMovementImpairmentPercent = (minPercent - .2f) / .8f; //gradually return control
        }

        Vector2 flyingVelocity = HandleFlyingMovementVelocity(invertedMovementImpairmentPercent, forces);

        _rigidBody.velocity = flyingVelocity;
    }

    private Vector2 HandleFlyingMovementVelocity(float invertedMovementImpairmentPercent, Vector2 externalForces)
    {
        Vector2 lastVelocity = _currentFlyingVelocity;
        Vector2 dampingVector= Vector2.zero;
        // Below the linear threshold the damped velocity is zero, so slow drift stops. Above it,
        // the velocity is shortened by the linear amount and then multiplied by the percentual
        // factor; for example, speed 5 with 0.01 and 0.4 keeps 1.996.
        if(lastVelocity.magnitude > _linearFlyingDamping)
        {
            dampingVector = (lastVelocity - _linearFlyingDamping * lastVelocity.normalized) * _percentualFlyingDamping;
            
            Debug.DrawRay(transform.position + new Vector3(0, 3, 0), dampingVector, Color.red);
        }
        
        // Fly normalizes the direction and limits speed to 0..1, so this is at most
        // _flyingAcceleration in magnitude.
        Vector2 requestedInput = _flyingVelocityInput * _flyingAcceleration * invertedMovementImpairmentPercent;
        
        Debug.DrawRay(transform.position + new Vector3(0, 2.5f, 0), requestedInput, Color.blue);

        Vector2 velocityResult = dampingVector + requestedInput;

        // Only the damped movement part is capped here, so external forces can push the total
        // above this cap up to the absolute cap below.
        if(velocityResult.magnitude > _flyingMaxMovementVelocity)
        {
            velocityResult = velocityResult.normalized * _flyingMaxMovementVelocity;
        }

        Vector2 totalResult = velocityResult + externalForces;

        if(totalResult.magnitude > _flyingMaxAbsoluteVelocity)
        {
            totalResult = totalResult.normalized * _flyingMaxAbsoluteVelocity;
        }

        _currentFlyingVelocity = totalResult;

        return totalResult;
    }

    private void GravityBasedMovement()
    {
        // Both timers keep falling into negative values while nothing resets them.
        _lockJumpTimer -= Time.fixedDeltaTime;
        _stillGroundTimer -= Time.fixedDeltaTime;

        IsGrounded = GroundCheck();
        if (IsGrounded) // grounded
        {
            _stillGroundTimer = _keptGroundTime;
            HandleSlopes();
        }
        else // not grounded
        {
            // Setting None and then FreezeRotation clears a FreezeAll left by slope handling,
            // while keeping rotation locked.
            _rigidBody.constraints = RigidbodyConstraints2D.None;

            _rigidBody.constraints = RigidbodyConstraints2D.FreezeRotation;
        }

        bool disableMovement;
        float minPercent;
        Vector2 forces = HandleForces(out disableMovement, out minPercent);

        if (disableMovement)
        {
            // Above 70% progress the blocking force allows full input, gravity and jumps. From 20%
            // to 70% input and gravity scale from 0 to 1; for example, 0.45 gives 0.5. Below 20%
            // only the forces move the body, and a pending jump request is dropped at the end of
            // the step.
            if (minPercent > .7f)
            {
                //normal gravity/jump
                Executejump();

                forces += new Vector2(HandleMovement(_movementVelocity.x), HandleGravity());
            }
            else if (minPercent > .2f)
            {
                var movementPercent = (minPercent - .2f) / .5f;
                //gradually return normal movement
                forces += new Vector2(HandleMovement(_movementVelocity.x * (movementPercent)), HandleGravity() * (movementPercent));
            }
        }
        else //normal gravity
        {
            Executejump();

            forces += new Vector2(HandleMovement(_movementVelocity.x), HandleGravity());
        }

        // save velocity
        var newVelocityX = forces.x;
        var newVelocityY = forces.y;

        newVelocityX = Mathf.Clamp(newVelocityX, -_maxAbsoluteVelocity, _maxAbsoluteVelocity);
        // Clamping y to the jump speed also caps falling speed at that value.
        newVelocityY = Mathf.Clamp(newVelocityY, -_jumpSpeed, _jumpSpeed);

        _rigidBody.velocity = new Vector2(newVelocityX, newVelocityY);

        // Once upward speed drops to 0.1 or below, the jump can no longer be cut short by
        // ReleaseJump.
        if (_ableToInterruptJump && newVelocityY <= .1f)
            _ableToInterruptJump = false;

        // The jump request and jump speed are consumed after one step, so Jump must be called
        // again for another attempt.
        _wantToJump = false;
        _movementVelocity.y = 0;
    }

    #region Public
    public void Move(float moveAxisValue)
    {
        // Walking input leaves flying mode, just as Fly enters it.
        SetFlying(false);

        moveAxisValue = Mathf.Clamp(moveAxisValue, -1, 1); // clamp -1 ... 1
        // HandleSlopes can raise _currentAcceleration to _additionalAcceleration when moving
        // uphill, which makes the same axis value push harder.
        _movementVelocity.x = moveAxisValue * _currentAcceleration;
    }

    public void Fly(Vector2 flyDirection, float flyingSpeed = 1)
    {
        SetFlying(true);

        // Normalizing keeps diagonal flight no faster than straight flight, and Unity's normalized
        // returns zero for a zero vector.
        _flyingVelocityInput = flyDirection.normalized;
        _flyingVelocityInput *= Mathf.Clamp(flyingSpeed, 0, 1);
    }

    public void SetFlying(bool isFlying)
    {
        if (_isFlying == isFlying) return;

        _isFlying = isFlying;

        _rigidBody.gravityScale = _isFlying ? 0 : _originalGravityScale;
        _currentTerrainLayerMask = _isFlying ? _affectedLayersFlying : _affectedLayers; //change collision detection layer
        gameObject.layer = _isFlying ? LayerMask.NameToLayer("EntityFlying") : LayerMask.NameToLayer("Entity"); //change gameObject layer
    }

    public void SetLookDirection(float moveAxisValue)
    {
        // A dead zone of ±0.001 keeps the previous facing when the axis is near zero.
        if (moveAxisValue < -.001f)
        {
            IsLookingRight = false;
        }
        else if (moveAxisValue > .001f)
        {
            IsLookingRight = true;
        }
    }

    public void Jump()
    {
        _wantToJump = true;
    }

    public void ReleaseJump()
    {
        // This only works while the jump is still rising and cuttable. It applies one downward
        // push and then disarms itself.
        if (_ableToInterruptJump && _rigidBody.velocity.y > 0)
        {
            _rigidBody.AddForce(new Vector2(0, -_cutJumpLimit));
            _ableToInterruptJump = false;
        }
    }

    public void SetStillGroundedTimer(float timeInSeconds)
    {
        _stillGroundTimer = timeInSeconds;
    }

    public void ClearForcePool()
    {
        _forces.Clear();
    }

    public void ResumeRigidBody()
    {
        _isPaused = false;

        _rigidBody.constraints = RigidbodyConstraints2D.None;

        _rigidBody.constraints = RigidbodyConstraints2D.FreezeRotation;

        // Restores the velocity captured by PauseRigidBody after the freeze is lifted.
        _rigidBody.velocity = _savedVelocity;
    }

    public void PauseRigidBody()
    {
        _isPaused = true;

        _savedVelocity = _rigidBody.velocity;

        _rigidBody.constraints = RigidbodyConstraints2D.FreezeAll;
    }

    public void StopMoving(bool entirely = false)
    {
        // Without entirely, only the moving flag is cleared, which HandleSlopes uses to decide
        // whether to freeze the body on a slope.
        if (entirely)
        {
            _movementVelocity = Vector2.zero;
            _rigidBody.velocity = Vector2.zero;
            _savedVelocity = Vector2.zero;
            _ableToInterruptJump = false;

            _currentFlyingVelocity = Vector2.zero;
            _flyingVelocityInput = Vector2.zero;
        }

        _isMoving = false;
    }

    public void AddForce(Vector2 force)
    {
        // This goes straight to the Rigidbody2D, bypassing the timed force pool and the velocity
        // clamps.
        _rigidBody.AddForce(force);
    }

    public void ApplyForce(ForceOverTime forceOverTime)
    {
        _forces.Add(forceOverTime);
    }
    #endregion

    #region Private
    private float HandleMovement(float moveAxisValue)
    {
        // Never cleared here; only StopMoving resets it.
        if (moveAxisValue != 0)
            _isMoving = true;

        var xMovement = _rigidBody.velocity.x;
        // Input adds acceleration times step time; for example, axis 1 at 58 with a 0.02 s step
        // adds 1.16.
        xMovement += moveAxisValue * Time.fixedDeltaTime;

        // The damping factor is (1 - d) raised to step time × 10, so d 0.5 at 0.02 s keeps about
        // 0.87 per step. Turn damping applies when the input opposes the current velocity.
        if (Mathf.Abs(moveAxisValue) < .01f)
            xMovement *= Mathf.Pow(1f - _stopDamping, Time.fixedDeltaTime * 10);
        else if (Mathf.Sign(moveAxisValue) != Mathf.Sign(xMovement))
            xMovement *= Mathf.Pow(1f - _turnDamping, Time.fixedDeltaTime * 10);
        else
            xMovement *= Mathf.Pow(1f - _baseDamping, Time.fixedDeltaTime * 10);

        return Mathf.Clamp(xMovement, -_maxMovementVelocity, _maxMovementVelocity);
    }

    private float HandleGravity()
    {
        // The jump speed replaces vertical velocity for the step; otherwise the rigidbody's own
        // gravity-driven y is kept.
        if (_movementVelocity.y > 0)
            return _movementVelocity.y;
        else
            return _rigidBody.velocity.y;
    }

    private void Executejump()
    {
        if (_wantToJump && (IsGrounded || _stillGroundTimer > 0) && _lockJumpTimer < 0)
        {
            _lockJumpTimer = _lockJumpTime;
            // Clearing the grace timer stops a second jump from using the same ground contact.
            _stillGroundTimer = 0;

            _rigidBody.constraints = RigidbodyConstraints2D.None;

            _rigidBody.constraints = RigidbodyConstraints2D.FreezeRotation;

            _movementVelocity.y = _jumpSpeed;
            _ableToInterruptJump = true;
        }
    }

    private Vector2 HandleForces(out bool disableMovement, out float minPercent)
    {
        disableMovement = false;
        minPercent = 1;

        Vector2 result = Vector2.zero;

        // Iterating backwards lets expired entries be removed during the loop without skipping the
        // next one.
        for (int i = _forces.Count - 1; i >= 0; i--)
        {
            var force = _forces[i];

            var timeElapsed = Time.time - force.StartTimeStap;

            if (timeElapsed > force.Duration)
            {
                _forces.Remove(_forces[i]);
                continue;
            }

            if (force.DisableInput)
                disableMovement = true;


            // Progress 0..1; minPercent keeps the least progressed force, so the newest blocking force
            // decides how much control returns.
            var percent = timeElapsed / force.Duration;
            if (percent < minPercent)
                minPercent = percent;

            switch (force.VelocityFunction)
            {
                // At 50% progress, Linear gives 0.5, Quadratic 0.25 and Negative_Quadratic 0.75 of
                // the initial velocity. Any other function value adds nothing.
                case ForceFunction.Linear:
                    result += force.InitialVelocity * (1 - percent);
                    break;
                case ForceFunction.Quadratic:
                    result += (force.InitialVelocity * (1 - percent)) * (1 - percent);
                    break;
                case ForceFunction.Negative_Quadratic:
                    result += force.InitialVelocity * (1 - (percent * percent));
                    break;

            }

        }

        // Any nonzero force lifts a slope FreezeAll so the body can actually move.
        if (result.sqrMagnitude > 0)
        {
            _rigidBody.constraints = RigidbodyConstraints2D.None;

            _rigidBody.constraints = RigidbodyConstraints2D.FreezeRotation;
        }

        return result;
    }

    private bool GroundCheck()
    {
        var maxWidth = _boxCollider.bounds.extents.x - .001f;
        // Three rays at the left edge, centre and right edge, inset by 0.001 and starting 0.2
        // above the collider bottom. The first hit decides the result and sets _ground.
        for (int i = -1; i < 2; i++)
        {
            var originPoint = new Vector2(transform.position.x + ((i * maxWidth) + _boxCollider.offset.x), transform.position.y + _boxCollider.offset.y - _boxCollider.bounds.extents.y + .2f);
            var hit = Physics2D.Raycast(originPoint, Vector2.down, _rayLength, _currentTerrainLayerMask);
            Debug.DrawLine(originPoint, new Vector3(originPoint.x, originPoint.y - _rayLength, 0), Color.green);
            if (hit.collider != null)
            {
                _ground = hit.collider.gameObject;
                return true;
            }
        }

        _ground = null;
        return false;
    }

    private void HandleSlopes()
    {
        // The slope rays are 2.2 times longer and start 0.2 above the transform, ignoring the
        // collider offset.
        var leftCasting = CastRayToGround(-1, _rayLength * 2.2f);
        var rightCasting = CastRayToGround(1, _rayLength * 2.2f);

        bool leftHitterSlope = false;
        bool rightHitterSlope = false;
        bool slopeDown = false;

        // A hit with a normal x component above 0.1 counts as sloped.
        if (leftCasting.collider != null && System.Math.Abs(leftCasting.normal.x) > .1f)
            leftHitterSlope = true;
        if (rightCasting.collider != null && System.Math.Abs(rightCasting.normal.x) > .1f)
            rightHitterSlope = true;

        if (leftHitterSlope & rightHitterSlope) //v
            slopeDown = true;
        if (leftHitterSlope && !rightHitterSlope && leftCasting.point.y > rightCasting.point.y) // / + /
            slopeDown = true;
        if (!leftHitterSlope & rightHitterSlope && rightCasting.point.y > leftCasting.point.y) // \ + \
            slopeDown = true;

        if(slopeDown)
        {
            // When idle on a downhill and not rising, the body is frozen and its velocity zeroed
            // so it does not slide down.
            if (!_isMoving && _rigidBody.velocity.y <= 0)
            {
                _rigidBody.constraints = RigidbodyConstraints2D.FreezeAll;
                _rigidBody.velocity = Vector2.zero;
            }
            else
            {
                _rigidBody.constraints = RigidbodyConstraints2D.None;

                _rigidBody.constraints = RigidbodyConstraints2D.FreezeRotation;
            }

            // Moving toward the higher hit point counts as uphill and switches to the larger
            // acceleration; any other case uses base acceleration.
            var hitterPointIsHigherRight = rightCasting.point.y > leftCasting.point.y;

            if (_rigidBody.velocity.x > 0 && hitterPointIsHigherRight)
            {
                _currentAcceleration = _additionalAcceleration;
            }
            else if (_rigidBody.velocity.x < 0 && !hitterPointIsHigherRight)
            {
                _currentAcceleration = _additionalAcceleration;
            }
            else
            {
                _currentAcceleration = _baseAcceleration;
            }

        }
        else
        {
            _rigidBody.constraints = RigidbodyConstraints2D.None;

            _rigidBody.constraints = RigidbodyConstraints2D.FreezeRotation;

            _currentAcceleration = _baseAcceleration;
        }
    }

    RaycastHit2D CastRayToGround(float horizontalPos, float length)
    {
        var maxWidth = _boxCollider.bounds.extents.x - .001f;
        // horizontalPos -1 or 1 places the origin at the left or right collider edge.
        var originPoint = new Vector2(transform.position.x + ((horizontalPos * maxWidth)), transform.position.y + .2f);
        var hit = Physics2D.Raycast(originPoint, Vector2.down, length, _currentTerrainLayerMask);
        Debug.DrawLine(originPoint, new Vector3(originPoint.x, originPoint.y - length, 0), Color.blue);
        return hit;
    }
    #endregion
}
