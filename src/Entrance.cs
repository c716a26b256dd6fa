/*
 * Places the player at this entrance when its index matches the entry index reported by the
 * scene's LevelLoader, and otherwise destroys itself. For the matching entrance, Start halts the
 * player's controller, disables its UnityPhysics component and moves the player onto the position
 * marker. If an entrance force is enabled, Update then pushes the player until _entranceForceTime
 * has passed, counting from the first frame in which the LevelLoader reports that time is running,
 * and then destroys the object.
 */
using UnityEngine;

public class Entrance : MonoBehaviour
{
    [SerializeField] private int _entranceIndex = -1;
    [SerializeField] private Transform _entrancePositionMarker;
    [SerializeField] private bool _applyExitOffset = true;

    [SerializeField] private bool _applyEntranceForce = false;
    [SerializeField] private Vector2 _entranceForceRight = new Vector2(10, 15);
    [SerializeField] private Vector2 _entranceForceLeft = new Vector2(10, 15);
    private Vector2 _entranceForce = Vector2.zero;
    [SerializeField] private float _entranceForceTime = 0.5f;
    [Range(-1, 1)][SerializeField] private float _floorDifference = 0;
    private float _startTime = -1;

    GameObject _player;
    EntityController _entityController;
    UnityPhysics _physics;
    LevelLoader _levelLoader;

    void Start()
    {
        _applyExitOffset = false;
        if (_entranceIndex < 0)
        {
            Debug.Log("Please set an entrance Index to this entrance instance.");
        }

        _levelLoader = FindObjectOfType<LevelLoader>();
        if (_levelLoader == null)
        {
            Debug.Log("LevelLoader could not be found.");
        }

        //entrance index set to be the entrance
        if (_entranceIndex == _levelLoader.GetEntryIndex())
        {
            _player = GameObject.FindGameObjectWithTag("Player");
            if (_player == null) { Debug.Log("Player could not be found."); return; }

            _physics = _player.GetComponent<UnityPhysics>();
            if (_physics == null) { Debug.Log("Player has no UnityPhysics"); }

            _entityController = _player.GetComponent<EntityController>();
            _entityController.StopMoving(true);
            if (_entityController == null) { Debug.Log("Player has no Controller."); }
            // Immobilization lasts half a second longer than the push, so the player regains
            // control only after the force has ended.
            if (_applyEntranceForce)
                _entityController.ReceiveImmobilize(.5f + _entranceForceTime);

            // With the UnityPhysics component disabled, its FixedUpdate no longer overwrites the
            // rigidbody velocity. Its AddForce, called from Update, still reaches the rigidbody
            // directly.
            _physics.enabled = false;

            Vector2 entryOffset = _applyExitOffset ? _levelLoader.GetEntryOffset() : Vector2.zero;
            Vector2 entrancePosition = new Vector2(_entrancePositionMarker.position.x, _entrancePositionMarker.position.y);

            Vector2 playerPosition = entrancePosition + entryOffset;

            _player.transform.position = new Vector3(playerPosition.x, playerPosition.y);

            if (_applyEntranceForce)
            {
                // The direction is read once here, and the chosen right or left force is used for
                // the whole push.
                if (_entityController.IsMovingRight())
                {
                    _entranceForce = _entranceForceRight;
                }
                else
                {
                    _entranceForce = _entranceForceLeft;
                }
            }
            else
                Destroy(gameObject);
        }
        else
            Destroy(gameObject);
    }

    private void Update()
    {
        // _startTime stays -1 while time is stopped, so the push and its timer both begin on the
        // first frame with time running.
        if (_startTime < 0 && !_levelLoader.IsTimeStopped) //as soon as scene loads is time still stopped
            _startTime = Time.time;

        if (_startTime >= 0 && _entranceForce.sqrMagnitude > 0)
        {
            var elapsedTimePercentage = (Time.time - _startTime) / _entranceForceTime;

            if (elapsedTimePercentage > 1)
            {
                Destroy(gameObject);
                return;
            }

            // The vertical factor falls linearly from 1 + _floorDifference to -1 +
            // _floorDifference over the push. With _floorDifference 0 it is 1 at the start, 0
            // halfway and -1 at the end, so the push rises and then falls.
            var floorDifferenceVelocity = 1 - elapsedTimePercentage * 2 + Mathf.Clamp(_floorDifference, -1, 1);
            // Scaling by frame time times 1000 makes the push per second independent of frame
            // rate. For example, force (10, 15) with 0.016 s frames gives x 160 and, at the start,
            // y 240.
            Vector2 requestedVelocity = new Vector2(_entranceForce.x , _entranceForce.y * floorDifferenceVelocity) * Time.deltaTime * 1000;

            _physics.AddForce(requestedVelocity);

            Debug.DrawRay(_player.transform.position, new Vector3(requestedVelocity.x, requestedVelocity.y));
        }
    }
}
