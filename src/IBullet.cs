using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A projectile that flies from origin toward target and hurts what it hits.
/// </summary>
public interface IBullet
{
    void Init(Vector2 origin, Vector2 target, int damage, List<ForceOverTime> knockback);
    void PauseBullet();
    void ResumBullet();
}
