/*
 * Base for hostile projectiles: it fixes the Enemy faction and destroy-on-hit behavior, and routes
 * any hit on a PlayerHealth to player damage before the generic handling.
 */
using UnityEngine;

public class EnemyProjectile : ProjectileBase
{
    protected override void Awake()
    {
        base.Awake();
        faction = CombatFaction.Enemy;
        destroyOnHit = true;
        stickOnHit = false;
    }

    private void Reset()
    {
        faction = CombatFaction.Enemy;
        destroyOnHit = true;
        stickOnHit = false;
    }

    protected override void HandleHit(Collider hitCollider, Vector3 hitPoint)
    {
        if (hitCollider == null || IsOwner(hitCollider.transform) || !LayerAllowed(hitCollider.gameObject.layer))
        {
            return;
        }

        PlayerHealth playerHealth = hitCollider.GetComponentInParent<PlayerHealth>();

        // A player hit always finishes the projectile, but only a living player takes damage.
        if (playerHealth != null)
        {
            if (!playerHealth.IsDead)
            {
                playerHealth.TakeDamage(damage);
            }

            FinishHit(hitCollider.transform, hitPoint);
            return;
        }

        base.HandleHit(hitCollider, hitPoint);
    }
}
