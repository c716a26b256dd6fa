using UnityEngine;

/// <summary>
/// Raycast queries for enemy AI, measured from the entity's collider size and the player found at
/// construction.
/// </summary>
public class AiHelperFunctions
{
    private GameObject _player;
    private Vector2 _entityColliderSize;
    private EntityController _entityControllerPlayer;

    public AiHelperFunctions(GameObject player, Vector2 entityColliderSize) 
    {
        _player = player;
        _entityColliderSize = entityColliderSize;
        _entityControllerPlayer = _player.GetComponent<EntityController>();
    }

    /// <summary>
    /// Checks for an abysm ahead in the moving direction
    /// </summary>
    /// <param name="moveRight">moving direction</param>
    /// <param name="entityPosition">global 2D position</param>
    /// <returns>Distance to the next terrain below between 0 ... 10.0f  but
    ///           if there's no hit a very big number</returns>
    public float CheckForAbysm(bool moveRight, Vector2 entityPosition)
    {
        // Casts just beyond the leading edge (half width plus 0.1), so the ground below the next
        // step is probed, not the ground underfoot.
        float moveDirection = moveRight ?
            _entityColliderSize.x * 0.5f + 0.1f : -(_entityColliderSize.x * 0.5f + 0.1f);

        // rayPosition = current position + collider width / 2 + 0.1f on the x axis with 0.5f height
        Vector2 origin = new Vector2(entityPosition.x + moveDirection, entityPosition.y + 0.5f);
        Vector2 direction = Vector2.down;
        RaycastHit2D hit = DebugRaycast(origin, direction, 10.0f, LayerMask.GetMask("Terrain", "PassThroughBottom"), Color.green);


        if (hit.collider != null)
        {
            // ray starts 0.5f above the entity position
            return hit.distance - 0.5f;
        }

        // No hit within 10 counts as an abyss; callers compare against a threshold, so MaxValue
        // always exceeds it.
        return float.MaxValue;
    }

    /// <summary>
    /// Check for Terrain between 2 points 
    /// </summary>
    /// <param name="origin">ray origin (global position)</param>
    /// <param name="ray">ray value of the point to point line</param>
    /// <param name="hit">refrence to the 2D raycast</param>
    public bool CheckForTerrain(Vector2 origin, Vector2 ray, out RaycastHit2D hit, bool debug = true)
    {
        // The ray length equals the vector's magnitude, so the cast spans exactly origin to origin
        // plus ray.
        hit = DebugRaycast(origin, ray, ray.magnitude, LayerMask.GetMask("Terrain"), Color.cyan, debug);

        return hit.collider != null;
    }

    /// <summary>
    /// Check for terrain ceiling drop downs 
    /// </summary>
    /// <param name="length">length of the array</param>
    /// <param name="right">moving direction</param>
    /// <param name="castPosition">cast position</param>
    public float[] CheckComingCeilingDropDowns(int length, bool right, Vector2 castPosition)
    {
        float[] heights = new float[length];
        float direction = right ? 1 : -1;
        Vector2 ray = Vector2.up * 10.0f;

        for (int i = 1; i <= length; i++)
        {
            Vector2 position = castPosition + new Vector2(i * direction, 0);

            if (CheckForTerrain(position, ray, out RaycastHit2D hit))
            {
                heights[i - 1] = hit.point.y;
            }
            else
            {
                // A missing ceiling is recorded 10 below the cast point so it always sorts below
                // any real hit height.
                heights[i - 1] = castPosition.y - 10;
            }
        }

        return heights;
    }

    /// <summary>
    /// Checks for a wall ahead to switch the moving direction
    /// </summary>
    /// <param name="moveRight">moving direction</param>
    /// <param name="entityPosition">global 2D position</param>
    /// <returns>Distance to the next terrain ahead between 0 ... 10.0f but
    ///          if there's no hit a very big number</returns>
    public float CheckForWall(bool moveRight, Vector2 entityPosition)
    {
        // Starts 0.05 inside the leading edge so a wall already touching the collider is still
        // hit.
        float moveDirection = moveRight ?
          _entityColliderSize.x * 0.5f - 0.05f : -(_entityColliderSize.x * 0.5f - 0.05f);

        // rayPosition = current position + collider width / 2 - 0.05f on the x axis with 0.1f and 0.2f height
        Vector2 origin = entityPosition + new Vector2(moveDirection, 0.1f);
        Vector2 origin2 = entityPosition + new Vector2(moveDirection, 0.2f);
        Vector2 direction = (moveRight) ? Vector2.right : Vector2.left;
        LayerMask layerMask = LayerMask.GetMask("Terrain", "PassThroughBottom");

        RaycastHit2D hit = DebugRaycast(origin, direction, 10.0f, layerMask, Color.red);
        RaycastHit2D hit2 = DebugRaycast(origin2, direction, 10.0f, layerMask, Color.red);

        // Both rays at 0.1 and 0.2 height must hit at almost the same x, so a low slope or step,
        // hit only by the lower ray or at a different x, is not treated as a wall.
        if (hit.collider != null && hit2.collider != null && Mathf.Abs(hit.point.x - hit2.point.x) < 0.01f)
        {
            return hit.distance;
        }

        return float.MaxValue;
    }

    /// <summary>
    /// Checks for a jumpable rising ahead
    /// </summary>
    /// <param name="moveRight">moving direction</param>
    /// <param name="distance">distance to the object/entity not the range it self</param>
    /// <param name="maxJumpHeight">maximum height that will be checked ahead</param>
    /// <param name="entityPosition">global 2D position</param>
    /// <param name="globalYHeight">global height of the hit ground</param>
    public bool IsJumpableRisingAhead(bool moveRight, float distance, float maxJumpHeight, Vector2 entityPosition, out float globalYHeight)
    {
        float moveDirection = moveRight ?
          _entityColliderSize.x * 0.5f + distance : -(_entityColliderSize.x * 0.5f) - distance;

        // rayPosition = current position + collider width / 2 + distance on the x axis with maxJumpHeight + 0.1f height
        Vector2 origin = entityPosition + new Vector2(moveDirection, maxJumpHeight + 0.1f);
        Vector2 direction = Vector2.down;
        LayerMask layerMask = LayerMask.GetMask("Terrain", "PassThroughBottom");

        RaycastHit2D hit = DebugRaycast(origin, direction, maxJumpHeight, layerMask, Color.blue, 1.0f);

        globalYHeight = (hit.collider == null) ? float.MaxValue : hit.point.y;

        return hit.collider != null;
    }

    /// <summary>
    /// Checks for ground within a vertical range at the given position
    /// </summary>
    public bool IsGroundInYRangeAt(float globalXCoordinate, float globalYCoordinate, float range, out float groundHeight)
    {
        // rayPosition = current ypos + range + 0.1f on the y axis
        Vector2 origin = new Vector2(globalXCoordinate, globalYCoordinate + range + 0.1f);
        Vector2 direction = Vector2.down;
        LayerMask layerMask = LayerMask.GetMask("Terrain", "PassThroughBottom");

        // Length 2 * range + 0.2 covers range above and below the given y, plus 0.1 margin at each
        // end.
        RaycastHit2D hit = DebugRaycast(origin, direction, range * 2.0f + 0.2f, layerMask, Color.yellow, 1.0f);

        groundHeight = (hit.collider == null) ? float.MinValue : hit.point.y;

        return hit.collider != null;
    }

    /// <summary>
    /// Checks for a moving direction and if there's a player in range it includes width offset
    /// </summary>
    /// <param name="moveRight">moving direction</param>
    /// <param name="rayLength">ray length</param>
    /// <param name="entityPosition">global 2D position</param>
    public bool CheckForPlayer(bool moveRight, float rayLength, Vector2 entityPosition)
    {
        float moveDirection = moveRight ?
             _entityColliderSize.x * 0.5f : -(_entityColliderSize.x * 0.5f);

        // rayPosition = current position + collider width / 2 on the x axis with half the height of the collider
        Vector2 origin = entityPosition + new Vector2(moveDirection, _entityColliderSize.y * 0.5f);
        Vector2 direction = (moveRight) ? Vector2.right : Vector2.left;

        // Only the first Entity hit counts, so another entity in front hides the player.
        RaycastHit2D hit = DebugRaycast(origin, direction, rayLength, LayerMask.GetMask("Entity"), Color.cyan);

        if (hit.collider == null)
        {
            return false;
        }

        return hit.collider.gameObject.CompareTag("Player");
    }

    /// <summary>
    /// Checks if the player is hit along the given ray
    /// </summary>
    /// <param name="origin">ray origin (global position)</param>
    /// <param name="ray">ray value</param>
    /// <param name="hit">refrence to the 2D raycast</param>
    public bool CheckForPlayerRay(Vector2 origin, Vector2 ray, out RaycastHit2D hit)
    {
        hit = DebugRaycast(origin, ray, ray.magnitude, LayerMask.GetMask("Entity"), Color.cyan);

        // exclude all layers than with a tag player
        if(hit.collider != null && hit.collider.gameObject.CompareTag("Player"))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Checks if the player is hit along the line between two points
    /// </summary>
    /// <param name="origin">line start (global position)</param>
    /// <param name="endpoint">line end (global position)</param>
    /// <param name="hit">refrence to the 2D raycast</param>
    public bool CheckForPlayerLine(Vector2 origin, Vector2 endpoint, out RaycastHit2D hit)
    {
        Vector2 ray = endpoint - origin;

        hit = DebugRaycast(origin, ray, ray.magnitude, LayerMask.GetMask("Entity"), Color.cyan);

        // exclude all layers than with a tag player
        if (hit.collider != null && hit.collider.gameObject.CompareTag("Player"))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Check if player in Sight <br/>
    /// <b>IMPORTANT!</b> to reach this point the player must be nearby first
    /// </summary>
    /// <returns><see cref="RaycastHit2D"/></returns>
    public RaycastHit2D CheckForPlayerSight(Vector2 origin, Vector2 ray)
    {
        // Terrain is in the mask, so a wall before the player returns the wall hit; callers must
        // check the tag.
        return DebugRaycast(origin, ray, ray.magnitude, LayerMask.GetMask("Entity", "Terrain"), Color.cyan);
    }

    /// <summary>
    /// Return position from entity to player 
    /// </summary>
    public Vector2 GetPositionToPlayer(Vector2 globalPosition)
    {
        Vector3 value = _player.transform.position - new Vector3(globalPosition.x, globalPosition.y, 0);

        return new Vector2(value.x, value.y);
    }

    /// <summary>
    /// Simply return the player position
    /// </summary>
    public Vector2 GetPlayerPos()
    {
        return new Vector2(_player.transform.position.x, _player.transform.position.y);
    }

    /// <summary>
    /// Checks for a moving direction and if there's a player in range it includes width offset
    /// </summary>
    /// <param name="attackRange">range where the attack wil commence</param>
    /// <param name="moveRight">moving direction</param>
    /// <param name="rayLength">ray length</param>
    /// <param name="entityPosition">global 2D position</param>
    public bool IsPlayerInAttackRange(float attackRange, bool moveRight, float rayLength, Vector2 entityPosition)
    {
        // Player is null or not in range
        if (_player == null || CheckForPlayer(moveRight, rayLength, entityPosition) == false)
        {
            return false;
        }

        return Vector2.Distance(_player.transform.position, entityPosition) < attackRange;
    }

    public bool IsPlayerInSight(float detectionRange, Vector3 footPos3D, Vector3 headPos3D)
    {
        // Player is null
        if (_player == null)
        {
            return false;
        }

        // To Vector
        Vector2 footPos = new Vector2(footPos3D.x, footPos3D.y);
        Vector2 bodyPos = new Vector2(headPos3D.x, headPos3D.y);

        // Check if player in range
        Vector2 entityToPlayer = GetPositionToPlayer(footPos);

        // Apply tolerance
        footPos.y += 0.05f;
        bodyPos.y -= 0.05f;

        if (entityToPlayer.magnitude < detectionRange)
        {
            // Player
            Vector2 playerFoot = new Vector2(_player.transform.position.x, _player.transform.position.y + 0.05f);
            // Assumes a player about 1.8 tall from the transform's position, plus the 0.05 lift.
            Vector2 playerBody = playerFoot + new Vector2(0, 1.8f);

            // 4 raycasts
            RaycastHit2D[][] raycasts = new RaycastHit2D[4][];
            // RaycastAll keeps every hit so terrain in front of the player can be found even when
            // another entity is hit first.
            raycasts[0] = DebugRaycastAll(footPos, (playerFoot - footPos), detectionRange, LayerMask.GetMask("Entity", "Terrain"), Color.cyan);
            raycasts[1] = DebugRaycastAll(footPos, (playerBody - footPos), detectionRange, LayerMask.GetMask("Entity", "Terrain"), Color.cyan);
            raycasts[2] = DebugRaycastAll(bodyPos, (playerFoot - bodyPos), detectionRange, LayerMask.GetMask("Entity", "Terrain"), Color.cyan);
            raycasts[3] = DebugRaycastAll(bodyPos, (playerBody - bodyPos), detectionRange, LayerMask.GetMask("Entity", "Terrain"), Color.cyan);

            // Get Terrain layer number 
            int terrainLayer = LayerMask.NameToLayer("Terrain");

            // Player hit distance, 4 raycasts all have different distances 
            for (int i = 0; i < raycasts.Length; i++)
            {
                float playerHitDist = GetHitDistanceOfGameObjectWithTag(raycasts[i], "Player");

                // If there's a positve hit and player isn't hinded by something else
                if (playerHitDist > 0 && IsPlayerHiddenByTerrain(raycasts[i], playerHitDist, terrainLayer) == false)
                {
                    // Enemy is looking at the player
                    return true;
                }
            }

            // Player out of sight
            return false;
        }

        // Player out of sight
        return false;
    }

    private bool IsPlayerHiddenByTerrain(RaycastHit2D[] raycasts, float playerHitDist, int terrainLayer)
    {
        // loop over all alementes that the raycasts hit 
        for (int j = 0; j < raycasts.Length; j++)
        {
            // Check if there's terrain in the line before the player hit 
            if (raycasts[j].collider != null &&
               raycasts[j].collider.gameObject.layer == terrainLayer && raycasts[j].distance < playerHitDist)
            {
                // Player is hidden by terrain
                return true;
            }
        }

        // Is in line of sight
        return false;
    }

    /// <summary>
    /// Return the raycast hit distance of the first hit with the given tag
    /// </summary>
    /// <param name="raycasts">raycast hits</param>
    /// <param name="tag">tag on which we want the distance of</param>
    private float GetHitDistanceOfGameObjectWithTag(RaycastHit2D[] raycasts, string tag)
    {
        for (int j = 0; j < raycasts.Length; j++)
        {
            if (raycasts[j].collider != null
               && raycasts[j].collider.gameObject.CompareTag(tag))
            {
                return raycasts[j].distance;
            }
        }

        // Real hit distances are never negative, so -1 marks no hit.
        return -1f;
    }

    /// <summary>
    /// Checks if the entity is looking at the player.
    /// </summary>
    /// <param name="moveRight">moving direction</param>
    /// <param name="entityPosition">global 2D position</param>
    public bool IsLookingInPlayerDirection(bool moveRight, Vector2 entityPosition)
    {
        // Player is null
        if (_player == null)
        {
            return false;
        }

        if (moveRight == false)
        {
            // A player at exactly the same x counts as not in that direction.
            return _player.transform.position.x < entityPosition.x;
        }
        else
        {
            return _player.transform.position.x > entityPosition.x;
        }
    }

    /// <summary>
    /// Checks if the entity is headed towards some real or abstract point 
    /// </summary>
    /// <param name="moveRight">moving direction</param>
    /// <param name="entityPosition">global 2D position from the entity</param>
    /// <param name="pointOfInterest">abstract or current point of interest</param>
    public bool IsEntityLookingTowards(bool moveRight, Vector2 entityPosition, Vector2 pointOfInterest)
    {
        if (moveRight == false)
        {
            return pointOfInterest.x < entityPosition.x;
        }
        else
        {
            return pointOfInterest.x > entityPosition.x;
        }
    }

    private RaycastHit2D DebugRaycast(Vector2 origin, Vector2 direction, float rayLength, LayerMask mask, Color debugColor, bool debug = true)
    {
        RaycastHit2D hit = Physics2D.Raycast(origin, direction, rayLength, mask);

        if (debug)
        {
            Debug.DrawRay(origin, direction.normalized * rayLength, debugColor);
        }

        return hit;
    }

    private RaycastHit2D[] DebugRaycastAll(Vector2 origin, Vector2 direction, float rayLength, LayerMask mask, Color debugColor, bool debug = true)
    {
        RaycastHit2D[] hit = Physics2D.RaycastAll(origin, direction, rayLength, mask);

        if (debug)
        {
            Debug.DrawRay(origin, direction.normalized * rayLength, debugColor);
        }

        return hit;
    }

    private RaycastHit2D DebugRaycast(Vector2 origin, Vector2 direction, float rayLength, LayerMask mask, Color debugColor, float duration, bool debug = true)
    {
        RaycastHit2D hit = Physics2D.Raycast(origin, direction, rayLength, mask);

        if (debug)
        {
            Debug.DrawRay(origin, direction.normalized * rayLength, debugColor, duration);
        }

        return hit;
    }

    public EntityController GetLastEntityThatDamagedPlayer()
    {
        if (_entityControllerPlayer == null)
        {
            return null;
        }

        return _entityControllerPlayer.GetLastHitEntity();
    }
}
