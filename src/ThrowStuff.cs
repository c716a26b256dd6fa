/*
 * Drops a randomly chosen projectile from one of two spawn points at a fixed interval while its
 * entity is alive. Awake finds or creates a "BulletContainer" object that parents every spawned
 * object. Update spawns once per interval window and deactivates the spawner when health falls to
 * zero.
 */
using UnityEngine;
using System.Collections.Generic;

public class ThrowStuff : MonoBehaviour
{



    [SerializeField] 
    private Transform _spawnPosLeft;
    [SerializeField] 
    private Transform _spawnPosRight;

    [SerializeField] 
    private List<GameObject> _throwableObjects = new List<GameObject>();
    
    [SerializeField]
    private float _intervallTime = 20f;

    private bool _triggered = false;

    private System.Random _rng = new System.Random();

    private GameObject _bulletContainer;

    public void Awake()
    {
        // Lookup by tag lets every spawner instance share one container object instead of creating
        // its own.
        _bulletContainer = GameObject.FindGameObjectWithTag("BulletContainer");
        if (_bulletContainer == null)
        {
            _bulletContainer = new GameObject("BulletContainer");
            _bulletContainer.tag = "BulletContainer";
        }
    }

    [SerializeField]
    private UnityPhysics _unityPhysics;

    [SerializeField] 
    private EntityStats _entityStats;
    
    // Update is called once per frame
    void Update()
    {
        // At health 0 or below the trap switches itself off and spawns nothing.
        if (_entityStats.Health <= 0)
        {
            gameObject.SetActive(false);
            return; 
        }
        if (_unityPhysics.IsPaused)
        {
            return;
        }

        // Example with an interval of 20: Time.time from 20 to 21 lies in the window; _triggered
        // allows only the window's first frame to spawn and resets once the window ends.
        if (Time.time % _intervallTime < 1)
        {
            if (!_triggered)
            {
                SpawnObject();
                _triggered = true;
            }
        }
        else
        {
            _triggered = false;
        }
    }

    private void SpawnObject()
    {
        // Next(0, 2) yields 0 or 1 with equal chance, and 0 picks the right spawn point.
        int random = _rng.Next(0, 2);
        Vector2 spawnPos = random == 0 ? _spawnPosRight.position : _spawnPosLeft.position;
        int objectPosition = SelectObject();
        GameObject temp = Instantiate(_throwableObjects[objectPosition], spawnPos, Quaternion.identity);
        temp.transform.parent = _bulletContainer.transform;
        var tempBullet = temp.GetComponent<IBullet>();
        tempBullet.Init(spawnPos, Vector2.zero, 0, null);
    }

    private int SelectObject()
    {
        return _rng.Next(0, _throwableObjects.Count);
    }
}
