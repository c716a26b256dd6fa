/*
 * Animates a column of stones around this transform with simple per-stone physics. Each stone is
 * pulled toward its own orbit center, pulled harder once it leaves the orbit, deflected sideways
 * when it moves mostly vertically, and kept between a speed floor and a cap. It is also swung
 * around the golem's center. Awake builds parallel per-stone lists of starting parameters plus
 * working copies. ResetValues restores the copies and SpeedUpAndFlipVertical replaces them with
 * tighter, faster settings. Every list is indexed like _stones, so the stone count must not change
 * after Awake.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;

public class GolemStoneFeet : MonoBehaviour
{
    [SerializeField] private List<Transform> _stones;
    [SerializeField] private EntityStats _entityStats;
    [SerializeField] private float _stoneFeetHeight = 3.5f;
    /// <summary>
    /// Scales the extra pull applied once a stone drifts outside 1.1× its orbit radius.
    /// </summary>
    private float _magnetStrengthToGolem = 30;
    private static Random _rng = new Random();
    private List<Vector3> _originalOrbitCenters = new List<Vector3>();
    private List<float> _originalOrbitRadii = new List<float>();
    private List<float> _originalGravityStrengths = new List<float>();
    private List<float> _originalMaxVelocities = new List<float>();
    private List<float> _originalRotationSpeeds = new List<float>();

    private List<Vector3> _orbitCenters = new List<Vector3>();
    private List<float> _orbitRadii = new List<float>();
    private List<float> _gravityStrengths = new List<float>();
    private List<float> _maxVelocities = new List<float>();
    /// <summary>
    /// Created only in Awake and never rebuilt, so the stones keep their momentum across parameter
    /// switches.
    /// </summary>
    private List<Vector3> _velocities = new List<Vector3>();
    private List<float> _rotationSpeeds = new List<float>();
    private float _yStretching = 3.0f;
    private bool _boostVelocity;
    private bool _stonesDeactivated;

    private void Awake()
    {
        // With height 3.5 and 5 stones the spacing is 0.7, so centers sit at y = 0, 0.7, 1.4, 2.1
        // and 2.8 above the transform.
        var distBetweenStones = _stoneFeetHeight / _stones.Count;
        for (int i = 0; i < _stones.Count; i++)
        {
            _velocities.Add(new Vector3((float)_rng.NextDouble() * 2 - 1, (float)_rng.NextDouble() * 2 - 1, (float)_rng.NextDouble() * 2 - 1));
            // value sets
            _originalOrbitCenters.Add(new Vector3(0, i * distBetweenStones, 0));
            _orbitCenters.Add(_originalOrbitCenters[i]);
            // Higher stones get slightly stronger gravity, higher max speed and wider orbits, on
            // top of random ranges [4,14), [10,16) and [0,0.5).
            _originalGravityStrengths.Add((float)_rng.NextDouble() * 10 + 4.0f + i * .5f);
            _gravityStrengths.Add(_originalGravityStrengths[i]);
            _originalMaxVelocities.Add((float)_rng.NextDouble() * 6 + 10 + i);
            _maxVelocities.Add(_originalMaxVelocities[i]);
            _originalOrbitRadii.Add((float)_rng.NextDouble() * .5f + i * .07f);
            _orbitRadii.Add(_originalOrbitRadii[i]);
            // Spin in [-60, 60) degrees per second around the golem; the sign picks the direction.
            var rotationSpeed = ((float)_rng.NextDouble() - .5f) * 120;
            _originalRotationSpeeds.Add(rotationSpeed);
            _rotationSpeeds.Add(_originalRotationSpeeds[i]);
        }
    }

    /// <summary>
    /// Rebuilds the working lists from the values stored in Awake, so it needs Awake to have run
    /// first.
    /// </summary>
    public void ResetValues()
    {
        _orbitCenters = new List<Vector3>();
        _gravityStrengths = new List<float>();
        _maxVelocities = new List<float>();
        _orbitRadii = new List<float>();
        _rotationSpeeds = new List<float>();
        for (int i = 0; i < _stones.Count; i++)
        {
            _orbitCenters.Add(_originalOrbitCenters[i]);
            _rotationSpeeds.Add(_originalRotationSpeeds[i]);
            _gravityStrengths.Add(_originalGravityStrengths[i]);
            _maxVelocities.Add(_originalMaxVelocities[i]);
            _orbitRadii.Add(_originalOrbitRadii[i]);
        }
        _boostVelocity = false;
    }

    public void SpeedUpAndFlipVertical()
    {
        _orbitCenters = new List<Vector3>();
        _gravityStrengths = new List<float>();
        _maxVelocities = new List<float>();
        _orbitRadii = new List<float>();
        _rotationSpeeds = new List<float>();
        // Stones are packed into half the height, starting a quarter up. With 3.5 and 5 stones,
        // centers run from 0.875 to 2.275 in steps of 0.35.
        var distBetweenStones = _stoneFeetHeight * .5f / _stones.Count;
        for (int i = 0; i < _stones.Count; i++)
        {
            // The index is reversed so the lowest stone gets the largest gravity, speed and
            // radius, reversing Awake's bottom-to-top ordering.
            var inverseIndex = _stones.Count - i - 1;
            _orbitCenters.Add(new Vector3(0, _stoneFeetHeight * .25f + i * distBetweenStones, 0));
            _rotationSpeeds.Add(_originalRotationSpeeds[i]);
            _gravityStrengths.Add((float)_rng.NextDouble() * 4 + 15.0f + inverseIndex * .5f);
            _maxVelocities.Add((float)_rng.NextDouble() * 3 + 20.0f + inverseIndex);
            // Radii of at least 1 put the stones in wide, fast orbits compared with the default
            // ones under 1 unit.
            var orbitRadius = (float)_rng.NextDouble() * 1 + inverseIndex * .2f + 1;
            _orbitRadii.Add(orbitRadius);
        }
        _boostVelocity = true;
    }
    // Update is called once per frame
    void Update()
    {
        if (_stonesDeactivated)
            return;
        // Latches on the first frame health reaches zero; after that the stones stay hidden and no
        // physics runs.
        if (_entityStats != null && _entityStats.Health <= 0)
        {
            _stonesDeactivated = true;
            foreach (var st in _stones)
                st.gameObject.SetActive(false);
            return;
        }

        for (int i = 0; i < _stones.Count; i++)
        {
            var diffToTarget = transform.position + _orbitCenters[i] - _stones[i].position;
            var strengthToTarget = diffToTarget.magnitude;
            // The ratio is 0 at the center and reaches 1 at the orbit radius, so a stone drifts
            // freely near its center instead of snapping to it.
            float gravityFactor = Mathf.Clamp(strengthToTarget / _orbitRadii[i], 0.0f, 1.0f); //gravity is smaller near the center
            var vec1 = diffToTarget.normalized * gravityFactor * _gravityStrengths[i] * Time.deltaTime;
            _velocities[i] += vec1;
            float orbitOuterRadius = _orbitRadii[i] * 1.1f;
            float maxTPForce = _orbitRadii[i] * 1.5f;

            // Calculate the dot product to check if the stone is moving towards or away from the target
            float dotProduct = Vector3.Dot(diffToTarget, _velocities[i]);

            // Apply magnet force based on the conditions
            if (strengthToTarget > orbitOuterRadius)
            {
                // The pull ramps from 0 at 1.1r to full at 1.5r. With r = 1 and distance 1.3, (1.3
                // − 1.1) / 0.4 gives 0.5.
                float targetPositionForce = Mathf.Clamp((strengthToTarget - orbitOuterRadius) / (maxTPForce - orbitOuterRadius), 0.0f, 1.0f); // Normalize magnet force
                // This is the gap between a full-speed velocity toward the center and the current
                // velocity, so the pull steers the stone rather than only adding speed.
                Vector3 magnetDirection = diffToTarget.normalized * _maxVelocities[i] - _velocities[i];
                _velocities[i] += magnetDirection.normalized * targetPositionForce * Time.deltaTime * _magnetStrengthToGolem;

                // Add an additional magnet force if the stone is moving away from the target
                if (dotProduct < -0.5f)
                {
                    _velocities[i] += magnetDirection.normalized * targetPositionForce * Time.deltaTime * _magnetStrengthToGolem * 1.5f;
                }
            }
            var result = Quaternion.FromToRotation(Vector3.right, new Vector3(diffToTarget.x, diffToTarget.y, 0));
            result.ToAngleAxis(out float angle, out Vector3 axis);
            angle = (angle % 360 + 360) % 360; // ensure it's in the range [0, 360)
            float tolerance = 90 * .5f; // Tolerance in degrees

            // Check if the angle is within the desired ranges
            bool inFirstRange = (angle >= 0 && angle < tolerance) || (angle > 360 - tolerance && angle <= 360);
            // True when the offset to the center points within 45° of horizontal; only for mostly
            // vertical offsets is vertical motion traded for sideways motion.
            bool isLeftOrRight = ((angle > 180 - tolerance && angle < 180 + tolerance) || inFirstRange);

            if (!isLeftOrRight)
            {
                // Calculate horizontal velocity magnitude
                Vector2 horizontalVelocity = new Vector2(_velocities[i].x, _velocities[i].z);
                float horizontalMagnitude = horizontalVelocity.magnitude;
                // Check if vertical velocity is significantly larger than horizontal
                if (Mathf.Abs(_velocities[i].y) > horizontalMagnitude * 0.5f)
                {
                    // For example, vy = 4 at dt = 0.02 gives 0.8, so vy drops to 3.2 while |x|
                    // grows by 0.56 and |z| by 0.24.
                    float changeMagn = Mathf.Abs(_velocities[i].y) * 10.0f * Time.deltaTime;
                    // Calculate the change in velocity components to introduce branching
                    float newY = _velocities[i].y;
                    float newX = _velocities[i].x;
                    float newZ = _velocities[i].z;

                    // Introduce branching by changing velocity components
                    newY = newY > 0 ? newY - changeMagn : newY + changeMagn;
                    newX = newX > 0 ? newX + changeMagn * 0.7f : newX - changeMagn * 0.7f;
                    newZ = newZ > 0 ? newZ + changeMagn * 0.3f : newZ - changeMagn * 0.3f;

                    // Apply the modified velocity
                    _velocities[i] = new Vector3(newX, newY, newZ);
                }
            }
            // Stones below 70% of their cap speed up by 30% per second, so an orbit never dies
            // out.
            if (_velocities[i].magnitude < _maxVelocities[i] * .7f)
                _velocities[i] *= 1.0f + .3f * Time.deltaTime;

            if (_velocities[i].magnitude > _maxVelocities[i])
            {
                _velocities[i] = _velocities[i].normalized * _maxVelocities[i];
            }
            _stones[i].position += _velocities[i] * Time.deltaTime;
            // Swings the stone around the golem's center in the XY plane on top of its own
            // velocity, turning the column into a swirl.
            _stones[i].RotateAround(transform.position, Vector3.forward, _rotationSpeeds[i] * Time.deltaTime);
        }
    }
}
