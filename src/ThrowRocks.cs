/*
 * Ranged skill that throws a timed burst of rocks at the player. DoExecuteSkill() or the "throw"
 * message only raise a flag. Update then spawns one rock whenever the spacing has passed, until
 * the configured count is reached, and then resets. Each rock gets a random sprite, is flipped
 * when the entity faces left, is parented to the shared container, and is aimed at the player's
 * position at spawn time.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ThrowRocks : Skill
{
    [SerializeField] private GameObject _rock;
    [SerializeField] private Transform _spawnPos;
    [SerializeField] private int _amountOfRocks = 3;
    [SerializeField] private List<ForceOverTime> _enemyKnockback = new List<ForceOverTime>();
    [SerializeField] private float _YPosSpitOrigin = .5f;
    [SerializeField] private float _XPosSpitOrigin;
    [SerializeField] private float _timeBetweenRocks = .1f;
    [SerializeField] private List<Sprite> _rockSprites = new List<Sprite>();

    private GameObject _bulletContainer;
    /// <summary>
    /// Rocks thrown in the current burst. Update resets it to 0 once the burst is complete.
    /// </summary>
    private int _currentSpawnedRocks;
    /// <summary>
    /// Time.time after which the next rock may spawn. It starts at 0, so the first rock of the
    /// first burst spawns on the next update.
    /// </summary>
    private float _spawnNextRockTimeStamp;
    /// <summary>
    /// Set by the execute calls and cleared by Update when the burst is done. While it is false,
    /// Update does nothing.
    /// </summary>
    private bool _spawnRocks;

    private GameObject _player;

    [SerializeField]
    [FMODUnity.EventRef]
    private List<string> _throwRockSounds = new List<string>();
    private static System.Random _rng = new System.Random();

    public override bool CanExecute()
    {
        return base.CanExecute();
    }
    private int SelectObject()
    {
        // _rockSprites must hold at least one sprite, because SpawnRock uses this index directly.
        return _rng.Next(0, _rockSprites.Count);
    }
    private void Awake()
    {
        _bulletContainer = GameObject.FindGameObjectWithTag("BulletContainer");
        if (_bulletContainer == null)
        {
            _bulletContainer = new GameObject("BulletContainer");
            _bulletContainer.tag = "BulletContainer";
        }

        // The player is cached once here, unlike SpitAttack, which looks it up on every shot.
        _player = GameObject.FindGameObjectWithTag("Player");
    }

    private void SpawnRock()
    {
        // Facing comes from CurrentOrientation here, not from the direction of movement.
        bool isFacingRight = this.EntityController.CurrentOrientation == EntityController.Orientation.Right;
        int spriteNr = SelectObject();
        GameObject rock = Instantiate(_rock, _spawnPos.position, Quaternion.identity);
        rock.GetComponent<SpriteRenderer>().sprite = _rockSprites[spriteNr];
        if (!isFacingRight)
        {
            rock.GetComponent<SpriteRenderer>().flipY = true;
        }
        _currentSpawnedRocks++;
        // With a spacing of 0.1 and 3 rocks, the first rock appears on the first update after the
        // flag is set. The others follow on the first updates more than 0.1 s after the rock
        // before them.
        _spawnNextRockTimeStamp = Time.time + _timeBetweenRocks;
        rock.transform.parent = _bulletContainer.transform;
        rock.GetComponent<IBullet>().Init(_spawnPos.position, _player.transform.position, Damage, _enemyKnockback);
    }

    public override void Update()
    {
        if (!_spawnRocks) return; //Check is needed, because when attack is finished, the last .1 seconds until next FixedUpdate, it would get to SpawnRock() again.

        // The count reaches the limit in the update that spawns the last rock. The flag and
        // counter are cleared on the next update.
        if (_currentSpawnedRocks < _amountOfRocks)
        {
            if (Time.time > _spawnNextRockTimeStamp)
            { 
                SpawnRock();
            }
        }
        else
        {
            _spawnRocks = false;
            _currentSpawnedRocks = 0;
        }
    }

    public override void DoExecuteSkill()
    {
        base.DoExecuteSkill();
        _spawnRocks = true;
    }

    public override void DoExecuteSkill(string message)
    {
        if (message == "throw")
        {
            // A "throw" during a running burst leaves the counter alone, so it does not lengthen
            // the burst.
            _spawnRocks = true;
        }
        else if (message == "playSound")
        {
            string soundToPlay = "";
            soundToPlay = SelectRandomSoundOfList(_throwRockSounds);
            
            if (!string.IsNullOrEmpty(soundToPlay))
            {
                FMODUnity.RuntimeManager.PlayOneShotAttached(soundToPlay, gameObject); // has to be one shot attached because of destruction sooner or later
            }
        }
    }
    
    private string SelectRandomSoundOfList(List<string> sounds)
    {
        if (sounds.Count == 0)
        {
            return "";
        }
        
        if (sounds.Count == 1)
        {
            return sounds[0];
        }

        int index = _rng.Next(0, sounds.Count);
        return sounds[index];
    }
}
