/*
 * Makes a player-side projectile that reuses the enemy projectile's hit handling. It switches the
 * faction to Player and never hurts anything carrying PlayerHealth.
 */
using UnityEngine;

public class AllyProjectile : EnemyProjectile
{
    protected override void Awake()
    {
        base.Awake();
        // base.Awake sets the Enemy faction first, so these assignments must come after it to win.
        faction = CombatFaction.Player;
        destroyOnHit = true;
        stickOnHit = false;
    }

    private void Reset()
    {
        faction = CombatFaction.Player;
        destroyOnHit = true;
        stickOnHit = false;
    }

    protected override void HandleHit(Collider hitCollider, Vector3 hitPoint)
    {
        if (hitCollider == null || IsOwner(hitCollider.transform) || !LayerAllowed(hitCollider.gameObject.layer))
        {
            return;
        }

        if (hitCollider.GetComponentInParent<PlayerHealth>() != null)
        {
            return;
        }

        base.HandleHit(hitCollider, hitPoint);
    }
}
