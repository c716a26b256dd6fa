/*
 * Moves one 2D body by raycasting against the "Terrain" layer each fixed step and clamping its
 * position to the limits those rays find. FixedUpdate runs in a fixed order: RefreshBounds caches
 * the collider box, WallCheck finds left and right wall x values, GroundCheck fits line segments
 * to floor hits and reads the floor height under the center, and CeilingCheck finds the lowest
 * ceiling. It then adds any carried platform movement, updates velocity and moves the transform.
 * The public input methods only store _movementAcceleration or _wantToJump for the next
 * FixedUpdate to use. All velocities, accelerations and gravity are world units per fixed step and
 * are not scaled by time.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// TheRealPhysics or TRP is a simple physics engine based on the concrete programming idea to
/// implement only what is currently needed.
/// </summary>
public class TheRealPhysics : MonoBehaviour
{
    /// <summary>
    /// Read by RefreshBounds from Awake on, so it must be assigned; every ray origin and extent
    /// comes from this box.
    /// </summary>
    [SerializeField]
    private BoxCollider2D _boundingCollider;
    /// <summary>
    /// When true, Update reads the Player1 axes and calls the same input methods an external
    /// controller would.
    /// </summary>
    [SerializeField]
    private bool _isMovementTestingEnabled;

    /// <summary>
    /// Set once in Awake; every raycast hits only colliders on the Terrain layer.
    /// </summary>
    private int _terrainLayerMask;
    /// <summary>
    /// Shared tolerance: it nudges ray origins inward, pads the touch-distance tests, is the
    /// grounded margin, and is the parallel test in Plane2D.
    /// </summary>
    private const float EPSILON = 0.001f;
    
    /// <summary>
    /// Cached box data from the last RefreshBounds: _pos is the bottom-center, _center the middle.
    /// The initial values describe a 1 by 1 box standing on the origin and are overwritten in
    /// Awake.
    /// </summary>
    private Vector2 _pos = Vector2.zero;
    private Vector2 _center = new Vector2(0, 0.5f);
    private Vector2 _topLeft = new Vector2(-0.5f, 1);
    private Vector2 _botRight = new Vector2(0.5f, 0);
    private Vector2 _size = new Vector2(1, 1);
    private float _xExtents = 0.5f;
    private float _yExtents = 0.5f;

    /// <summary>
    /// Found anew by the checks each step; MinValue and MaxValue mean no limit in that direction,
    /// so a floor left at MinValue lets the body fall freely.
    /// </summary>
    private float _nextBlockingFloorHeight = float.MinValue;
    private float _nextBlockingCeilingHeight = float.MaxValue;
    private float _leftBlockingWall = float.MinValue;
    private float _rightBlockingWall = float.MaxValue;
    
    private bool _grounded;
    private bool _walled;

    /// <summary>
    /// Transform of the terrain object being stood on or touched by the head; its movement since
    /// the last step is added to this body's position.
    /// </summary>
    private Transform _referenceSystem;
    /// <summary>
    /// Set when the reference object changes, so the first step on a new object does not take the
    /// distance between two different objects as movement.
    /// </summary>
    private bool _isNewReferenceSystem = false;
    private Vector2 _oldReferenceSystemPos = Vector2.zero;
    private Vector2 _referenceSystemTranslation = Vector2.zero;

    public bool Grounded => _grounded;
    
    /// <summary>
    /// All limits below are per fixed step. CorrectParameters adjusts their relations only in
    /// Awake, so values later set through the properties are used as given.
    /// </summary>
    [SerializeField] private float _maxYVelocity = 0.2f;
    public float MaxYVelocity { get => _maxYVelocity; set => _maxYVelocity = value; }
    [SerializeField] private float _maxXVelocity = 0.2f;
    public float MaxXVelocity { get => _maxXVelocity; set => _maxXVelocity = value; }
    [SerializeField] private float _maxMovementVelocity = 0.1f;
    public float MaxMovementVelocity { get => _maxMovementVelocity; set => _maxMovementVelocity = value; }
    [SerializeField] private float _maxMovementAcceleration = 0.015f;
    public float MaxMovementAcceleration { get => _maxMovementAcceleration; set => _maxMovementAcceleration = value; }
    [SerializeField] private float _decelerationX = 0.01f;
    public float DecelerationX { get => _decelerationX; set => _decelerationX = value; }

    /// <summary>
    /// x comes from CalcHorizontalVelocity and y from CalculateVerticalVelocity; FixedUpdate adds
    /// both to the position directly.
    /// </summary>
    private Vector2 _movementVelocity = Vector2.zero;
    public Vector2 MovementVelocity => _movementVelocity;
    
    /// <summary>
    /// Subtracted from y velocity on each airborne step. With the defaults a jump at 0.2 stops
    /// rising after 0.2 / 0.007 ≈ 29 steps.
    /// </summary>
    [SerializeField] private float _gravity = 0.007f;
    public float Gravity { get => _gravity; set => _gravity = value; }
    [SerializeField] private float _initJumpVelo = 0.2f;
    public float InitialJumpVelocity { get => _initJumpVelo; set => _initJumpVelo = value; }

    /// <summary>
    /// Kept until another input call changes it. _wantToJump is cleared on every fixed step, so a
    /// jump request made while airborne is dropped, not buffered.
    /// </summary>
    private float _movementAcceleration;
    private bool _wantToJump;

    /// <summary>
    /// In WallCheck, segments steeper than this many degrees count as wall.
    /// </summary>
    [SerializeField, Range(10, 80)] private float _maxSlopeAngle = 50;

    public float MaxSlopeAngle
    {
        get => _maxSlopeAngle;
        set => _maxSlopeAngle = value;
    }

    private float _leftWallAngle;
    private float _rightWallAngle;

    /// <summary>
    /// Hit points from the last GroundCheck and WallCheck; new lists are made each step.
    /// </summary>
    private List<Vector2> _groundPoints = new List<Vector2>();
    private List<Vector2> _leftWallPoints = new List<Vector2>();
    private List<Vector2> _rightWallPoints = new List<Vector2>();
    
    /// <summary>
    /// Straight floor segment through startPoint along the unit vector direction, valid for x in
    /// [xMin, xMax]. It is a class, so every FloorPoint holding it shares one instance, and edits
    /// to xMin or xMax through any of them are seen by all.
    /// </summary>
    public class Plane2D
    {
        public float xMin;
        public float xMax;
        public Vector2 startPoint;
        public Vector2 direction;
        public float angle;

        /// <summary>
        /// Returns MinValue outside the x range, which Ground2D treats as no floor here.
        /// </summary>
        public float GetHeightAt(float globalX)
        {
            if (globalX < xMin || globalX > xMax)
                return float.MinValue;

            // Moves along the line to globalX. Example: startPoint (0,1), direction (0.707,0.707),
            // globalX 2 gives factor 2.83 and height 1 + 2 = 3.
            float factor = (globalX - startPoint.x) / direction.x;
            return startPoint.y + factor * direction.y;
        }

        public float GetIntersectionXValue(Plane2D other)
        {
            // The two directions are parallel when this scaled slope difference is below EPSILON;
            // MinValue then means no crossing.
            if (Mathf.Abs((other.direction.x / direction.x) * direction.y - other.direction.y) < EPSILON)
                return float.MinValue;

            // Rewrites both lines as y = m·x + n and solves m1·x + n1 = m2·x + n2.
            float thisM = direction.y / direction.x;
            float otherM = other.direction.y / other.direction.x;
            
            float thisN = startPoint.y - thisM * startPoint.x;
            float otherN = other.startPoint.y - otherM * other.startPoint.x;
            
            // Example: y = 0 (m 0, n 0) and y = 1 - x (m -1, n 1) give (0 - 1) / (-1 - 0) = 1.
            float globalIntersectX = (thisN - otherN) / (otherM - thisM);

            return globalIntersectX;
        }
    }

    /// <summary>
    /// Planes in the order GroundCheck found them, left to right.
    /// </summary>
    public struct Ground2D
    {
        public List<Plane2D> groundPlanes;

        /// <summary>
        /// Returns the height from the first plane whose range covers globalX, or MinValue when
        /// none does or the list is empty.
        /// </summary>
        public float GetHeightAt(float globalX)
        {
            int index = 0;
            float result = float.MinValue;

            while (index < groundPlanes.Count && result == float.MinValue)
            {
                result = groundPlanes[index].GetHeightAt(globalX);
                index++;
            }

            return result;
        }

        /// <summary>
        /// Draws each plane from xMin to xMax in green, with a red tick at its start and a black
        /// tick at its end.
        /// </summary>
        public void DebugDrawGround()
        {
            foreach (Plane2D plane in groundPlanes)
            {
                float factor = (plane.xMin - plane.startPoint.x) / plane.direction.x;
                Vector2 startPoint = new Vector2(plane.xMin, plane.startPoint.y + factor * plane.direction.y);

                // Scaling direction by (xMax - xMin) / direction.x makes the drawn ray's x span
                // exactly the plane's range.
                factor = (plane.xMax - plane.xMin) / plane.direction.x;
                Vector2 targetPoint = plane.direction * factor;
                
                Debug.DrawRay(startPoint, targetPoint, Color.green);
                Debug.DrawRay(startPoint, Vector3.up * 0.1f, Color.red);
                Debug.DrawRay(startPoint + targetPoint, Vector3.up * 0.1f, Color.black);
            }
        }
    }

    /// <summary>
    /// One downward ground ray sample. hasValidPlane marks it as lying on a fitted Plane2D.
    /// </summary>
    public struct FloorPoint
    {
        public float globalX;
        public RaycastHit2D hit;
        public bool hasValidPlane;
        public Plane2D floorPlane;
    }

    /// <summary>
    /// The mask and bounds must exist before the first FixedUpdate casts rays.
    /// </summary>
    private void Awake()
    {
        _terrainLayerMask = LayerMask.GetMask("Terrain");
        
        RefreshBounds();
        CorrectParameters();
    }

    /// <summary>
    /// I'm 85% sure better correct and precission parameters can be found... But they work
    /// </summary>
    private void CorrectParameters()
    {
        // Keeps acceleration ≤ movement speed limit, the x limit ≥ movement limit, and
        // acceleration ≥ deceleration. The last rule matters because CalcHorizontalVelocity
        // subtracts deceleration before adding acceleration: with acceleration below deceleration,
        // speed would never rise above one step's acceleration. The defaults (0.1, 0.2, 0.015,
        // 0.01) pass unchanged.
        if (_maxMovementVelocity < _maxMovementAcceleration)
            _maxMovementAcceleration = _maxMovementVelocity;
        if (_maxXVelocity < _maxMovementVelocity)
            _maxXVelocity = _maxMovementVelocity;
        if (_maxMovementAcceleration < _decelerationX)
            _maxMovementAcceleration = _decelerationX;
    }
    
    /// <summary>
    /// Builds the box from the collider's own transform, offset and extents. Example: position
    /// (2,3), offset (0,0.5), size (1,1) gives top 4, right 2.5, floor 3, left 1.5, _pos (2,3) and
    /// _center (2,3.5).
    /// </summary>
    private void RefreshBounds()
    {
        Vector3 pos = _boundingCollider.transform.position;
        Vector2 v2Pos = new Vector2(pos.x, pos.y);

        float globalHeight = v2Pos.y + _boundingCollider.offset.y +
                             _boundingCollider.bounds.extents.y;
        float globalWidth = v2Pos.x + _boundingCollider.offset.x +
                            _boundingCollider.bounds.extents.x;
        float globalFloor = globalHeight - _boundingCollider.size.y;
        float globalLeft = globalWidth - _boundingCollider.size.x;
        
        _topLeft = new Vector2(globalLeft, globalHeight);
        _botRight = new Vector2(globalWidth, globalFloor);
        _xExtents = _boundingCollider.bounds.extents.x;
        _yExtents = _boundingCollider.bounds.extents.y;
        _size = _boundingCollider.size;
        _pos = new Vector2(v2Pos.x + _boundingCollider.offset.x, globalFloor);
        _center = v2Pos + _boundingCollider.offset;
    }

    private void Update()
    {
        if (_isMovementTestingEnabled)
            DEBUG_ProcessInput();
    }

    private void DEBUG_ProcessInput()
    {
        // Axis values within ±0.2 count as no input.
        float axis = Input.GetAxisRaw("Player1Horizontal");

        // The int literal 1 converts to float, so this calls the float overload with full
        // acceleration.
        if (axis > 0.2f) Accelerate(1);
        else if (axis < -0.2f) Accelerate(-1);
        else DoNotMove();

        if (Input.GetButtonDown("Player1Jump")) TryJump();
    }

    //The next 5 function will be used by rewired (AI/Player)
    public void TryJump()
    {
        // Read and cleared by the next CalculateVerticalVelocity; it only jumps if the body is
        // grounded then.
        _wantToJump = true;
    }

    public void DoNotMove()
    {
        // With no acceleration, CalcHorizontalVelocity's deceleration slows the body to a stop.
        _movementAcceleration = 0;
    }

    public void Accelerate(bool right)
    {
        _movementAcceleration = right ? _maxMovementAcceleration : -_maxMovementAcceleration;
    }

    /// <summary>
    /// The factor scales the maximum and is clamped to ±1 of it; 0.5 with defaults gives 0.0075.
    /// </summary>
    public void Accelerate(float acceleration)
    {
        _movementAcceleration = _maxMovementAcceleration * acceleration;
        _movementAcceleration =
            Mathf.Clamp(_movementAcceleration, -_maxMovementAcceleration, _maxMovementAcceleration);
    }

    /// <summary>
    /// Sets acceleration so the body reaches the requested fraction of top speed without stepping
    /// past it. Example with defaults, (1, 0.5): target 0.05; at x velocity 0.04 acceleration
    /// becomes min(0.01, 0.015) = 0.01, at 0.06 it becomes 0, and deceleration then slows the body.
    /// </summary>
    public void AccelerateToVelocity(float acceleration, float velocity)
    {
        _movementAcceleration = _maxMovementAcceleration * acceleration;
        _movementAcceleration =
            Mathf.Clamp(_movementAcceleration, -_maxMovementAcceleration, _maxMovementAcceleration);

        float requestedVelocity = _maxMovementVelocity * velocity;
        requestedVelocity = Mathf.Clamp(requestedVelocity, -_maxMovementVelocity, _maxMovementVelocity);

        // A zero target stops accelerating, leaving deceleration to slow the body.
        if (requestedVelocity == 0)
        {
            _movementAcceleration = 0;
            return;
        }
        
        if (requestedVelocity > 0)
        {
            // When acceleration and target point opposite ways, the clamped acceleration is kept
            // unchanged.
            if (_movementAcceleration <= 0)
                return;
            
            float intendedAcceleration = Mathf.Min(requestedVelocity - _movementVelocity.x, _movementAcceleration);
            _movementAcceleration = Mathf.Max(intendedAcceleration, 0);
        }
        else
        {
            if (_movementAcceleration >= 0)
                return;

            float intendedAcceleration = Mathf.Max(requestedVelocity - _movementVelocity.x, _movementAcceleration);
            _movementAcceleration = Mathf.Min(intendedAcceleration, 0);
        }
    }

    /// <summary>
    /// Order matters: bounds first so the checks see the current box, the checks before the
    /// reference translation because they pick the reference object, and both velocities before the
    /// move.
    /// </summary>
    private void FixedUpdate()
    {
        RefreshBounds();
        WallCheck();
        GroundCheck();
        CeilingCheck();
        CalcReferenceSystemTranslation();

        CalcHorizontalVelocity();
        CalculateVerticalVelocity();

        // Platform movement is applied before this body's own velocity, so the wall and floor
        // limits below also clamp the carried position.
        transform.position += new Vector3(_referenceSystemTranslation.x, _referenceSystemTranslation.y);

        // The transform's x is treated as the box center, so walls are compared against x ±
        // _xExtents. Only one side is corrected per step.
        float intendedXPos = transform.position.x + _movementVelocity.x;
        float newXPos = intendedXPos;

        // Example: right wall 5, extents 0.5, x 4.45 and velocity 0.1 give 4.55 + 0.5 > 5, so x
        // becomes 4.5.
        if (intendedXPos + _xExtents > _rightBlockingWall)
        {
            newXPos = _rightBlockingWall - _xExtents;
        }
        else if (intendedXPos - _xExtents < _leftBlockingWall)
        {
            newXPos = _leftBlockingWall + _xExtents;
        }

        // The transform's y is treated as the feet: the floor limit is compared with it, the
        // ceiling limit with y + height.
        float intendedYPos = transform.position.y + _movementVelocity.y;
        float newYPos = intendedYPos;
        
        if (intendedYPos < _nextBlockingFloorHeight)
        {
            newYPos = _nextBlockingFloorHeight;
        }else if (intendedYPos + _size.y > _nextBlockingCeilingHeight)
        {
            newYPos = _nextBlockingCeilingHeight - _size.y;
            
            // Hitting the ceiling drops upward speed to zero so gravity takes over on the next
            // step; y speed on the floor is zeroed instead by CalculateVerticalVelocity once
            // grounded.
            if (_movementVelocity.y > 0)
                _movementVelocity = new Vector2(_movementVelocity.x, 0);
        }

        transform.position = new Vector3(newXPos, newYPos);
    }

    /// <summary>
    /// Airborne bodies lose _gravity per step; grounded bodies get either the jump speed or zero.
    /// The result is clamped to ±_maxYVelocity, so a jump speed above that limit is cut to it.
    /// </summary>
    private void CalculateVerticalVelocity()
    {
        float newYVel = _movementVelocity.y;

        //Falling
        if (!_grounded)
        {
            newYVel -= _gravity;
        }
        //Grounded
        else
        {
            //Is jumping?
            if (_wantToJump)
                newYVel = _initJumpVelo;
            //Wanted to jump but has not jumped
            else
                newYVel = 0;
        }

        // Cleared whether or not a jump happened, so requests never carry over to a later step.
        _wantToJump = false;

        //Normally nobody would clamp after setting the yVelocity. But I have done so now
        //because then we can substract this line and us it differently, shouldnt there be an error
        newYVel = Mathf.Clamp(newYVel, -_maxYVelocity, _maxYVelocity);

        // Only y changes here; x was already set by CalcHorizontalVelocity this step.
        _movementVelocity = new Vector2(_movementVelocity.x, newYVel);
    }

    /// <summary>
    /// Takes speed toward zero by _decelerationX, restores the sign, adds acceleration and clamps
    /// to ±_maxMovementVelocity. Example with defaults from rest: 0.015, then +0.005 each step,
    /// reaching 0.1 after 18 steps.
    /// </summary>
    private void CalcHorizontalVelocity()
    {
        float decelXVelocity = Mathf.Abs(_movementVelocity.x);

        if (decelXVelocity > 0)
        {
            decelXVelocity = Mathf.Max(decelXVelocity - _decelerationX, 0);
        }

        // At exactly zero speed the negative branch gives -0, which adds like 0.
        decelXVelocity = (_movementVelocity.x > 0 ? decelXVelocity : -decelXVelocity) + _movementAcceleration;

        float newXVelocity = Mathf.Clamp(decelXVelocity, -_maxMovementVelocity, _maxMovementVelocity);

        _movementVelocity = new Vector2(newXVelocity, _movementVelocity.y);
    }

    /// <summary>
    /// Uses the _referenceSystem chosen by GroundCheck and CeilingCheck this step, so it must run
    /// after them.
    /// </summary>
    private void CalcReferenceSystemTranslation()
    {
        if (_referenceSystem != null)
        {
            Vector2 currentPos = new Vector2(_referenceSystem.position.x, _referenceSystem.position.y);

            // On the first step with a new object the stored position belongs to the old one, so
            // no delta is computed and the previous translation stays in effect for that step.
            if(!_isNewReferenceSystem)
                _referenceSystemTranslation = currentPos - _oldReferenceSystemPos;

            _oldReferenceSystemPos = currentPos;
            _isNewReferenceSystem = false;
        }
        else
        {
            // Without a reference object nothing is carried.
            _oldReferenceSystemPos = Vector2.zero;
            _referenceSystemTranslation = Vector2.zero;
            _isNewReferenceSystem = false;
        }
    }

    private void GroundCheck()
    {
        // With height 1 the ray starts a quarter height above center (0.75 above the feet) and is
        // 1.65 long, reaching 0.9 below the feet.
        float rayLength = _size.y * 0.75f + 0.9f;
        int groundPoints = 9;
        // Thirteen rays spaced width / 8 apart: the 9 across the width plus two extra on each
        // side, so slopes just past the edges can still be fitted. With width 1 they run from left
        // - 0.25 to right + 0.25.
        int totalGroundPoints = groundPoints + 4;//spacing between points for a slope
        
        _nextBlockingFloorHeight = float.MinValue;
        Transform newReferenceSystem = null;
        this._groundPoints = new List<Vector2>();

        FloorPoint[] floorPlanes = new FloorPoint[totalGroundPoints];
        
        float deltaPointsPos = _size.x / (groundPoints - 1);
        float startXPos = _topLeft.x - 2 * deltaPointsPos;

        for (int index = 0; index < totalGroundPoints; index++)
        {
            //The offsets are necessary because of the eps problem on the edge of the ray
            //Thust, it is impossible to determin if the collider has a hit or not.
            float offset = 0;
            // Only rays 2 to 10, those over the body, get an offset. With 13 rays the odd-count
            // exception never applies, so rays 2 and 3 shift right by EPSILON and rays 4 to 10
            // left; the edge rays 2 and 10 thus start just inside the box.
            if (index > 1 && index < totalGroundPoints - 2)
            {
                if (totalGroundPoints % 2 == 0 || index != (totalGroundPoints * 0.5f))
                    offset = index < (groundPoints - 1) / 2 ? EPSILON : -EPSILON;                
            }
            
            //New position 0.25f above center, because it eliminates small errors which leaded to miss
            //detecting a hit when the top of the floor-collider is pretty near the middle
            Vector2 pos = new Vector2(startXPos + index * deltaPointsPos + offset, _center.y + _yExtents * 0.5f);
            // A miss returns a hit with a null collider, which every later step checks.
            RaycastHit2D hit = DebugRayCast(pos, Vector2.down, rayLength, _terrainLayerMask);

            floorPlanes[index] = new FloorPoint()
            {
                globalX = pos.x,
                hit = hit,
                hasValidPlane = false
            };
            
            if (hit.collider != null)
            {
                this._groundPoints.Add(hit.point);
                
                // Keeps the highest hit as a provisional floor. Only that hit can mark a platform
                // as standing ground, and only when it is at most at the feet (+EPSILON), which lie
                // 1.5 half heights below the ray origin.
                if (_nextBlockingFloorHeight < hit.point.y)
                {
                    _nextBlockingFloorHeight = hit.point.y;

                    if (hit.distance <= _yExtents * 1.5f + EPSILON) //+ eps to add safety
                       newReferenceSystem = hit.collider.transform;
                }
            }
        }

        // The highest-hit value found above is only used to choose the reference object; the floor
        // height is replaced at the end from these fitted planes.
        Ground2D ground2D = new Ground2D();
        ground2D.groundPlanes = new List<Plane2D>();
        
        float lastAngle = 0;
        
        // Fits straight segments: each pair of neighboring hits gives a direction and signed
        // angle, and three neighboring hits whose two segment angles differ by under half a degree
        // form or extend a plane. A lone two-point segment never becomes a plane.
        for (int index = 1; index < floorPlanes.Length; index++)
        {
            if (floorPlanes[index].hit.collider == null || floorPlanes[index - 1].hit.collider == null)
                continue;

            Vector2 dir;

            Vector2 point1 = floorPlanes[index - 1].hit.point;
            Vector2 point2 = floorPlanes[index].hit.point;
            
            Quaternion rot = CalcAngleBetweenPoints(point1, point2, out dir);

            rot.ToAngleAxis(out float angle, out Vector3 axis);
            // A falling segment turns about -z; its angle is taken negative to tell it from a rising one.
            angle *= Mathf.Sign(axis.z);

            // lastAngle changes only for pairs where both rays hit, and the index - 2 check makes
            // sure all three points exist.
            if (index >= 2 && floorPlanes[index - 2].hit.collider != null && Mathf.Abs(lastAngle - angle) < 0.5f)
            {
                // Extends the previous point's plane rightward instead of starting a new one.
                if (floorPlanes[index - 1].hasValidPlane)
                {
                    floorPlanes[index].hasValidPlane = true;
                    floorPlanes[index].floorPlane = floorPlanes[index - 1].floorPlane;
                    floorPlanes[index].floorPlane.xMax = point2.x;
                }
                else
                {
                    // A new plane starts at the middle point with xMin at the first of the three
                    // hits.
                    Plane2D plane = new Plane2D();
                    plane.startPoint = point1;
                    plane.direction = dir;
                    plane.xMin = floorPlanes[index - 2].hit.point.x;
                    plane.xMax = point2.x;
                    plane.angle = angle;

                    floorPlanes[index].floorPlane = plane;
                    floorPlanes[index - 1].floorPlane = plane;
                    floorPlanes[index - 2].floorPlane = plane;
                    
                    floorPlanes[index].hasValidPlane = true;
                    floorPlanes[index - 1].hasValidPlane = true;
                    floorPlanes[index - 2].hasValidPlane = true;
                    
                    ground2D.groundPlanes.Add(plane);
                }
            }
            
            lastAngle = angle;
        }

        // Where neighboring points lie on different planes, both ranges are trimmed to the lines'
        // crossing, so adjacent slopes meet at the corner instead of overlapping. f1 and f2 are
        // struct copies, but floorPlane is a shared reference, so the edits reach the planes in
        // ground2D.
        for (int index = 2; index < totalGroundPoints - 3; index++)
        {
            FloorPoint f1 = floorPlanes[index];
            
            if(!f1.hasValidPlane)
                continue;

            FloorPoint f2 = floorPlanes[index+1];
            
            if(!f2.hasValidPlane || f1.floorPlane == f2.floorPlane)
                continue;

            float tMaybe = f1.floorPlane.GetIntersectionXValue(f2.floorPlane);
            if (tMaybe != float.MinValue)
            {
                f1.floorPlane.xMax = tMaybe;
                f2.floorPlane.xMin = tMaybe;
            }
        }
        
        ground2D.DebugDrawGround();

        // MinValue when no plane covers the center x, for example over uneven ground where no
        // three hits line up; the body then falls.
        _nextBlockingFloorHeight = ground2D.GetHeightAt(_center.x);
        
        if (newReferenceSystem != _referenceSystem)
        {
            _referenceSystem = newReferenceSystem;
            _isNewReferenceSystem = true;
        }

        // _pos is from the start of this step; a difference below EPSILON, including a negative
        // one when the feet are below the floor, counts as grounded.
        _grounded = _pos.y - _nextBlockingFloorHeight < EPSILON;
    }

    private void CeilingCheck()
    {
        // Two rays from the center height at the box's left and right edges, each 1 longer than
        // half the height, so they reach 1 above the head.
        float rayLength = _yExtents + 1f;
        int ceilPoints = 2;

        _nextBlockingCeilingHeight = float.MaxValue;
        Transform newReferenceSystem = null;

        float deltaPointsPos = _size.x / (ceilPoints - 1);

        for (int index = 0; index < ceilPoints; index++)
        {
            // The left ray is nudged right and the right ray left, so both start inside the body.
            float xOffset = index < (ceilPoints - 1) * 0.5f ? EPSILON : -EPSILON;
            Vector2 pos = new Vector2(_topLeft.x + index * deltaPointsPos + xOffset, _center.y);
            
            RaycastHit2D hit = DebugRayCast(pos, Vector2.up, rayLength, _terrainLayerMask);

            // The lowest hit is the ceiling limit.
            if (hit.collider != null && _nextBlockingCeilingHeight > hit.point.y)
            {
                _nextBlockingCeilingHeight = hit.point.y;
                
                // Only a ceiling touching the head (distance within half the height) becomes the
                // reference object.
                if (hit.distance <= _yExtents + EPSILON) //+ eps to add safetyle
                    newReferenceSystem = hit.collider.transform;
            }
        }

        // A null result never clears the floor's reference object, but a touching ceiling replaces
        // it because this runs after GroundCheck.
        if (newReferenceSystem != null && newReferenceSystem != _referenceSystem)
        {
            _referenceSystem = newReferenceSystem;
            _isNewReferenceSystem = true;
        }
    }

    private void WallCheck()
    {
        // Rays reach 0.75 widths plus 3 from their origin, far past the body.
        float rayLength = _size.x * 0.75f + 3;//We're basically just gonna need this when walljumping is in game
        float maybeLeftBlockingWall = float.MinValue;
        float maybeRightBlockingWall = float.MaxValue;

        int wallPoints = 7;

        _leftWallPoints = new List<Vector2>();
        // Seven rays per side spaced height / 6 from the feet to the top; with height 1 that is
        // about 0.167 apart.
        float deltaPointsPos = _size.y / (wallPoints - 1);

        for (int index = 0; index < wallPoints; index++)
        {
            // Rays 0 to 2 shift up by EPSILON and 3 to 6 down, so the bottom and top rays start
            // just inside the box.
            float yOffset = index < (wallPoints - 1) / 2 ? EPSILON : -EPSILON;
            // Left-casting rays start a quarter width right of the center, inside the body.
            Vector2 pos = _pos + new Vector2(_xExtents / 2, deltaPointsPos * index + yOffset);
            
            RaycastHit2D hit = DebugRayCast(pos, Vector2.left, rayLength, _terrainLayerMask);

            if (hit.collider != null)
            {
                _leftWallPoints.Add(hit.point);
            }
        }

        float lastAngle = 0;
        // Hits are taken in bottom-to-top order; missed rays are skipped, so list neighbors need
        // not be neighboring rays.
        for (int index = 1; index < _leftWallPoints.Count; index++)
        {
            Vector2 dir;

            Vector2 point1 = _leftWallPoints[index - 1];
            Vector2 point2 = _leftWallPoints[index];
            
            Quaternion rot = CalcAngleBetweenPoints(point1, point2, out dir);

            rot.ToAngleAxis(out float angle, out Vector3 axis);
            
            // Measures steepness from the leftward horizontal: a vertical wall gives 90, a slope
            // rising to the left at 45 degrees gives |180 - 135| = 45.
            angle = Mathf.Abs(180-angle);
            
            // Like the ground fit, three hits on one straight line steeper than _maxSlopeAngle are
            // needed; the rightmost of their x values is the limit. Example: hits at x = -2 give
            // 90 > 50, so the wall is -2 and FixedUpdate keeps x ≥ -1.5 for extents 0.5.
            if (index >= 2 && Mathf.Abs(lastAngle - angle) < 0.5f && angle > _maxSlopeAngle)
            {
                //Take basically every point of the wall and form a polygon, of squares.
                //Then choose the "highest" vertex and make it the absolute wall
                maybeLeftBlockingWall = Mathf.Max(maybeLeftBlockingWall, _leftWallPoints[index - 2].x, point1.x, point2.x);
            }
            
            lastAngle = angle;
        }

        _leftBlockingWall = maybeLeftBlockingWall;
            
        _rightWallPoints = new List<Vector2>();

        for (int index = 0; index < wallPoints; index++)
        {
            float yOffset = index < (wallPoints - 1) / 2 ? EPSILON : -EPSILON;
            // Right-casting rays start a quarter width left of the center.
            Vector2 pos = _pos + new Vector2(-_xExtents / 2, deltaPointsPos * index + yOffset);
            
            RaycastHit2D hit = DebugRayCast(pos, Vector2.right, rayLength, _terrainLayerMask);

            if (hit.collider != null)
            {
                _rightWallPoints.Add(hit.point);
            }
        }
        
        for (int index = 1; index < _rightWallPoints.Count; index++)
        {
            Vector2 dir;
            Quaternion rot = CalcAngleBetweenPoints(
                _rightWallPoints[index - 1], _rightWallPoints[index], out dir);

            rot.ToAngleAxis(out float angle, out Vector3 axis);
            
            // Measures steepness from the rightward horizontal; a vertical wall gives 90.
            angle = Mathf.Abs(angle);

            // Unlike the left side, any single segment steeper than the limit counts, with no
            // straight-line requirement; the smaller x of its two points is the limit.
            if (angle > _maxSlopeAngle)
            {
                //Basically the same as with the leftWall-Check
                maybeRightBlockingWall =
                    Mathf.Min(maybeRightBlockingWall, _rightWallPoints[index - 1].x, _rightWallPoints[index].x);
            }
        }

        _rightBlockingWall = maybeRightBlockingWall;
    }

    /// <summary>
    /// Returns the rotation taking +x onto the segment p1→p2, outputs its unit direction, and draws
    /// the segment in blue.
    /// </summary>
    private Quaternion CalcAngleBetweenPoints(Vector2 p1, Vector2 p2, out Vector2 normalizedDir)
    {
        Vector2 dif = p2 - p1;
        normalizedDir = dif.normalized;
        Vector3 dir3D = new Vector3(normalizedDir.x, normalizedDir.y);
        // For a segment in the xy plane the rotation axis is ±z, which GroundCheck reads to sign
        // the angle.
        Quaternion rot = Quaternion.FromToRotation(Vector3.right, dir3D);

        Debug.DrawRay(p1, dif, Color.blue);

        return rot;
    }

    /// <summary>
    /// Performs a raycast in 2D space using Physics2D.Raycast and debugs it
    /// </summary>
    /// <param name="origin">Origin of the ray</param>
    /// <param name="direction">Direction of the ray. Will be normalized automatically</param>
    /// <param name="distance">Distance of the ray</param>
    /// <param name="layerMask">LayerMask to tell which colliders should be detected by the ray</param>
    private RaycastHit2D DebugRayCast(Vector2 origin, Vector2 direction, float distance, int layerMask)
    {
        // Draws the full requested length in translucent yellow whether or not the ray hit, and
        // returns the Physics2D result unchanged.
        RaycastHit2D hit = Physics2D.Raycast(origin, direction, distance, layerMask);
        Debug.DrawRay(new Vector3(origin.x, origin.y), 
            new Vector3(direction.x, direction.y).normalized * distance,
            new Color(1, 1, 0, 0.2f));

        return hit;
    }
}
