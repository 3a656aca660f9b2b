/*
 * Flies a physics-driven arrow from a shooter, damages enemy-faction targets it touches, then
 * passes through, disappears or embeds itself. Launch sets the flight values, resets per-flight
 * state and starts a lifetime timer. Collision and trigger callbacks both feed HandleHit, which
 * decides damage, pierce and the arrow's fate. Update ends the flight once the arrow passes its
 * range. The isStuck flag, set by Stick, stops both the range check and further hit handling. The
 * serialized values act only as fallbacks until Launch overwrites them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(Collider))]
public class ArrowProjectile : MonoBehaviour
{
    [Header("Fallback Settings")]
    [SerializeField]
    private int damage = 25;

    [SerializeField]
    private float speed = 24f;

    [SerializeField]
    private float lifetime = 20f;

    [SerializeField]
    private float maxRange = 40f;

    [SerializeField]
    private int pierceCount = 0;

    [SerializeField]
    private float knockbackForce = 0f;

    [SerializeField]
    private bool stickToEnemies = true;

    [Header("Collision")]
    [SerializeField]
    private bool disableColliderWhenStuck = true;

    private Rigidbody rb;
    private Collider arrowCollider;
    private Transform owner;
    private Vector3 spawnPosition;
    private bool isStuck;
    /// <summary>
    /// Targets already damaged during this flight, so touching several colliders of one target
    /// damages it once.
    /// </summary>
    private readonly HashSet<IDamageable> damagedTargets = new HashSet<IDamageable>();
    /// <summary>
    /// Kept so a repeated Launch can cancel the earlier lifetime timer before starting a new one.
    /// </summary>
    private Coroutine despawnRoutine;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        arrowCollider = GetComponent<Collider>();
    }

    private void OnEnable()
    {
        spawnPosition = transform.position;
        damagedTargets.Clear();
    }

    private void Update()
    {
        if (isStuck || maxRange <= 0f)
        {
            return;
        }

        // Compares squared distances to avoid a square root. With maxRange 40, the arrow is
        // destroyed once its squared travel distance reaches 1600.
        if ((transform.position - spawnPosition).sqrMagnitude >= maxRange * maxRange)
        {
            Destroy(gameObject);
        }
    }

    public void Launch(
        Transform shooter,
        Vector3 direction,
        int arrowDamage,
        float arrowSpeed,
        float arrowLifetime,
        float arrowMaxRange,
        int arrowPierceCount,
        float arrowKnockbackForce,
        bool shouldStickToEnemies)
    {
        owner = shooter;
        // Clamps incoming values: damage, pierce and knockback never go negative, and speed,
        // lifetime and range are at least 0.01.
        damage = Mathf.Max(0, arrowDamage);
        speed = Mathf.Max(0.01f, arrowSpeed);
        lifetime = Mathf.Max(0.01f, arrowLifetime);
        maxRange = Mathf.Max(0.01f, arrowMaxRange);
        pierceCount = Mathf.Max(0, arrowPierceCount);
        knockbackForce = Mathf.Max(0f, arrowKnockbackForce);
        stickToEnemies = shouldStickToEnemies;
        isStuck = false;
        spawnPosition = transform.position;
        damagedTargets.Clear();

        if (despawnRoutine != null)
        {
            StopCoroutine(despawnRoutine);
        }

        despawnRoutine = StartCoroutine(DespawnAfterLifetime());

        if (arrowCollider != null)
        {
            arrowCollider.enabled = true;
        }

        if (rb == null)
        {
            rb = GetComponent<Rigidbody>();
        }

        if (rb == null)
        {
            return;
        }

        // A near-zero direction cannot be normalized reliably, so the arrow falls back to its own
        // forward axis.
        Vector3 shotDirection = direction.sqrMagnitude > 0.0001f
            ? direction.normalized
            : transform.forward;

        rb.isKinematic = false;
        rb.useGravity = false;
        // Continuous dynamic detection reduces the chance of a fast arrow tunnelling through thin
        // colliders between physics steps.
        rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        rb.linearVelocity = shotDirection * speed;
        rb.angularVelocity = Vector3.zero;
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (isStuck || collision == null)
        {
            return;
        }

        HandleHit(collision.collider, collision.transform);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (isStuck || other == null)
        {
            return;
        }

        HandleHit(other, other.transform);
    }

    private void HandleHit(Collider hitCollider, Transform hitTransform)
    {
        if (hitCollider == null || IsOwner(hitCollider.transform))
        {
            return;
        }

        bool hitsEnemyRig = HasTagInParents(hitCollider.transform, "Enemy");
        IDamageable damageable = hitCollider.GetComponentInParent<IDamageable>();
        HealthComponent healthComponent = hitCollider.GetComponentInParent<HealthComponent>();
        bool hitsLivingTarget = damageable != null;

        // Add returns false for a target already in the set, so damage and knockback happen only
        // on the first contact.
        if (hitsLivingTarget && damagedTargets.Add(damageable))
        {
            if (healthComponent != null)
            {
                // A non-enemy HealthComponent ends hit handling with no damage, pierce or
                // sticking. Because it is already recorded in the set, it is not reconsidered on
                // later contacts.
                if (healthComponent.Faction != CombatFaction.Enemy)
                {
                    return;
                }

                GameObject sourceObject = owner != null ? owner.gameObject : gameObject;
                Vector3 hitDirection = rb != null && rb.linearVelocity.sqrMagnitude > 0.0001f
                    ? rb.linearVelocity.normalized
                    : transform.forward;
                healthComponent.TakeDamage(new DamageInfo(damage, sourceObject, CombatFaction.Player, transform.position, hitDirection));
            }
            else
            {
                damageable.TakeDamage(damage);
            }

            ApplyKnockback(hitCollider.attachedRigidbody);
        }

        // Every contact with a damageable collider uses up one pierce, including a repeat contact.
        // With pierceCount 1, the first target is passed through and the next damageable hit falls
        // through to destroy or stick.
        if (hitsLivingTarget && pierceCount > 0)
        {
            pierceCount--;
            return;
        }

        // Any hierarchy tagged Enemy destroys the arrow instead of embedding it, even when
        // stickToEnemies is true.
        if (hitsEnemyRig)
        {
            Destroy(gameObject);
            return;
        }

        if (hitsLivingTarget && !stickToEnemies)
        {
            Destroy(gameObject);
            return;
        }

        // Non-living surfaces, or living targets when sticking is allowed, embed the arrow.
        Stick(hitTransform);
    }

    private bool IsOwner(Transform hitTransform)
    {
        return owner != null
            && hitTransform != null
            && (hitTransform == owner || hitTransform.IsChildOf(owner));
    }

    private bool HasTagInParents(Transform target, string tagName)
    {
        Transform current = target;

        while (current != null)
        {
            if (current.CompareTag(tagName))
            {
                return true;
            }

            current = current.parent;
        }

        return false;
    }

    private void ApplyKnockback(Rigidbody targetRigidbody)
    {
        if (targetRigidbody == null || knockbackForce <= 0f)
        {
            return;
        }

        Vector3 knockbackDirection = rb != null && rb.linearVelocity.sqrMagnitude > 0.0001f
            ? rb.linearVelocity.normalized
            : transform.forward;

        targetRigidbody.AddForce(knockbackDirection * knockbackForce, ForceMode.Impulse);
    }

    private void Stick(Transform hitTransform)
    {
        isStuck = true;

        if (rb != null)
        {
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            // Becoming kinematic freezes the arrow so it can ride along with its new parent.
            rb.isKinematic = true;
        }

        if (arrowCollider != null && disableColliderWhenStuck)
        {
            arrowCollider.enabled = false;
        }

        if (hitTransform != null && !IsOwner(hitTransform))
        {
            // The arrow is parented with its world pose kept, so it follows the hit object without
            // jumping.
            transform.SetParent(hitTransform, true);
        }
    }

    private IEnumerator DespawnAfterLifetime()
    {
        // Destroys the arrow after its lifetime even if it is stuck. Only Launch starts this
        // timer.
        yield return new WaitForSeconds(lifetime);
        Destroy(gameObject);
    }
}
