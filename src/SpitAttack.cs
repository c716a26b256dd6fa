/*
 * Ranged skill that fires one bullet toward the object tagged "Player" on each DoExecuteSkill()
 * call. The spawn point is offset from the transform horizontally, mirrored by the direction the
 * entity is moving, and vertically by a fixed amount. The bullet is parented to the shared
 * container and set up through IBullet with damage and knockback.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpitAttack : Skill
{
    [SerializeField] private GameObject _bullet;
    [SerializeField] private List<ForceOverTime> _enemyKnockback = new List<ForceOverTime>();
    [SerializeField] private float _YPosSpitOrigin = .5f;
    [SerializeField] private float _XPosSpitOrigin;
    [SerializeField] private float _bulletRange;
    
    private GameObject _bulletContainer;

    public override bool CanExecute()
    {
        return base.CanExecute();
    }

    private void Awake()
    {
        _bulletContainer = GameObject.FindGameObjectWithTag("BulletContainer");
        if (_bulletContainer == null)
        {
            _bulletContainer = new GameObject("BulletContainer");
            _bulletContainer.tag = "BulletContainer";
        }
    }

    private void Attack()
    {
        // The player is looked up and aimed at on every shot, so the bullet targets the player's
        // position at that moment.
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        bool isLookingRight = EntityController.IsMovingRight();
        // For example, at x 3 with an x offset of 0.8, the bullet spawns at 3.8 when moving right
        // and at 2.2 otherwise.
        Vector2 spawnPos = new Vector2(transform.position.x + (isLookingRight ? _XPosSpitOrigin : -_XPosSpitOrigin), transform.position.y + _YPosSpitOrigin);
        GameObject bullet = Instantiate(_bullet, spawnPos, Quaternion.identity);
        bullet.transform.parent = _bulletContainer.transform;
        bullet.GetComponent<IBullet>().Init(spawnPos, player.transform.position, Damage, _enemyKnockback);
    }

    public override void DoExecuteSkill()
    {
        base.DoExecuteSkill();
        Attack();
    }
}
