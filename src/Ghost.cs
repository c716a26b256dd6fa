/*
 * Drives a ghost enemy as a per-frame state machine. It waits until the player is within attack
 * range, then flies straight at the player. It escapes after damaging the player or when its
 * entity controller reports a Hit state. When an escape ends it turns off its collider, waits,
 * reappears at a random point on a circle around the player and chases again. Timers are Time.time
 * stamps, all movement goes through EntityController.Fly, and the Appear and Disappear attacks are
 * triggered at the matching transitions.
 */
using System;
using UnityEngine;

public class Ghost : MonoBehaviour {
    [Header("References")]
    [SerializeField] private BoxCollider2D _collider = null;
    [SerializeField] private EntityController _entityController = null;

    [Header("MoveStats")]
    [SerializeField] private float _attackRange = 10.0f;
    [SerializeField] private float _appearRadiusAroundPlayer = 5.0f;
    [SerializeField] private float _flySpeed = 5.0f;
    [SerializeField] private float _flyAwaySpeed = 8.0f;
    
    [Header("TimeStats")]
    [SerializeField] private float _waitAfterDisappearTime = 2.0f;
    [SerializeField] private float _moveAwayWhenHitTime = 2.0f;
    [SerializeField] private float _moveAwayWhenAttackedTime = 2.0f;
    
    private GameObject _player = null;
    private AiHelperFunctions _aiHelper = null;
    
    /// <summary>
    /// Each Update runs one case, so a transition set in one frame takes effect in the next frame.
    /// </summary>
    private GhostBehaviour _currentBehaviour = GhostBehaviour.Wait;
    private enum GhostBehaviour {
        Disappear,
        Appear,
        ChangePosition,
        Move,
        Escape,
        Wait
    }
    
    private float _waitAfterDisappearTimeStamp = 0.0f;
    private float _moveAwayTimeStamp = 0.0f;

    private static System.Random rng = new System.Random();
    private Vector2 _moveAwayVector = Vector2.zero;
    
    private void Awake()
    {
        _player = GameObject.FindGameObjectWithTag("Player");
        if (_aiHelper == null) {
            _aiHelper = new AiHelperFunctions(_player, _collider.size);
        }
    }

    private void Update() {
        switch (_currentBehaviour) {
            case GhostBehaviour.Disappear:
                _collider.enabled = false;
                _currentBehaviour = GhostBehaviour.ChangePosition;
                // The wait starts when the collider is turned off; with the default 2 seconds,
                // ChangePosition moves the ghost only after more than 2 seconds have passed.
                _waitAfterDisappearTimeStamp = Time.time + _waitAfterDisappearTime;
                break;
            
            case GhostBehaviour.Appear:
                _collider.enabled = true;
                _currentBehaviour = GhostBehaviour.Move;
                break;
            
            case GhostBehaviour.ChangePosition:
                if (Time.time > _waitAfterDisappearTimeStamp) {
                    // The offset has length _appearRadiusAroundPlayer, so with radius 5 the ghost
                    // lands 5 units from the player in a random direction in the XY plane.
                    gameObject.transform.position = _player.transform.position + RandomPointOnCircleEdge();
                    _entityController.Attack<Appear>();
                    _currentBehaviour = GhostBehaviour.Appear;
                }
                break;

            case GhostBehaviour.Move:
                MoveTowardsPlayer();
                
                var entity = _aiHelper.GetLastEntityThatDamagedPlayer();
                
                // Only damage dealt by this very ghost triggers its escape; damage from another
                // entity is ignored.
                if (entity != null && entity.gameObject == gameObject) {
                    _currentBehaviour = GhostBehaviour.Escape;
                    
                    // The offset lies in [0, 0.5), so with default times an escape lasts between 2
                    // and 2.5 seconds.
                    float offset = (float)rng.NextDouble() / 2.0f;
                    _moveAwayTimeStamp = Time.time + _moveAwayWhenAttackedTime + offset;
                    
                    // After a hit on the player, the ghost keeps moving along the velocity it had
                    // at that moment instead of turning away from the player.
                    _moveAwayVector = _entityController.GetVelocity(); 
                }
                break;

            case GhostBehaviour.Wait:
                var distance = Vector2.Distance(_player.transform.position, transform.position);
                if (distance < _attackRange) {
                    _currentBehaviour = GhostBehaviour.Move;
                }
                break;
            
            case GhostBehaviour.Escape:
                if (Time.time < _moveAwayTimeStamp) {
                    _entityController.Fly(_moveAwayVector, _flyAwaySpeed); 
                }
                else {
                    _entityController.StopMoving(true);
                    _entityController.Attack<Disappear>();
                    _currentBehaviour = GhostBehaviour.Disappear;
                }
                break;
        }
        
        // This check runs after the switch, so a Hit state overrides whatever state the switch
        // just set, unless the ghost is already escaping.
        if(_currentBehaviour != GhostBehaviour.Escape && _entityController.GetCurrentState() == StateType.Hit) {
            _currentBehaviour = GhostBehaviour.Escape;

            float offset = (float)rng.NextDouble() / 2.0f;
            _moveAwayTimeStamp = Time.time + _moveAwayWhenHitTime + offset;

            var directionToPlayer = (Vector3) _aiHelper.GetPositionToPlayer(transform.position);
            // The escape direction points away from the player, turned by up to 22.5 degrees either way.
            Quaternion jitter = Quaternion.AngleAxis(((float)rng.NextDouble() - 0.5f) * 45.0f, Vector3.forward);

            // The vector is normalized and negated, so the escape heads away from the player at
            // _flyAwaySpeed.
            _moveAwayVector = jitter * (-directionToPlayer.normalized);
        }
        
    }

    private Vector3 RandomPointOnCircleEdge()
    {
        var startingPosition = Vector3.up * _appearRadiusAroundPlayer;
        // A uniform angle in [0, 360) about the Z axis rotates the up vector to any point on the
        // circle.
        var randomRotation = Quaternion.AngleAxis((float)rng.NextDouble() * 360, Vector3.forward);
        return randomRotation * startingPosition;
    }
    
    private void MoveTowardsPlayer() {
        // Normalizing means the speed comes only from _flySpeed and does not grow with the
        // distance to the player.
        var vectorToPlayer = (_player.transform.position - transform.position).normalized;
        _entityController.Fly(vectorToPlayer, _flySpeed);
    }
}
