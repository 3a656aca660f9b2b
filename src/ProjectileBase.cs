/*
 * Moves a projectile either through Rigidbody velocity or by stepping its Transform each frame,
 * then resolves the first valid collision or trigger contact. Hits on the owner, on excluded
 * layers or on a collider of the same faction are skipped. Damageable hits deal damage before
 * finishing, and other surfaces finish only when destroyOnHit is set. Finishing plays audio and
 * effects, then sticks or destroys the object. A lifetime coroutine started on enable removes
 * projectiles that are still alive.
 */
using UnityEngine;

/// <summary>
/// Projectil base reutilizaveis para inimigos.
/// Ele pode ser usado como projetil puro com Rigidbody ou movido diretamente pelo Transform.
/// </summary>
[RequireComponent(typeof(Collider))]
public class ProjectileBase : MonoBehaviour
{
    [Header("Damage")]
    [SerializeField] protected int damage = 10;
    [SerializeField] protected CombatFaction faction = CombatFaction.Enemy;
    /// <summary>
    /// An empty mask accepts every layer.
    /// </summary>
    [SerializeField] protected LayerMask targetMask;

    [Header("Movement")]
    [SerializeField] protected float speed = 12f;
    [SerializeField] protected float lifetime = 6f;
    [SerializeField] protected bool useRigidbody = true;

    [Header("Hit")]
    [SerializeField] protected bool stickOnHit;
    [SerializeField] protected bool destroyOnHit = true;
    [SerializeField] protected GameObject hitEffectPrefab;

    [Header("Audio")]
    [SerializeField] protected AudioSource audioSource;
    [SerializeField] protected AudioClip[] impactSounds;

    protected Rigidbody rb;
    protected Collider projectileCollider;
    protected Transform owner;
    protected Vector3 direction = Vector3.forward;
    protected bool hasHit;

    protected virtual void Awake()
    {
        rb = GetComponent<Rigidbody>();
        projectileCollider = GetComponent<Collider>();

        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }
    }

    protected virtual void OnEnable()
    {
        hasHit = false;
        // Started on each enable, so every activation gets a fresh lifetime countdown.
        StartCoroutine(DespawnAfterLifetime());
    }

    public virtual void Initialize(Transform projectileOwner, Vector3 launchDirection)
    {
        Initialize(projectileOwner, faction, launchDirection, damage, speed);
    }

    public virtual void Initialize(Transform projectileOwner, CombatFaction projectileFaction, Vector3 launchDirection, int projectileDamage, float projectileSpeed)
    {
        owner = projectileOwner;
        faction = projectileFaction;
        damage = Mathf.Max(0, projectileDamage);
        speed = Mathf.Max(0.01f, projectileSpeed);
        // A near-zero launch direction falls back to the current forward.
        direction = launchDirection.sqrMagnitude > 0.0001f ? launchDirection.normalized : transform.forward;
        hasHit = false;

        if (projectileCollider != null)
        {
            projectileCollider.enabled = true;
        }

        if (useRigidbody && rb != null)
        {
            rb.isKinematic = false;
            rb.useGravity = false;
            rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            // Gravity is off, so a Rigidbody projectile keeps a straight line at the given speed.
            rb.linearVelocity = direction * speed;
            rb.angularVelocity = Vector3.zero;
        }
    }

    protected virtual void Update()
    {
        // Transform stepping runs only when there is no Rigidbody path, and stops after a hit.
        if (hasHit || (useRigidbody && rb != null))
        {
            return;
        }

        transform.position += direction * (speed * Time.deltaTime);
    }

    protected virtual void OnCollisionEnter(Collision collision)
    {
        if (collision == null || hasHit)
        {
            return;
        }

        // A collision without contact points uses the projectile's position as the hit point.
        Vector3 hitPoint = collision.contactCount > 0 ? collision.GetContact(0).point : transform.position;
        HandleHit(collision.collider, hitPoint);
    }

    protected virtual void OnTriggerEnter(Collider other)
    {
        if (other == null || hasHit)
        {
            return;
        }

        HandleHit(other, transform.position);
    }

    protected virtual void HandleHit(Collider hitCollider, Vector3 hitPoint)
    {
        if (hitCollider == null || IsOwner(hitCollider.transform) || !LayerAllowed(hitCollider.gameObject.layer))
        {
            return;
        }

        HealthComponent hitHealth = hitCollider.GetComponentInParent<HealthComponent>();
        // A health component on the same faction ends processing without finishing, so the
        // projectile passes on.
        if (hitHealth != null && hitHealth.Faction == faction)
        {
            return;
        }

        IDamageable damageable = hitCollider.GetComponentInParent<IDamageable>();
        if (damageable == null)
        {
            // Non-damageable surfaces only end the projectile when destroyOnHit is set; otherwise
            // it keeps flying.
            if (destroyOnHit)
            {
                FinishHit(hitCollider.transform, hitPoint);
            }

            return;
        }

        if (hitHealth != null)
        {
            // The damage source is the owner's object, or the projectile itself when there is no
            // owner.
            hitHealth.TakeDamage(new DamageInfo(damage, owner != null ? owner.gameObject : gameObject, faction, hitPoint, direction));
        }
        else
        {
            damageable.TakeDamage(damage);
        }

        FinishHit(hitCollider.transform, hitPoint);
    }

    protected virtual void FinishHit(Transform hitTransform, Vector3 hitPoint)
    {
        hasHit = true;
        PlayRandomOneShot(impactSounds);

        if (hitEffectPrefab != null)
        {
            Instantiate(hitEffectPrefab, hitPoint, Quaternion.LookRotation(-direction, Vector3.up));
        }

        // Sticking takes priority over destroyOnHit; a stuck projectile is still removed when its
        // lifetime ends.
        if (stickOnHit)
        {
            Stick(hitTransform);
            return;
        }

        if (destroyOnHit)
        {
            Destroy(gameObject);
        }
    }

    protected bool IsOwner(Transform hitTransform)
    {
        return owner != null && hitTransform != null && (hitTransform == owner || hitTransform.IsChildOf(owner));
    }

    protected bool LayerAllowed(int layer)
    {
        // Layer 8, for example, is accepted only if bit 256 is set in the mask.
        return targetMask.value == 0 || (targetMask.value & (1 << layer)) != 0;
    }

    protected void Stick(Transform hitTransform)
    {
        if (rb != null)
        {
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            rb.isKinematic = true;
        }

        if (projectileCollider != null)
        {
            projectileCollider.enabled = false;
        }

        // The owner check keeps the projectile from parenting itself to the shooter.
        if (hitTransform != null && !IsOwner(hitTransform))
        {
            transform.SetParent(hitTransform, true);
        }
    }

    protected void PlayRandomOneShot(AudioClip[] clips)
    {
        if (audioSource == null || clips == null || clips.Length == 0)
        {
            return;
        }

        AudioClip clip = clips[Random.Range(0, clips.Length)];
        if (clip != null)
        {
            audioSource.PlayOneShot(clip);
        }
    }

    protected System.Collections.IEnumerator DespawnAfterLifetime()
    {
        yield return new WaitForSeconds(Mathf.Max(0.01f, lifetime));

        // The only case left alive is a projectile that hit and stuck while destroyOnHit is off.
        if (!hasHit || destroyOnHit || !stickOnHit)
        {
            Destroy(gameObject);
        }
    }
}
