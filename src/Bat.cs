/*
 * Drives a flying enemy each frame by reading the player's offset, choosing one of three
 * behaviours and steering through the controller's Fly calls. Update runs GatherInformation,
 * SwitchBehaviour and Move in that order, so each step reads values the step before it wrote this
 * frame. Only after that does Update store the controller state for next frame's hit check. Move
 * scans nine rays ahead of the bat to find a target height weighted toward open space. It then
 * either rises toward the ceiling to sleep, chases the player in passes, or flees after a hit.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class Bat : MonoBehaviour
{
    [Header("Movement")]
    [SerializeField] private float _flyingHeightAndHorizontalPerception = 4f;
    /// <summary>
    /// Scales how far the scan window shifts down while the player is detected, which pulls the
    /// target height toward 1.5 above the player.
    /// </summary>
    [SerializeField] private float _verticalPlayerMagnetStrength = 0.5f;
    [SerializeField] private float _flyDownWeight = 0.1f;
    /// <summary>
    /// Sets the bob: _flyingHeightCurve swings between plus and minus half this value, so 2 gives
    /// ±1.
    /// </summary>
    [SerializeField] private float _upAndDownAmplitude = 2f;
    /// <summary>
    /// Multiplies a base angular rate of π/2 per second, so 1 gives a four-second bob cycle.
    /// </summary>
    [SerializeField] private float _upAndDownFrequency = 1f;
    
    [SerializeField] private bool _fleeAfterHit = true;
    [SerializeField] private float _runFromPlayerTime = 5f;
    
    [SerializeField] private float _followTimeAfterPlayerEscaped = 2f;
    [SerializeField] private float _wallDistToTurn = 1f;
    [SerializeField] private float _ceilingDistToSleep = 1f;

    [Header("Attack and Skills")]
    [SerializeField] private float _turnDistanceAfterPassingPlayer = 4f;
    [SerializeField] private float _turnAfterTime = 1.9f;

    [Header("Perception")]
    [SerializeField] private float _perceptionRange = 10f;
    [SerializeField] private float _perceptionRangeSleeping = 5f;

    [Header("References")]
    [SerializeField] private EntityController _entityController;
    [SerializeField] private BoxCollider2D _collider;
    [Header("Debug")] 
    [SerializeField] private SpriteRenderer _spriteRenderer;

    private bool _moveRight = true;
    private AiHelperFunctions _aiHelper;
    private StateType _previousState;

    private BatBehaviour _currentBehaviour;
    private ChasingState _currentChasingState;
    private float _behaviourStartedAt;
    private bool _playerDetected;

    /// <summary>
    /// Starts at infinity so the range test fails until GatherInformation has run once.
    /// </summary>
    private Vector2 _entityToPlayer = Vector2.positiveInfinity;
    private Vector2 _lastEntityToPlayer = Vector2.positiveInfinity;
    /// <summary>
    /// MinValue makes the follow timeout count as already elapsed before the player has ever been
    /// seen.
    /// </summary>
    private float _playerLastPerceptedTimeStamp = float.MinValue;
    private float _flyingHeightCurve;
    /// <summary>
    /// Set when the chasing sub-state flips from Charging to Turning; the turn timeout counts from
    /// this moment.
    /// </summary>
    float _timeStampPassedPlayer;

    private static System.Random rng = new System.Random();

    private void Awake()
    {
        // Starts facing the same way as the controller so that the first Move does not steer
        // against it.
        if (!_entityController.IsMovingRight()) _moveRight = false;
        if (_aiHelper == null)
            _aiHelper = new AiHelperFunctions(GameObject.FindGameObjectWithTag("Player"), _collider.size);
    }

    void Update()
    {
        GatherInformation();
        SwitchBehaviour();
        Move();
        // Stored after SwitchBehaviour, so on the next frame it holds the previous frame's state
        // and the Hit check fires only on the frame Hit begins.
        _previousState = _entityController.GetCurrentState();

        if (_entityController.GetCurrentState() == StateType.Death)
        {
            // Once the death animation is half played, flying is switched off so the body falls;
            // the animation is paused while airborne and resumed once grounded.
            if (_entityController.Anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.5f)
            {
                _entityController.SetFlying(false);
                if (!_entityController.IsGrounded())
                {
                    _entityController.PauseAnimation();
                }
                else
                {
                    _entityController.ResumeAnimation();
                }
            }
        }
    }

    private void GatherInformation()
    {
        // The range depends on controller state: Idle uses the sleeping range, and every other
        // state uses the normal one.
        float perceptionRange = _entityController.GetCurrentState() == StateType.Idle
            ? _perceptionRangeSleeping
            : _perceptionRange;
        
        _lastEntityToPlayer = _entityToPlayer;
        _entityToPlayer = _aiHelper.GetPositionToPlayer(transform.position);

        // Bob offset from global time; for example at t=1 with the defaults it is sin(π/2)*2*0.5 =
        // 1.
        _flyingHeightCurve = Mathf.Sin(Time.time * (Mathf.PI / 2) * _upAndDownFrequency) * _upAndDownAmplitude * 0.5f;
        _playerDetected = _entityToPlayer.magnitude < perceptionRange;

        if (_playerDetected) _playerLastPerceptedTimeStamp = Time.time;
    }

    private void SwitchBehaviour()
    {
        // Entering Hit switches to fleeing even in the middle of a chase. ChangeBehaviourTo
        // ignores a repeat, so a second hit while fleeing does not restart the flee timer.
        if (_fleeAfterHit && _previousState != StateType.Hit && _entityController.GetCurrentState() == StateType.Hit)
        {
            ChangeBehaviourTo(BatBehaviour.RunFromPlayer);
        }
        
        switch (_currentBehaviour)
        {
            case BatBehaviour.Normal:

                if (_playerDetected)
                {
                    // Turns to face the player before chasing if the helper reports the bat is
                    // facing away.
                    if (!_aiHelper.IsLookingInPlayerDirection(_moveRight,transform.position))
                    {
                        _moveRight = !_moveRight;
                    }
                    ChangeBehaviourTo(BatBehaviour.ChasingPlayer);
                }

                break;
            case BatBehaviour.RunFromPlayer:
                // Fleeing ends after _runFromPlayerTime from its start, then returns to chasing if
                // the player is in range, or to Normal otherwise.
                if (Time.time - _behaviourStartedAt > _runFromPlayerTime)
                {
                    if (_playerDetected)
                    {
                        ChangeBehaviourTo(BatBehaviour.ChasingPlayer);
                    }
                    else
                    {
                        ChangeBehaviourTo(BatBehaviour.Normal);
                    }
                }
                break;
            case BatBehaviour.ChasingPlayer:
                // Chasing survives short losses of contact and ends only once the player has been
                // out of range for longer than _followTimeAfterPlayerEscaped.
                if (!_playerDetected && Time.time - _playerLastPerceptedTimeStamp > _followTimeAfterPlayerEscaped)
                    ChangeBehaviourTo(BatBehaviour.Normal);
                break;
        }
    }

    private void Move()
    {
        Vector2 playerPos = _aiHelper.GetPlayerPos();
        Vector2 entityPosition = new Vector2(transform.position.x, transform.position.y);

        // Starting wall distance from the helper; the farthest open ray found below can raise it,
        // so the larger of the two decides the wall test.
        float rayLenght = _aiHelper.CheckForWall(_moveRight, transform.position);

        float hightestTerrainPoint = 0;

        int lineCount = 8;
        // The loop casts nine rays (0 through lineCount inclusive) spaced lineDist apart; with the
        // defaults lineDist is 8/8 = 1.
        float lineDist = (2f * _flyingHeightAndHorizontalPerception) / lineCount;

        // Positive when the bat is more than 1.5 above the player. For example, bat y 5 and player
        // y 1 give (5 - 2.5) * 0.5 = 1.25, which moves the window down by 1.25.
        float playerMagnetDownShift =  _playerDetected ? (entityPosition.y - (playerPos.y + 1.5f)) * _verticalPlayerMagnetStrength : 0f;

        // Bottom of the scan window relative to the bat; with the defaults and no shift it is
        // -4.1, so the rays run from y-4.1 to y+3.9.
        float verticalStartPos = -(((lineCount * lineDist) * 0.5f) + _flyDownWeight + playerMagnetDownShift);


        // Horizontal offset of each ray origin ahead of the bat; it is also added to the farthest
        // distance afterwards.
        float avgTerrainDetected = 0.5f;
        float avgTerrainHeight = 0;
        float avgTerrainCount = 0;

        for (int i = 0; i < lineCount + 1; i++)
        {
            float currentScanHeight = i * lineDist;
            Vector2 rayOrigin = new Vector2(transform.position.x + (_moveRight ? +avgTerrainDetected : -avgTerrainDetected), transform.position.y + (verticalStartPos + currentScanHeight));
            Vector2 rayOriginToEntity = entityPosition - rayOrigin;

            // A ray counts only if the line from its origin back to the bat is clear, so heights
            // beyond a floor or ceiling are skipped.
            if (!_aiHelper.CheckForTerrain(rayOrigin, rayOriginToEntity, out RaycastHit2D hit))
            {
                Vector2 dir = _moveRight ? Vector2.right * 10f : Vector2.left * 10f;
                // Casts 10 units forward. The hit distance, or 10 on a miss, weights that ray's
                // height, so heights with more open space ahead pull the average harder; for
                // example, origins at y 2 with weight 10 and y 0 with weight 2 give (20 + 0) / 12
                // ≈ 1.67.
                if (_aiHelper.CheckForTerrain(rayOrigin, dir, out hit))
                {
                    float distance = hit.distance;
                    hightestTerrainPoint = hightestTerrainPoint < distance ? distance : hightestTerrainPoint;
                    avgTerrainHeight += rayOrigin.y * hit.distance;
                    avgTerrainCount += hit.distance;
                }
                else
                {
                    // A miss sets the farthest distance straight to 10, and later shorter hits
                    // cannot lower it because only larger distances replace it.
                    hightestTerrainPoint = 10f;
                    avgTerrainHeight += rayOrigin.y * 10;
                    avgTerrainCount += 10;
                }
            }
        }

        hightestTerrainPoint += avgTerrainDetected;

        // Falls back to the bat's own height when no ray contributed, or when the weighted sum
        // comes to exactly zero.
        float avgTerrainY = avgTerrainHeight == 0 ? transform.position.y : avgTerrainHeight / avgTerrainCount;

        rayLenght = Mathf.Max(rayLenght, hightestTerrainPoint);



        Debug.DrawLine((Vector3)entityPosition + new Vector3((_moveRight ? rayLenght : -rayLenght), 2f), (Vector3)entityPosition + new Vector3((_moveRight ? rayLenght : -rayLenght), -2f), Color.yellow);
        
        // Compares the larger of the helper's wall distance and the farthest open ray plus 0.5;
        // only the chasing branch reads this flag.
        bool wall = rayLenght < _wallDistToTurn;
        
        float height = 0;
        // Distance to terrain straight above, set to 10 when nothing is hit; Normal uses it to
        // decide when to sleep.
        if (_aiHelper.CheckForTerrain(entityPosition, Vector2.up * 10, out var hit2, true))
        {
            height = hit2.distance;
        }
        else
        {
            height = 10;
        }
        
        Debug.DrawLine(new Vector2(transform.position.x - .5f, avgTerrainY), new Vector2(transform.position.x - .25f, avgTerrainY), Color.white);
        Debug.DrawLine(new Vector2(transform.position.x + .5f, avgTerrainY), new Vector2(transform.position.x + .25f, avgTerrainY), Color.white);
        
        Debug.DrawLine(new Vector2(transform.position.x - .25f, avgTerrainY+_flyingHeightCurve), new Vector2(transform.position.x + .25f, avgTerrainY+_flyingHeightCurve), Color.green);
        
        switch (_currentBehaviour)
        {
            case BatBehaviour.Normal:
                // Within _ceilingDistToSleep of the ceiling, the bat stops and hangs.
                if (height < _ceilingDistToSleep)
                {
                    _entityController.Fly(Vector2.zero, 0);
                    _entityController.StopMoving(true);
                }
                else
                {
                    // The vertical part is curve + amp/2 + 0.5, which ranges from 0.5 to amp + 0.5
                    // (0.5 to 2.5 with the defaults), so a Normal bat keeps rising until the
                    // ceiling check stops it.
                    Vector2 dir = new Vector2(_moveRight ? 0.5f : -0.5f, _flyingHeightCurve + _upAndDownAmplitude * 0.5f + 0.5f);

                    _entityController.Fly(dir, 0.5f);
                }


                break;
            case BatBehaviour.ChasingPlayer:
                var previousState = _currentChasingState;
                float direction = _moveRight ? 1 : -1;
                // The sign is the opposite of the player's x offset: -1 when the offset is
                // positive, 1 otherwise.
                float playerDirection = _entityToPlayer.x > 0 ? -1 : 1;
                // Equal signs give Turning and different signs give Charging. For example, moving
                // right (1) with an offset x of -2 gives playerDirection 1, so the state is
                // Turning.
                _currentChasingState = direction == playerDirection ? ChasingState.Turning : ChasingState.Charging;

                if (previousState == ChasingState.Charging && _currentChasingState == ChasingState.Turning) _timeStampPassedPlayer = Time.time;
                // Turning ends after _turnAfterTime since the last Charging-to-Turning switch, or
                // once the horizontal gap exceeds _turnDistanceAfterPassingPlayer. A wall forces a
                // turn in either sub-state.
                bool isTimeUp = _currentChasingState == ChasingState.Turning && Time.time - _timeStampPassedPlayer > _turnAfterTime;
                bool isPlayerPassed = _currentChasingState == ChasingState.Turning && Mathf.Abs(_entityToPlayer.x) > _turnDistanceAfterPassingPlayer;
                
                if (isTimeUp || isPlayerPassed || wall)
                {
                    _moveRight = !_moveRight;
                    _currentChasingState = ChasingState.Charging;
                }
                
                // Vertical steer is the gap between the bobbing target height and the bat, so it
                // shrinks to zero as the bat reaches that height.
                float yDif = avgTerrainY + _flyingHeightCurve - transform.position.y;
                Vector2 adjustDir = new Vector2(_moveRight ? 1 : -1, yDif);
                _entityController.Fly(adjustDir, 1);
                Debug.DrawRay(transform.position, adjustDir * 0.5f, Color.cyan);
                
                if (direction == 1) Debug.DrawRay(transform.position + Vector3.up, Vector3.right, Color.red);
                else Debug.DrawRay(transform.position + Vector3.up, Vector3.left, Color.red);
                
                
                if (playerDirection == 1) Debug.DrawRay(transform.position + Vector3.up * 1.1f, Vector3.right, Color.blue);
                else Debug.DrawRay(transform.position + Vector3.up * 1.1f, Vector3.left, Color.blue);

                Debug.DrawRay(transform.position, _entityToPlayer, Color.yellow);
                
                break;
            case BatBehaviour.RunFromPlayer:
                // Fleeing turns around whenever the helper reports the bat is facing the player,
                // then flies at full speed along the target height.
                if (_aiHelper.IsLookingInPlayerDirection(_moveRight, transform.position)) _moveRight = !_moveRight;
                yDif = avgTerrainY + _flyingHeightCurve - transform.position.y;
                adjustDir = new Vector2(_moveRight ? 1 : -1, yDif);
                _entityController.Fly(adjustDir, 1);
                break;
        }
    }
    
    private void ChangeBehaviourTo(BatBehaviour newBehaviour)
    {
        // Only a real change restarts _behaviourStartedAt, so calling this every frame with the
        // current behaviour keeps the original start time.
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
    /// Normal wanders and sleeps, ChasingPlayer attacks in passes, and RunFromPlayer flees for a
    /// fixed time.
    /// </summary>
    public enum BatBehaviour
    {
        Normal, ChasingPlayer, RunFromPlayer
    }

    /// <summary>
    /// Sub-state of ChasingPlayer, recomputed in Move every frame from the bat's direction and the
    /// player's side.
    /// </summary>
    public enum ChasingState
    {
        Charging, Turning
    }
}
