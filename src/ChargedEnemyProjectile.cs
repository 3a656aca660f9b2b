/*
 * Turns an enemy projectile's impact into a small explosion. It spawns optional effects and sound,
 * then deals area damage to everything nearby except the owner and same-faction health holders.
 * The explosion is hooked into FinishHit, so it runs on every finished hit, including a direct
 * player hit from the base class.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChargedEnemyProjectile : EnemyProjectile
{
    [Header("Charged Impact")]
    [SerializeField]
    private int explosionDamage = 8;

    [SerializeField]
    private float explosionRadius = 2.25f;

    [SerializeField]
    private LayerMask damageLayerMask;

    [SerializeField]
    private GameObject explosionVfxPrefab;

    [SerializeField]
    private AudioClip explosionAudio;

    protected override void FinishHit(Transform hitTransform, Vector3 hitPoint)
    {
        // The explosion runs before the base finish step, using the same impact point.
        ApplyExplosion(hitPoint);
        base.FinishHit(hitTransform, hitPoint);
    }

    private void ApplyExplosion(Vector3 hitPoint)
    {
        if (explosionVfxPrefab != null)
        {
            Instantiate(explosionVfxPrefab, hitPoint, Quaternion.identity);
        }

        if (audioSource != null && explosionAudio != null)
        {
            audioSource.PlayOneShot(explosionAudio);
        }

        // A zero or negative radius, or non-positive damage, skips the area damage, but the
        // effects and sound above still play.
        float radius = Mathf.Max(0f, explosionRadius);

        if (radius <= 0f || explosionDamage <= 0)
        {
            return;
        }

        // An empty mask is treated as every layer, so an unset mask still hits things.
        int mask = damageLayerMask.value == 0
            ? Physics.AllLayers
            : damageLayerMask.value;
        Collider[] hitColliders = Physics.OverlapSphere(
            hitPoint,
            radius,
            mask,
            QueryTriggerInteraction.Ignore);
        // Keyed per component, so a target with several colliders inside the sphere is damaged
        // once per explosion.
        HashSet<Component> damagedTargets = new HashSet<Component>();

        foreach (Collider hitCollider in hitColliders)
        {
            if (hitCollider == null || IsOwner(hitCollider.transform))
            {
                continue;
            }

            PlayerHealth playerHealth = hitCollider.GetComponentInParent<PlayerHealth>();

            // Players are handled here and skipped afterwards; a dead player takes no damage.
            if (playerHealth != null)
            {
                if (!playerHealth.IsDead && damagedTargets.Add(playerHealth))
                {
                    playerHealth.TakeDamage(explosionDamage);
                }

                continue;
            }

            HealthComponent healthComponent = hitCollider.GetComponentInParent<HealthComponent>();

            if (healthComponent != null && healthComponent.Faction == faction)
            {
                continue;
            }

            IDamageable damageable = hitCollider.GetComponentInParent<IDamageable>();
            // Damageables that are not Components cannot be recorded for deduplication and are
            // skipped.
            Component damageableComponent = damageable as Component;

            if (damageable != null && damageableComponent != null && damagedTargets.Add(damageableComponent))
            {
                damageable.TakeDamage(explosionDamage);
            }
        }
    }
}
