using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A projectile (spit, thrown rock, falling debris): flies from its origin toward the target and
/// on, pulled down by _gravity. The first entity of another faction that its box touches takes the
/// damage and knockback and ends it; terrain ends it too, and so does flying _range units.
/// </summary>
public class Bullet : MonoBehaviour, IBullet
{
    [SerializeField] private BoxCollider2D _collider;
    [SerializeField] private float _speed = 8f;
    /// <summary>
    /// Downward acceleration; 0 flies straight, a bullet with speed 0 and gravity drops.
    /// </summary>
    [SerializeField] private float _gravity = 0f;
    [SerializeField] private float _range = 30f;
    [SerializeField] private UnitFaction _faction = UnitFaction.Enemy;

    private Vector2 _velocity;
    private int _damage;
    private List<ForceOverTime> _knockback = new List<ForceOverTime>();
    private float _travelledDistance;
    private bool _isPaused;
    private int _terrainLayer;

    private void Awake()
    {
        _terrainLayer = LayerMask.NameToLayer("Terrain");
    }

    /// <summary>
    /// Places the bullet at origin and aims it at target; knockback may be null for none.
    /// </summary>
    public void Init(Vector2 origin, Vector2 target, int damage, List<ForceOverTime> knockback)
    {
        transform.position = origin;
        _velocity = (target - origin).normalized * _speed;
        _damage = damage;
        _knockback = knockback ?? new List<ForceOverTime>();
        _travelledDistance = 0;
    }

    public void PauseBullet()
    {
        _isPaused = true;
    }

    public void ResumBullet()
    {
        _isPaused = false;
    }

    private void Update()
    {
        if (_isPaused)
        {
            return;
        }

        _velocity += Vector2.down * _gravity * Time.deltaTime;
        Vector2 step = _velocity * Time.deltaTime;
        transform.position += (Vector3)step;
        _travelledDistance += step.magnitude;

        if (CheckHit() || _travelledDistance > _range)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// True when the bullet hit an entity of another faction or the terrain.
    /// </summary>
    private bool CheckHit()
    {
        List<Collider2D> colliders = new List<Collider2D>();
        Physics2D.OverlapBox(
            new Vector2(transform.position.x + _collider.offset.x, transform.position.y + _collider.offset.y),
            _collider.size, 0, new ContactFilter2D { useTriggers = true }, colliders);

        foreach (Collider2D other in colliders)
        {
            EntityController entity = other.GetComponent<EntityController>();
            if (entity != null && entity.GetUnitFaction() != _faction)
            {
                // Pushed the way the bullet flies.
                bool isLeft = _velocity.x < 0;
                foreach (ForceOverTime force in _knockback)
                {
                    entity.ApplyForce(force, false, isLeft);
                }

                // Harmless debris (damage 0) only pushes.
                if (_damage > 0)
                {
                    entity.ReceiveDamage(_damage);
                }
                return true;
            }
        }

        foreach (Collider2D other in colliders)
        {
            if (other.gameObject.layer == _terrainLayer)
            {
                return true;
            }
        }

        return false;
    }
}
