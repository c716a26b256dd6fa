using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A golem fist's slam that shakes the camera and lets a burst of rocks fall from above the arena,
/// one every _timeBetweenRocks, each at a random x between the two spawn bounds. The Golem sets the
/// bounds and the camera handle when it spawns the fist.
/// </summary>
public class HailOfRocks : Skill
{
    /// <summary>
    /// Set by the Golem: rocks fall between these two x positions, from _spawnHeight above the
    /// higher of the two.
    /// </summary>
    public Transform _spawnPosLeft;
    public Transform _spawnPosRight;
    public ShakeCam _shakeCameraHandle;

    [SerializeField] private GameObject _rock;
    [SerializeField] private int _amountOfRocks = 10;
    [SerializeField] private float _timeBetweenRocks = .2f;
    [SerializeField] private float _spawnHeight = 8f;
    [SerializeField] private List<ForceOverTime> _enemyKnockback = new List<ForceOverTime>();

    [Header("CameraShake")]
    [SerializeField] private float _shakeStrength = 3f;
    [SerializeField] private float _shakeSpeed = 1.5f;
    [SerializeField] private float _shakeDuration = .4f;

    [SerializeField]
    [FMODUnity.EventRef]
    private List<string> _hailOfRocksSounds = new List<string>();

    private GameObject _bulletContainer;
    /// <summary>
    /// Counts rocks in the current burst; reset to 0 when the burst ends.
    /// </summary>
    private int _currentSpawnedRocks;
    private float _spawnNextRockTimeStamp;
    private bool _spawnRocks;

    private static System.Random _rng = new System.Random();

    public override void Awake()
    {
        base.Awake();
        _bulletContainer = GameObject.FindGameObjectWithTag("BulletContainer");
        if (_bulletContainer == null)
        {
            _bulletContainer = new GameObject("BulletContainer");
            _bulletContainer.tag = "BulletContainer";
        }
    }

    private void SpawnRock()
    {
        float left = _spawnPosLeft.position.x;
        float right = _spawnPosRight.position.x;
        float x = left + (float)_rng.NextDouble() * (right - left);
        float y = Mathf.Max(_spawnPosLeft.position.y, _spawnPosRight.position.y) + _spawnHeight;
        Vector2 spawnPos = new Vector2(x, y);

        GameObject rock = Instantiate(_rock, spawnPos, Quaternion.identity);
        rock.transform.parent = _bulletContainer.transform;
        // Rocks fall straight down until they hit an entity or the terrain.
        rock.GetComponent<IBullet>().Init(spawnPos, spawnPos + Vector2.down, Damage, _enemyKnockback);

        _currentSpawnedRocks++;
        _spawnNextRockTimeStamp = Time.time + _timeBetweenRocks;
    }

    /// <summary>
    /// The burst outlives the attack: it goes on until all rocks have fallen.
    /// </summary>
    public override void Update()
    {
        if (!_spawnRocks) return;

        if (_currentSpawnedRocks < _amountOfRocks)
        {
            if (Time.time >= _spawnNextRockTimeStamp)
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

    /// <summary>
    /// The slam: shakes the camera and starts the burst.
    /// </summary>
    public override void DoExecuteSkill()
    {
        base.DoExecuteSkill();
        if (_shakeCameraHandle != null)
        {
            _shakeCameraHandle.Shake(_shakeStrength, _shakeSpeed, _shakeDuration);
        }
        _currentSpawnedRocks = 0;
        _spawnNextRockTimeStamp = Time.time;
        _spawnRocks = true;
    }

    public override void DoExecuteSkill(string message)
    {
        base.DoExecuteSkill(message);
        if (message == "playSound")
        {
            string soundToPlay = SelectRandomSoundOfList(_hailOfRocksSounds);

            if (!string.IsNullOrEmpty(soundToPlay))
            {
                FMODUnity.RuntimeManager.PlayOneShotAttached(soundToPlay, gameObject);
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
