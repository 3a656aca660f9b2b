/*
 * Drives one summoned enemy from its appearance to its release back to the summoner. Initialize
 * caches the enemy's components, keeps its AI, NavMeshAgent and colliders off, and plays a rise or
 * grow animation on a child visual for activationDelay seconds; after that the enemy is switched
 * on, turned toward the target on the horizontal plane, and reported to the owner. The owner is
 * also told when the enemy dies, or when it is disabled before activation, and StopSummon halts
 * the sequence and turns the enemy off again.
 */
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Runtime behavior attached to every summoned enemy.
/// Handles activation delay, spawn animation, and contribution to the summoner's alive count.
/// </summary>
[DisallowMultipleComponent]
public sealed class SummonedEnemyRuntime : MonoBehaviour
{
    private EnemySummoner owner;
    private Transform playerTarget;
    private EnemyAIBase enemyAi;
    private NavMeshAgent navMeshAgent;
    private Collider[] colliders;
    private Renderer[] renderers;
    private Transform visualRoot;
    /// <summary>
    /// Captured once in Initialize, before the spawn animation changes them, as the resting pose
    /// that the rise and scale animations end on.
    /// </summary>
    private Vector3 visualRootBasePosition;
    private Vector3 visualRootBaseScale;
    private HealthComponent health;
    /// <summary>
    /// Set only by ActivateEnemy; OnDisable uses it to decide whether the owner still has to be
    /// told.
    /// </summary>
    private bool activated;

    /// <summary>
    /// this != null uses Unity's overloaded equality, so a destroyed summon reads as not alive; a
    /// summon without a HealthComponent counts as alive while it is active in the hierarchy.
    /// </summary>
    public bool IsAlive => this != null && gameObject != null && gameObject.activeInHierarchy && (health == null || !health.IsDead);

    /// <summary>
    /// Prepares the summoned enemy and starts its spawn animation.
    /// </summary>
    public void Initialize(
        EnemySummoner summonOwner,
        Transform summonTarget,
        float activationDelay,
        EnemySpawnStyle spawnStyle,
        float skeletonRiseDepth,
        float slimeStartScaleMultiplier,
        float beholderStartScaleMultiplier)
    {
        owner = summonOwner;
        playerTarget = summonTarget;
        enemyAi = GetComponent<EnemyAIBase>();
        navMeshAgent = GetComponent<NavMeshAgent>();
        // Inactive children are included, so parts that are hidden at spawn are still toggled and
        // still considered by ResolveVisualRoot.
        colliders = GetComponentsInChildren<Collider>(true);
        renderers = GetComponentsInChildren<Renderer>(true);
        health = GetComponent<HealthComponent>();
        // Must come after the renderers lookup, because ResolveVisualRoot iterates that array.
        visualRoot = ResolveVisualRoot();
        visualRootBasePosition = visualRoot != null ? visualRoot.localPosition : Vector3.zero;
        visualRootBaseScale = visualRoot != null ? visualRoot.localScale : Vector3.one;
        if (health != null)
        {
            health.OnDeath += HandleDeath;
        }

        // AI, agent and colliders stay off for the whole spawn animation, so a half-spawned enemy
        // neither acts nor collides.
        SetInteractiveState(false);

        StartCoroutine(SpawnRoutine(
            activationDelay,
            spawnStyle,
            skeletonRiseDepth,
            slimeStartScaleMultiplier,
            beholderStartScaleMultiplier));
    }

    /// <summary>
    /// Disables the AI, navigation and colliders of this summoned enemy.
    /// </summary>
    public void StopSummon()
    {
        // Stopping coroutines first keeps a pending SpawnRoutine from later calling ActivateEnemy
        // and switching the enemy back on.
        StopAllCoroutines();
        SetInteractiveState(false);
    }

    private System.Collections.IEnumerator SpawnRoutine(
        float activationDelay,
        EnemySpawnStyle spawnStyle,
        float skeletonRiseDepth,
        float slimeStartScaleMultiplier,
        float beholderStartScaleMultiplier)
    {
        // Each animated style uses activationDelay as its animation length; any other style simply
        // waits that long.
        switch (spawnStyle)
        {
            case EnemySpawnStyle.SkeletonRise:
                yield return SkeletonRiseRoutine(activationDelay, skeletonRiseDepth);
                break;
            case EnemySpawnStyle.SlimeScaleUp:
                yield return ScaleRoutine(activationDelay, slimeStartScaleMultiplier);
                break;
            case EnemySpawnStyle.BeholderAppear:
                yield return ScaleRoutine(activationDelay, beholderStartScaleMultiplier);
                break;
            default:
                if (activationDelay > 0f)
                {
                    yield return new WaitForSeconds(activationDelay);
                }
                break;
        }

        ActivateEnemy();
    }

    private System.Collections.IEnumerator SkeletonRiseRoutine(float duration, float depth)
    {
        if (visualRoot == null)
        {
            // WaitForSeconds uses scaled time, so this wait pauses while Time.timeScale is 0, as
            // the animated paths do.
            yield return new WaitForSeconds(Mathf.Max(0f, duration));
            yield break;
        }

        // Depth has a floor of 0.1, so a depth of 0 still starts the visual 0.1 units below its
        // rest; duration also has a 0.1 second floor, so a zero delay still animates briefly.
        Vector3 startPosition = visualRootBasePosition + (Vector3.down * Mathf.Max(0.1f, depth));
        float elapsed = 0f;
        duration = Mathf.Max(0.1f, duration);
        visualRoot.localPosition = startPosition;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            visualRoot.localPosition = Vector3.Lerp(startPosition, visualRootBasePosition, t);
            yield return null;
        }

        visualRoot.localPosition = visualRootBasePosition;
    }

    private System.Collections.IEnumerator ScaleRoutine(float duration, float startMultiplier)
    {
        if (visualRoot == null)
        {
            yield return new WaitForSeconds(Mathf.Max(0f, duration));
            yield break;
        }

        float elapsed = 0f;
        duration = Mathf.Max(0.1f, duration);
        // The multiplier is clamped to 0..1: 0.2 on a base scale of (1, 1, 1) starts at (0.2, 0.2,
        // 0.2) and grows, while any value above 1 acts as 1 and the size never changes.
        Vector3 startScale = visualRootBaseScale * Mathf.Clamp01(startMultiplier);
        visualRoot.localScale = startScale;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            visualRoot.localScale = Vector3.Lerp(startScale, visualRootBaseScale, t);
            yield return null;
        }

        visualRoot.localScale = visualRootBaseScale;
    }

    private void ActivateEnemy()
    {
        activated = true;
        SetInteractiveState(true);

        if (navMeshAgent != null)
        {
            // SetInteractiveState has just re-enabled the agent, and Warp places it at the root
            // transform's current position.
            navMeshAgent.Warp(transform.position);
        }

        // The owner is told as soon as the summon becomes active; HandleDeath reports it again on
        // death.
        owner?.NotifySummonReleased(this);
    }

    private void SetInteractiveState(bool active)
    {
        if (enemyAi != null)
        {
            enemyAi.enabled = active;
        }

        if (navMeshAgent != null)
        {
            navMeshAgent.enabled = active;
        }

        if (colliders != null)
        {
            foreach (Collider col in colliders)
            {
                if (col != null)
                {
                    col.enabled = active;
                }
            }
        }

        if (!active)
        {
            return;
        }

        if (playerTarget != null)
        {
            // The target's height is replaced with the enemy's own y, so LookAt turns the enemy
            // only around the vertical axis.
            transform.LookAt(new Vector3(playerTarget.position.x, transform.position.y, playerTarget.position.z));
        }
    }

    private Transform ResolveVisualRoot()
    {
        // Prefers a child Animator, then any child renderer, then the first child, and uses the
        // root only as a last resort, so the spawn animations move a child rather than the root
        // whenever one exists.
        Animator animator = GetComponentInChildren<Animator>(true);
        if (animator != null && animator.transform != transform)
        {
            return animator.transform;
        }

        for (int i = 0; i < renderers.Length; i++)
        {
            Renderer rendererComponent = renderers[i];
            if (rendererComponent != null && rendererComponent.transform != transform)
            {
                return rendererComponent.transform;
            }
        }

        return transform.childCount > 0 ? transform.GetChild(0) : transform;
    }

    private void HandleDeath(DamageInfo damageInfo)
    {
        if (health != null)
        {
            // Unsubscribes at once, so any later death event does not notify the owner again.
            health.OnDeath -= HandleDeath;
        }

        owner?.NotifySummonReleased(this);
    }

    private void OnDisable()
    {
        if (health != null)
        {
            health.OnDeath -= HandleDeath;
        }

        // A summon disabled before activation has not yet reported itself through ActivateEnemy,
        // so it is reported here; after activation that report has already been made.
        if (!activated)
        {
            owner?.NotifySummonReleased(this);
        }
    }
}
