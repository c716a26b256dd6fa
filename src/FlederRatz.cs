/*
 * Controls a flying enemy that patrols along the terrain, chases the player to dive-bomb from a
 * hover point, and searches where it last saw the player. Update runs GatherInformation,
 * SwitchBehaviour and Move in that order, so this frame's perception drives both the behaviour
 * choice and the steering. Move runs a nine-ray forward scan to get a target height and a wall
 * flag, then steers according to the behaviour. While chasing, a sub-state cycles through
 * FlyToAttackPosition, Charging and Attacking: the bat keeps its distance, hovers above the
 * player, fires DiveBomb and starts over.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class FlederRatz : MonoBehaviour
{
    [Header("Movement")]
    [SerializeField] private float _flyingHeightAndHorizontalPerception = 2.5f;
    [SerializeField] private float _verticalPlayerMagnetStrength = 0.5f;
    [SerializeField] private float _flyDownWeight = 0.1f;

    [SerializeField] private float _followTimeAfterPlayerEscaped = 3f;
    [SerializeField] private float _wallDistToTurn = 1f;
    /// <summary>
    /// Speed factors passed to Fly, limited to 0 through 1 in the inspector.
    /// </summary>
    [SerializeField][Range(0f,1f)] private float _patrolSpeed = 0.3f;
    [SerializeField][Range(0f,1f)] private float _chasingPlayerSpeed = 0.5f;

    /// <summary>
    /// Sets the swing rate while searching; the facing flips every π times this value, about 6.3
    /// seconds with 2.
    /// </summary>
    [SerializeField] private float _lookingInOneDirectionTimeWhenSearchingPlayer = 2f;
    
    [Header("Attack and Skills")]
    [SerializeField] private float _minAttackRange = 6;
    [SerializeField] private float _maxAttackRange = 7;

    [SerializeField] private float _chargingTime = 2;
    /// <summary>
    /// Highest the hover point sits above the floor, or above the player when no floor is found.
    /// </summary>
    [SerializeField] private float _maxChargingHeight = 4;
    [SerializeField] private float _maxChargingSpeed = 0.15f;

    [Header("Perception")]
    [SerializeField] private float _perceptionRange = 20f;
    /// <summary>
    /// Shorter range, used when the bat faces away from the player.
    /// </summary>
    [SerializeField] private float _perceptionRangeBack = 10f;

    [Header("References")]
    [SerializeField] private EntityController _entityController;
    [SerializeField] private BoxCollider2D _collider;

    [Header("Debug")] 
    [SerializeField] private SpriteRenderer _spriteRenderer;

    private bool _moveRight = true;
    private AiHelperFunctions _aiHelper;

    private StateType _previousState;

    private FlederRatzBehaviour _currentBehaviour;
    /// <summary>
    /// Starts at FlyToAttackPosition, and Normal resets it there every frame, so each chase begins
    /// by positioning.
    /// </summary>
    private ChasingState _currentChasingState = ChasingState.FlyToAttackPosition;
    private float _behaviourStartedAt;
    private bool _playerDetected;

    private float _chargingStartTimeStamp;
    
    private Vector2 _entityToPlayer = Vector2.positiveInfinity;
    private Vector2 _lastEntityToPlayer = Vector2.positiveInfinity;
    private float _playerLastPerceptedTimeStamp = float.MinValue;
    /// <summary>
    /// Last sighted player position; SearchingPlayer flies toward it.
    /// </summary>
    private Vector2 _playerLastPerceptedPosition = Vector2.zero;

    /// <summary>
    /// Set when DiveBomb is requested; the next Attacking frame outside the Attack state clears it
    /// and returns to positioning.
    /// </summary>
    private bool _skillExecuted;

    private static System.Random rng = new System.Random();

    private void Awake()
    {
        if (!_entityController.IsMovingRight()) _moveRight = false;
        if (_aiHelper == null)
            _aiHelper = new AiHelperFunctions(GameObject.FindGameObjectWithTag("Player"), _collider.size);
    }

    void Update()
    {
        GatherInformation();
        SwitchBehaviour();
        Move();
        _previousState = _entityController.GetCurrentState();

        // A dead bat is told to stop every frame, after Move has run.
        if (_entityController.IsDead) {
            _entityController.StopMoving(true);
        }
    }
    
    private void GatherInformation()
    {
        // Facing the player uses the longer range, and facing away uses the shorter back range.
        float perceptionRange = _aiHelper.IsLookingInPlayerDirection(_moveRight, transform.position)
            ? _perceptionRange
            : _perceptionRangeBack;
        
        _lastEntityToPlayer = _entityToPlayer;
        _entityToPlayer = _aiHelper.GetPositionToPlayer(transform.position);
        // Sight is tested from two origins, 0.4 below and 0.4 above the bat, at the range chosen
        // above.
        _playerDetected = _aiHelper.IsPlayerInSight(perceptionRange, transform.position + new Vector3(0, -0.4f, 0), transform.position + new Vector3(0, 0.4f, 0));

        if (_playerDetected)
        {
            _playerLastPerceptedTimeStamp = Time.time;
            _playerLastPerceptedPosition = _aiHelper.GetPlayerPos();
        }
    }

    private void SwitchBehaviour()
    {
        switch (_currentBehaviour)
        {
            case FlederRatzBehaviour.Normal:
                _currentChasingState = ChasingState.FlyToAttackPosition;
                if (_playerDetected)
                {
                    ChangeBehaviourTo(FlederRatzBehaviour.ChasingPlayer);
                }
                break;
            case FlederRatzBehaviour.ChasingPlayer:
                // Losing sight switches to searching at once; the escape timer applies only in
                // SearchingPlayer.
                if (!_playerDetected)
                {
                    ChangeBehaviourTo(FlederRatzBehaviour.SearchingPlayer);
                }
                break;
            case FlederRatzBehaviour.SearchingPlayer:
                
                if(!_playerDetected)
                {
                    // For example, with 3 seconds a player unseen for 3.1 seconds ends the search.
                    if(Time.time - _playerLastPerceptedTimeStamp > _followTimeAfterPlayerEscaped) ChangeBehaviourTo(FlederRatzBehaviour.Normal);
                }
                else
                {
                    ChangeBehaviourTo(FlederRatzBehaviour.ChasingPlayer);
                    
                }
                
                break;
        }
    }

    private void Move()
    {
        Vector2 playerPos = _aiHelper.GetPlayerPos();
        Vector2 entityPosition = new Vector2(transform.position.x, transform.position.y);

        float rayLenght = 0f;

        float hightestTerrainPoint = 0;

        int lineCount = 8;
        // Spacing is 5/8 = 0.625; with no player shift the rays run from y-2.6 to y+2.4, 0.5 ahead
        // of the bat.
        float lineDist = (2f * _flyingHeightAndHorizontalPerception) / lineCount;

        // Positive when the bat is more than 1.5 above the player; with the default strength it
        // lowers the scan window by half that gap.
        float playerMagnetDownShift = _playerDetected ? (entityPosition.y - (playerPos.y + 1.5f)) * _verticalPlayerMagnetStrength : 0f;

        float verticalStartPos = -(((lineCount * lineDist) * 0.5f) + _flyDownWeight + playerMagnetDownShift);


        float avgTerrainDetected = 0.5f;
        float avgTerrainHeight = 0;
        float avgTerrainCount = 0;
        for (int i = 0; i < lineCount + 1; i++)
        {
            float currentScanHeight = i * lineDist;
            Vector2 rayOrigin = new Vector2(transform.position.x + (_moveRight ? +avgTerrainDetected : -avgTerrainDetected), transform.position.y + (verticalStartPos + currentScanHeight));
            Vector2 rayOriginToEntity = entityPosition - rayOrigin;


            // Only rays with a clear line back to the bat are cast forward, and their heights are
            // averaged weighted by open forward distance, or by 10 on a miss.
            if (!_aiHelper.CheckForTerrain(rayOrigin, rayOriginToEntity, out RaycastHit2D hit))
            {
                Vector2 dir = _moveRight ? Vector2.right * 10f : Vector2.left * 10f;
                if (_aiHelper.CheckForTerrain(rayOrigin, dir, out hit))
                {
                    float distance = hit.distance;
                    hightestTerrainPoint = hightestTerrainPoint < distance ? distance : hightestTerrainPoint;
                    avgTerrainHeight += rayOrigin.y * hit.distance;
                    avgTerrainCount += hit.distance;
                }
                else
                {
                    hightestTerrainPoint = 10f;
                    avgTerrainHeight += rayOrigin.y * 10;
                    avgTerrainCount += 10;
                }
            }
        }

        // Farthest open forward distance plus the 0.5 origin offset; if every ray was blocked
        // toward the bat it stays 0 and becomes 0.5.
        hightestTerrainPoint += avgTerrainDetected;

        float avgTerrainY = avgTerrainHeight == 0 ? transform.position.y : avgTerrainHeight / avgTerrainCount;
        
        float wallAvoidX = hightestTerrainPoint;

        // No separate wall cast is made, so the wall flag rests only on the scan: 0.5 from fully
        // blocked rays is below the default _wallDistToTurn of 1 and counts as a wall.
        rayLenght = hightestTerrainPoint;



        Debug.DrawLine((Vector3)entityPosition + new Vector3((_moveRight ? wallAvoidX : -wallAvoidX), 2f), (Vector3)entityPosition + new Vector3((_moveRight ? wallAvoidX : -wallAvoidX), -2f), Color.yellow);
        
        bool wall = rayLenght < _wallDistToTurn;
        
        _aiHelper.CheckForTerrain(entityPosition, Vector2.up * 10, out _, true);
        
        Debug.DrawLine(new Vector2(transform.position.x - .25f, avgTerrainY), new Vector2(transform.position.x + .25f, avgTerrainY), Color.green);
        
        // Only the horizontal gap is used; height plays no part in the range band checks.
        float distToPlayerX = Mathf.Abs(_entityToPlayer.x);

        switch (_currentBehaviour)
        {

            case FlederRatzBehaviour.Normal:
                // Patrol flips at walls and follows the weighted terrain height, without any bob.
                if (wall)_moveRight = !_moveRight;
                float yDif = avgTerrainY - transform.position.y;
                Vector2 dir = new Vector2(_moveRight ? 1 : -1, yDif);
                _entityController.Fly(dir, _patrolSpeed);
                break;
            
            case FlederRatzBehaviour.ChasingPlayer:
                yDif = avgTerrainY - transform.position.y;
                bool isMoving = true;
                float speed = _chasingPlayerSpeed;
                switch (_currentChasingState)
                {
                    case ChasingState.Attacking:
                        // While the controller plays its Attack state, the bat holds still.
                        if (_entityController.GetCurrentState() == StateType.Attack)
                        {
                            yDif = 0;
                            isMoving = false;
                            speed = 0;
                        }
                        else
                        {
                            // Once the Attack state has ended after a DiveBomb request, the cycle
                            // restarts with positioning.
                            if (_skillExecuted)
                            {
                                _currentChasingState = ChasingState.FlyToAttackPosition;
                                _skillExecuted = false;
                            }
                            else
                            {
                                // DiveBomb fires only while the bat faces the player; otherwise it
                                // turns toward the player's side and drifts at 0.1 without
                                // vertical steering.
                                if (_aiHelper.IsLookingInPlayerDirection(_moveRight, transform.position))
                                {
                                    _entityController.Attack<DiveBomb>();
                                    _skillExecuted = true;
                                }
                                else
                                {
                                    _moveRight = _entityToPlayer.x < 0 ? false : true;
                                    yDif = 0;
                                    isMoving = true;
                                    speed = 0.1f;
                                }
                            }
                        }



                        
                        // The x component is 1 when moving and 0 when held, so speed alone sets
                        // the pace; held frames send a zero x at zero speed.
                        float minSpeed = isMoving ? 1 : 0;
                        dir = new Vector2(_moveRight ? minSpeed : -minSpeed, yDif);
                        _entityController.Fly(dir, speed);
                        break;
                    
                    case ChasingState.FlyToAttackPosition:
                        
                        
                        
                        // Too far (over _maxAttackRange) moves toward the player, and too close
                        // (under _minAttackRange) moves away. With 6 and 7, a gap of 10
                        // approaches, 4 retreats and 6.5 starts charging.
                        if (distToPlayerX > _maxAttackRange && !wall)
                        {
                            _moveRight = _entityToPlayer.x < 0 ? false : true;
                        }
                        else if (distToPlayerX < _minAttackRange && !wall)
                        {
                            _moveRight = _entityToPlayer.x < 0 ? true : false;
                        }
                        
                        else
                        {
                            // Within the band, or at any wall, the bat faces the player and begins
                            // charging, recording the start time.
                            _moveRight = _entityToPlayer.x < 0 ? false : true;
                            _currentChasingState = ChasingState.Charging;
                            _chargingStartTimeStamp = Time.time;
                        }
                        
                        minSpeed = isMoving ? 1 : 0;
                        dir = new Vector2(_moveRight ? minSpeed : -minSpeed, yDif);
                        _entityController.Fly(dir, speed);
                        break;
                    
                    case ChasingState.Charging:
                        
                        Vector2 chargePosition = playerPos;
                        // For _chargingTime seconds the bat flies to a hover point. On the frame
                        // time runs out it switches to Attacking and, since chargePosition is
                        // still the player's position, flies toward the player.
                        if (Time.time - _chargingStartTimeStamp < _chargingTime)
                        {
                            bool hitTop = _aiHelper.CheckForTerrain(transform.position, Vector2.up * 10, out RaycastHit2D topHit, false);
                            bool hitBot = _aiHelper.CheckForTerrain(transform.position, Vector2.down * 10, out RaycastHit2D botHit, false);

                            // The hover point sits the band's midpoint (6.5 with the defaults)
                            // from the player on the bat's side: a player to the left of the bat
                            // gives player x + 6.5.
                            float floatingX = ((_minAttackRange + _maxAttackRange) * 0.5f);
                            float chargingX = _entityToPlayer.x < 0 ? playerPos.x + floatingX : playerPos.x - floatingX;

                            // With no floor or ceiling within 10, the bat charges _maxChargingHeight
                            // above the player.
                            float chargingY = playerPos.y + _maxChargingHeight;
                            
                            
                            // With both floor and ceiling within 10, the height is floor +
                            // min(_maxChargingHeight, gap - 1). For example, a ceiling 3 above and
                            // a floor 2 below give gap 5 and min(4, 4) = 4, so floor + 4, one
                            // under the ceiling.
                            if (hitBot & hitTop)
                            {
                                float distanceBetweenCeilingFloor = topHit.distance + botHit.distance;

                                chargingY = Mathf.Min(_maxChargingHeight, distanceBetweenCeilingFloor - 1);
                                chargingY = botHit.point.y + chargingY;
                            }
                            else if (hitBot)
                            {
                                // With only a floor found, the hover point sits a fixed height
                                // above the floor.
                                chargingY = botHit.point.y + _maxChargingHeight;
                            }
                            else if (hitTop)
                            {
                                // With only a ceiling found, the hover point sits above the player
                                // but at least 1 below the ceiling.
                                chargingY = Mathf.Min(playerPos.y + _maxChargingHeight, topHit.point.y - 1);
                            }
                            

                            chargePosition = new Vector3(chargingX, chargingY);
                            
                            Debug.DrawLine(new Vector3(chargingX - 0.1f, chargingY), new Vector3(chargingX + 0.1f, chargingY), Color.blue);
                            Debug.DrawLine(new Vector3(chargingX, chargingY - 0.1f), new Vector3(chargingX, chargingY + 0.1f), Color.blue);
                        
                        }
                        else
                        {
                            _currentChasingState = ChasingState.Attacking;
                        }
                        
                        // Unnormalized offset to the target, passed to Fly with _maxChargingSpeed.
                        Vector2 dirToPlayer = chargePosition - new Vector2(transform.position.x, transform.position.y);
                        
                        _entityController.Fly(dirToPlayer, _maxChargingSpeed);
                        break;
                }
                break;
            
            case FlederRatzBehaviour.SearchingPlayer:

                float moveSpeed = 0f;
                Vector2 dirToLastPlayerPos = _playerLastPerceptedPosition - entityPosition;
                
                // When more than 3 units from the last seen x, the bat heads there at chasing
                // speed.
                if (Mathf.Abs(dirToLastPlayerPos.x) > 3f)
                {
                    _moveRight = dirToLastPlayerPos.x > 0 ? true : false;
                    moveSpeed = _chasingPlayerSpeed;
                }
                else
                {
                    // Near that spot, the bat faces right while the sine is positive and left
                    // otherwise. It creeps at 0.1 but stops once it is more than 0.3 past the last
                    // seen x in its facing direction, so it sways around that spot.
                    if (Mathf.Sin(Time.time * (1f/_lookingInOneDirectionTimeWhenSearchingPlayer)) > 0)
                    {
                        _moveRight = true;
                        moveSpeed = 0.1f;
                        if (dirToLastPlayerPos.x < -0.3f) moveSpeed = 0;
                    }
                    else
                    {
                        _moveRight = false;
                        moveSpeed = 0.1f;
                        if (dirToLastPlayerPos.x > 0.3f) moveSpeed = 0;
                    }
                }
                
                yDif = avgTerrainY - transform.position.y;
                dir = new Vector2(_moveRight ? 1 : -1, yDif);
                _entityController.Fly(dir, moveSpeed);
                break;
        }
    }

    /// <summary>
    /// Restarts _behaviourStartedAt only on a real change of behaviour.
    /// </summary>
    private void ChangeBehaviourTo(FlederRatzBehaviour newBehaviour)
    {
        if (_currentBehaviour != newBehaviour)
        {
            _behaviourStartedAt = Time.time;
            _currentBehaviour = newBehaviour;
        }
    }
    
    private void OnValidate()
    {
    }

    /// <summary>
    /// Normal patrols, ChasingPlayer runs the attack cycle, and SearchingPlayer goes to the last
    /// seen position.
    /// </summary>
    public enum FlederRatzBehaviour
    {
        Normal, ChasingPlayer, SearchingPlayer
    }

    /// <summary>
    /// Sub-states of ChasingPlayer, advanced in Move.
    /// </summary>
    public enum ChasingState
    {
        Attacking, FlyToAttackPosition, Charging
    }
}
