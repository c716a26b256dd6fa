/*
 * Implements a two-step recall: the first use drops a fire clone at the controller's position, and
 * the second teleports the controller back to it. Each step grants flux and stamps _lastExecuted,
 * which DoExecuteSkill() uses to ignore repeats within 0.15 seconds; the "execute" message runs
 * the same toggle without that check. Before the teleport, OnPortBack damages entities crossed by
 * three rays, and SpawnParticles stretches a particle line along the path. Update removes an
 * unused clone through its destroy animation once its despawn time passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using UnityEngine;

public class FireRecall : Skill
{
    public GameObject FireClone;
    [SerializeField] private int _fluxCloneAmount = 1;
    /// <summary>
    /// Passed to SetGroundedTimer right after the teleport.
    /// </summary>
    [SerializeField] private float _recallCoyoteTime = 0.3f;

    /// <summary>
    /// True from a spawn until the next recall or DestroyClone; ExecuteSkill branches on it.
    /// </summary>
    private bool _spawned;
    private float _lastExecuted;
    private GameObject _spawnedFireClone;
    /// <summary>
    /// An absolute Time.time deadline: the spawn time plus _despawnTime.
    /// </summary>
    private float _despawnTimer;

    [SerializeField] private float _despawnTime;
    
    [SerializeField] private int _fluxRecallAmount;

    private BoxCollider2D _collider;
    
    [SerializeField] private GameObject _particlesPrefab;
    [SerializeField] private GameObject _trailPrefab;
    [SerializeField] private ParticleSystem _arriveParticles;
    [SerializeField] private ParticleSystem _fluxOverflowParticles;
    
    [SerializeField, EventRef] private string _fireRecallSound;
    [SerializeField, EventRef] private string _fluxOverflowSound;
    private float _playSoundTimeStamp;

    public override void Awake()
    {
        // The controller's box collider sets the heights of the middle and upper rays in Update
        // and OnPortBack. If it is missing, only a message is logged.
        _collider = EntityController.GetComponent<BoxCollider2D>();
        if (_collider == null)
        {
            Debug.Log("No BoxCollider found!");
        }
    }

    private void SpawnClone()
    {
        _lastExecuted = Time.time;
        EntityController.ReceiveFlux(_fluxCloneAmount);
        var pos = EntityController.transform.position;
        // The clone is placed at z 1.2 rather than at the controller's depth.
        pos.z = 1.2f;
        _spawnedFireClone =
            Instantiate(FireClone,
                pos,
                Quaternion.identity);
        // The clone faces the controller's movement direction by mirroring its x scale.
        _spawnedFireClone.transform.localScale =
            EntityController.IsMovingRight() ? Vector3.one : new Vector3(-1, 1, 1);
        _despawnTimer = Time.time + _despawnTime;
        _spawned = true;
    }

    public override void Update()
    {
        // This time-out path plays the destroy animation instead of removing the object at once.
        if (_spawnedFireClone != null && Time.time > _despawnTimer)
        {
            DestroyClone(true);
        }

        //Debug part:
            if (_spawnedFireClone != null)
            {
                // Draws the same three rays that OnPortBack casts toward the clone, from the feet,
                // half height and full collider height.
                var entityPos = EntityController.transform.position;
                var direction = _spawnedFireClone.transform.position - entityPos;
                var lowerRayStart = EntityController.transform.position;
                
                var middleRayStart = new Vector3(entityPos.x, entityPos.y + _collider.size.y / 2, entityPos.z);
                var upperRayStart = new Vector3(entityPos.x, entityPos.y + _collider.size.y, entityPos.z);
                Debug.DrawRay(lowerRayStart, direction, Color.red);
                Debug.DrawRay(middleRayStart, direction, Color.red);
                Debug.DrawRay(upperRayStart, direction, Color.red);
            }
    }

    public override bool CanExecute()
    {
        // This returns false only when the base check fails, no clone exists and the controller is
        // airborne. In every other case the result is just whether the controller is free of flux
        // overflow.
        if (!base.CanExecute() && !_spawned && !EntityController.IsGrounded())
        {
            return false;
        }

        return !EntityController.HasFluxOverflow;
    }

    private void DestroyClone(bool playDestroyAnimation = true)
    {
        if (_spawnedFireClone != null)
        {
            if (playDestroyAnimation)
            {
                // The despawn and reset paths play the destroy animation and do not call Destroy here; the
                // teleport path destroys the clone at once.
                _spawnedFireClone.GetComponent<Animator>().Play("CloneDestroy");
            }
            else
            {
                Destroy(_spawnedFireClone);
            }

            _spawnedFireClone = null;
        }

        // This is cleared even when no clone exists, so the next use spawns again.
        _spawned = false;
    }

    private void GoToPosition()
    {
        if (_spawnedFireClone != null)
        {
            _lastExecuted = Time.time;
            EntityController.ReceiveFlux(_fluxRecallAmount);

        
            var pos = _spawnedFireClone.transform.position;
            pos.z = 0; //fix weird z bug
            
            // OnPortBack and SpawnParticles both read the current positions as the start of the
            // path, so they must run before the controller is moved.
            OnPortBack(pos);
            SpawnParticles(pos);
            RuntimeManager.PlayOneShotAttached(_fireRecallSound, this.gameObject);
            EntityController.transform.position = pos;
            EntityController.SetGroundedTimer(_recallCoyoteTime);
            // The clone is removed at once, without the destroy animation.
            DestroyClone(false);
        }
        else
        {
            // Reached when _spawned is true but no clone reference remains; a new clone is spawned
            // instead of teleporting.
            _spawned = false;
            SpawnClone();
        }
    }

    private void SpawnParticles(Vector3 newPos)
    {   
        //particle

        var direction = newPos - transform.position;
        direction.z = 0;
        var direction2D = new Vector2(direction.x, direction.y);
        // The path is measured in 2D with z dropped, so depth differences don't lengthen it.
        float distance = direction2D.magnitude;
        if (_particlesPrefab != null)
        {
            GameObject particleInstance = Instantiate(_particlesPrefab);

            ParticleSystem ps = particleInstance.GetComponent<ParticleSystem>();
            var shape = ps.shape;
            var emission = ps.emission;

            // Einstellungen anpassen
            shape.radius = Mathf.Max(0.1f, distance*0.5f); //line länge
            // The radius is half the distance with a 0.1 floor, and the emission rate scales with
            // distance. A 6-unit recall gives radius 3 and rate 42; a 0.1-unit recall gives radius
            // 0.1.
            emission.rateOverTimeMultiplier = distance * 7f;   

            
            Vector3 midpoint = this.transform.position + direction * 0.5f;
            // The instance is centred between the two positions and raised 0.9 units.
            particleInstance.transform.position = midpoint + Vector3.up * 0.9f;
            
            // Rotation
            Quaternion rotation = Quaternion.FromToRotation(Vector3.right, direction2D.normalized);
            // The system's x axis is turned onto the path direction, and the instance is destroyed
            // after 3 seconds.
            particleInstance.transform.rotation = rotation;

            // Optional: lebensdauer begrenzen
            Destroy(particleInstance, 3f);
            ps.Play();
        }
        else
        {
            Debug.LogError("Missing reference for travelling particle system of Fire Recall");
        }


        if (_arriveParticles != null)
        {
            _arriveParticles.Play();
        }
        else
        {
            Debug.LogError("Missing reference for arriving particles of Fire Recall");
        }
    }

    private void ExecuteSkill()
    {
        if (!_spawned)
        {
            SpawnClone();
        }
        else
        {
            GoToPosition();
        }
    }

    public override void DoExecuteSkill()
    {
        base.DoExecuteSkill();
        // Example: a clone spawned at t 2.00 makes a call at t 2.10 do nothing, since 0.10 is
        // under 0.15. A call at 2.20 proceeds.
        if (Time.time - _lastExecuted < 0.15f)
        {
            return;
        }

        ExecuteSkill();
    }

    public override void DoExecuteSkill(string message)
    {
        base.DoExecuteSkill();

        if (message == "reset")
        {
            // "reset" removes any clone through its destroy animation and clears _spawned.
            DestroyClone(true);
        }else if (message == "execute")
        {
            ExecuteSkill();
        } else if (message == "playSound")
        {
            RuntimeManager.PlayOneShotAttached(_fireRecallSound, this.gameObject);
        }
    }

    private void OnPortBack(Vector3 newPosition)
    {
        var previousPosition = EntityController.transform.position;
        var direction = newPosition - previousPosition;
        
        var lowerRayStart = EntityController.transform.position;
        var middleRayStart = new Vector3(previousPosition.x, previousPosition.y + _collider.size.y / 2, previousPosition.z);
        var upperRayStart = new Vector3(previousPosition.x, previousPosition.y + _collider.size.y, previousPosition.z);
        
        // Three parallel rays, at the feet, half height and full collider height, each run the
        // length of the path on the "Entity" layer to catch bodies the controller passes through.
        var onLower =
            Physics2D.RaycastAll(lowerRayStart, direction.normalized,
                direction.magnitude, LayerMask.GetMask("Entity"));
        var onMiddle =
            Physics2D.RaycastAll(middleRayStart, direction.normalized,
                direction.magnitude, LayerMask.GetMask("Entity"));
        var onUpper =
            Physics2D.RaycastAll(upperRayStart, direction.normalized,
                direction.magnitude, LayerMask.GetMask("Entity"));

        var entitiesInBetweenLower = onLower.Select((c) => c.collider.GetComponent<EntityController>());
        var entitiesInBetweenMiddle = onMiddle.Select(c => c.collider.GetComponent<EntityController>());
        var entitiesInBetweenUpper = onUpper.Select(c => c.collider.GetComponent<EntityController>());

        List<EntityController> entities = new List<EntityController>();
        
        foreach (var entity in entitiesInBetweenLower)
        {
            if (entity != EntityController)
            {
                entities.Add(entity);
            }
        }
        // Middle and upper hits are added only when not already collected, and hits on the caster
        // itself are dropped.
        foreach (var entity in entitiesInBetweenMiddle)
        {
            if (entity != EntityController & !entities.Contains(entity))
            {
                entities.Add(entity);
            }
        }
        foreach (var entity in entitiesInBetweenUpper)
        {
            if (entity != EntityController & !entities.Contains(entity))
            {
                entities.Add(entity);
            }
        }

        foreach (var entity in entities)
        {
            // GetComponent can yield null for a hit collider without an EntityController, so such
            // entries are skipped. No faction filter applies here.
            if(entity != null)
                entity.ReceiveDamage(Damage);
        }
    }
}
