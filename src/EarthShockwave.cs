using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A shockwave running along the ground from a start to an end point at _speed, then gone. Each
/// entity of another faction that its box touches on the way takes the damage and knockback once.
/// It lives in the bullet container, so it pauses with the bullets.
/// </summary>
public class EarthShockwave : MonoBehaviour, IBullet
{
    [SerializeField] private BoxCollider2D _collider;
    [SerializeField] private float _speed = 8f;
    [SerializeField] private UnitFaction _faction = UnitFaction.Enemy;

    private Vector3 _end;
    private bool _isLeft;
    private int _damage;
    private List<ForceOverTime> _knockback = new List<ForceOverTime>();
    private List<EntityController> _alreadyHit = new List<EntityController>();
    private bool _isRunning;
    private bool _isPaused;

    public void Init(Vector2 start, Vector2 end, int damage, List<ForceOverTime> knockback)
    {
        transform.position = start;
        _end = end;
        _isLeft = end.x - start.x < 0;
        _damage = damage;
        _knockback = knockback ?? new List<ForceOverTime>();
        _alreadyHit = new List<EntityController>();
        _isRunning = true;
        HitEntities();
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
        if (!_isRunning || _isPaused)
        {
            return;
        }

        Vector3 toEnd = _end - transform.position;
        float step = _speed * Time.deltaTime;
        if (toEnd.magnitude <= step)
        {
            transform.position = _end;
            HitEntities();
            _isRunning = false;
            Destroy(gameObject);
            return;
        }

        transform.position += toEnd.normalized * step;
        HitEntities();
    }

    private void HitEntities()
    {
        List<Collider2D> colliders = new List<Collider2D>();
        Physics2D.OverlapBox(
            new Vector2(transform.position.x + _collider.offset.x, transform.position.y + _collider.offset.y),
            _collider.size, 0, new ContactFilter2D { useTriggers = true }, colliders);

        foreach (Collider2D other in colliders)
        {
            EntityController entity = other.GetComponent<EntityController>();
            if (entity != null && entity.GetUnitFaction() != _faction && !_alreadyHit.Contains(entity))
            {
                // Pushed the way the wave runs.
                foreach (ForceOverTime force in _knockback)
                {
                    entity.ApplyForce(force, false, _isLeft);
                }

                entity.ReceiveDamage(_damage);
                _alreadyHit.Add(entity);
            }
        }
    }
}
