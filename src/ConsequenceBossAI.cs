/*
 * Wraps the hybrid enemy AI in boss gates: combat runs only when allowed, after an optional
 * introduction, and never during a summon. Each tick, a due summon takes priority over the
 * inherited behaviour and runs as a timed routine that requests the summoner profile once, either
 * from the animation hook or at the routine's end. Melee attacks use an enlarged reach and fall
 * back to a sphere overlap when the inherited hit misses. The boss also listens for the player's
 * death to shut combat down.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A concrete subclass gives the generic UnityEvent a serializable type, so summon listeners can be
/// wired in the Inspector.
/// </summary>
[System.Serializable]
public sealed class BossSummonEvent : UnityEvent<ConsequenceBossAI>
{
}

/// <summary>
/// Boss derivado do EnemyHybridAI para o Boss Consequencia da Fuga.
/// Ele usa perseguicao, melee, projetil e ataque especial com invocacao.
/// </summary>
public class ConsequenceBossAI : EnemyHybridAI
{
    [Header("Boss States")]
    [SerializeField] protected bool startWithIntroduction;
    [SerializeField] protected bool waitForExternalCombatStart;
    [SerializeField] protected bool allowHitDuringSummon;

    [Header("Boss Events")]
    [SerializeField] protected UnityEvent onIntroductionStarted;
    [SerializeField] protected UnityEvent onIntroductionFinished;
    [SerializeField] protected BossSummonEvent onSummonRequested;

    [Header("Summons")]
    [SerializeField] protected EnemySummoner enemySummoner;
    [SerializeField] protected string introductionParameter = "Introduction";
    [SerializeField] protected string summonParameter = "Summon";
    [SerializeField] protected float introductionDuration = 1.25f;
    [SerializeField] protected float summonDuration = 1.4f;
    [SerializeField] protected float summonCooldown = 12f;
    [SerializeField] protected bool repeatSummonsDuringCombat = true;
    [SerializeField] protected string summonProfileId = "default";

    [Header("Boss Melee Hit")]
    [SerializeField] protected bool useBossMeleeOverlap = true;
    [SerializeField] protected float bossMeleeHitRadius = 1.6f;
    [SerializeField] protected float bossMeleeHitForwardOffset = 1.4f;
    [SerializeField] protected float bossMeleeHitHeightOffset = 0.9f;

    protected bool introductionFinished;
    protected bool isSummoning;
    /// <summary>
    /// Overwritten in Awake from waitForExternalCombatStart; the introduction routine also turns it
    /// off for its duration.
    /// </summary>
    protected bool combatAllowed = true;
    protected bool summonUsedThisPhase;
    /// <summary>
    /// Ensures at most one summon request per summon routine, whichever of the animation hook or
    /// the routine's end arrives first.
    /// </summary>
    protected bool summonEventInvokedThisState;
    /// <summary>
    /// Starts at zero, so the first summon can begin as soon as a living target exists.
    /// </summary>
    protected float nextSummonReadyTime;

    private PlayerHealth observedPlayerHealth;

    public bool IsSummoning => isSummoning;
    public bool IntroductionFinished => introductionFinished;

    protected override void Awake()
    {
        base.Awake();
        // Runs after the base Awake so overrides adjust values that are already seeded.
        ConfigureBossCombatProfile();

        if (enemySummoner == null)
        {
            enemySummoner = GetComponent<EnemySummoner>();
        }

        combatAllowed = !waitForExternalCombatStart;
    }

    protected virtual void ConfigureBossCombatProfile()
    {
        // Filhos podem sobrescrever este metodo sem precirar duplicar a seed do EnemyHybridAI.
    }

    /// <summary>
    /// Every value is only raised, never lowered: a close range of 2 with closeRange 3 becomes 3,
    /// while a current 4 stays 4.
    /// </summary>
    protected void ApplyLargeMeleeBossRanges(float closeRange, float mediumRange, float desiredStoppingDistance, float rangeBuffer, float acquireBuffer, float meleeHitRadius, float meleeHitForwardOffset)
    {
        if (closeAttack != null)
        {
            closeAttack.range = Mathf.Max(closeAttack.range, closeRange);
        }

        if (mediumAttack != null)
        {
            mediumAttack.range = Mathf.Max(mediumAttack.range, mediumRange);
        }

        stoppingDistance = Mathf.Max(stoppingDistance, desiredStoppingDistance);
        attackRangeBuffer = Mathf.Max(attackRangeBuffer, rangeBuffer);
        closeCombatAcquireBuffer = Mathf.Max(closeCombatAcquireBuffer, acquireBuffer);
        bossMeleeHitRadius = Mathf.Max(bossMeleeHitRadius, meleeHitRadius);
        bossMeleeHitForwardOffset = Mathf.Max(bossMeleeHitForwardOffset, meleeHitForwardOffset);

        if (agent != null)
        {
            // The agent keeps its own copy of the stopping distance, so the raised value is pushed
            // to it.
            agent.stoppingDistance = stoppingDistance;
        }
    }

    protected override bool ExecuteAttack(EnemyAttackSettings attack)
    {
        if (attack == null || target == null || !IsTargetAlive(target))
        {
            return false;
        }

        if (IsProjectileAttack(attack))
        {
            return base.ExecuteAttack(attack);
        }

        // For a 2.4 m attack with a 0.5 m buffer and the default 1.6 m overlap radius, the target
        // may stand up to 4.5 m away.
        float maxRange = attack.range + attackRangeBuffer + (useBossMeleeOverlap ? bossMeleeHitRadius : 0f);
        if (DistanceToTarget() > maxRange)
        {
            return false;
        }

        FaceTarget();
        return DealDirectDamage(attack);
    }

    protected override bool DealDirectDamage(EnemyAttackSettings attack)
    {
        if (base.DealDirectDamage(attack))
        {
            return true;
        }

        if (!useBossMeleeOverlap || attack == null)
        {
            return false;
        }

        // The fallback sphere sits 0.9 m up and 1.4 m ahead by default, and negative offsets clamp
        // to zero.
        Vector3 hitCenter = transform.position
            + Vector3.up * Mathf.Max(0f, bossMeleeHitHeightOffset)
            + transform.forward * Mathf.Max(0f, bossMeleeHitForwardOffset);

        float hitRadius = Mathf.Max(0.1f, bossMeleeHitRadius);
        Collider[] hits = Physics.OverlapSphere(hitCenter, hitRadius, Physics.AllLayers, QueryTriggerInteraction.Ignore);
        // Only the first living player found takes damage, so several colliders of one player
        // still deal the hit once.
        for (int i = 0; i < hits.Length; i++)
        {
            PlayerHealth player = hits[i].GetComponentInParent<PlayerHealth>();
            if (player == null || player.IsDead)
            {
                continue;
            }

            player.TakeDamage(attack.damage);
            return true;
        }

        return false;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Only the first PlayerHealth found is watched; OnDisable removes the same handler.
        observedPlayerHealth = FindFirstObjectByType<PlayerHealth>();
        if (observedPlayerHealth != null)
        {
            observedPlayerHealth.OnDeath += HandlePlayerDeath;
        }

        // Runs on every enable, so re-enabling the boss replays the introduction.
        if (startWithIntroduction)
        {
            StartCoroutine(IntroductionRoutine());
        }
    }

    protected override void OnDisable()
    {
        if (observedPlayerHealth != null)
        {
            observedPlayerHealth.OnDeath -= HandlePlayerDeath;
            observedPlayerHealth = null;
        }

        // Switching the object off stops SummonRoutine, so the summon it began ends here.
        isSummoning = false;
        base.OnDisable();
    }

    protected override void TickAI()
    {
        if (!combatAllowed || isSummoning || (!introductionFinished && startWithIntroduction))
        {
            StopAgent();
            SetMoving(false);
            return;
        }

        // Checked before the inherited tick, so a due summon interrupts chasing and attacking.
        if (ShouldStartSummon())
        {
            StartCoroutine(SummonRoutine());
            return;
        }

        base.TickAI();
    }

    public void AllowCombat()
    {
        combatAllowed = true;
    }

    public void DisableCombat()
    {
        combatAllowed = false;
        StopAgent();
        SetMoving(false);
        ClearTarget();
    }

    public void ResetPhaseSummon()
    {
        summonUsedThisPhase = false;
    }

    public virtual void SpawnSummons()
    {
        if (!isSummoning || summonEventInvokedThisState)
        {
            return;
        }

        summonEventInvokedThisState = true;
        onSummonRequested?.Invoke(this);
        RequestSummonProfile(summonProfileId);
    }

    protected bool RequestSummonProfile(string profileId)
    {
        if (enemySummoner == null)
        {
            enemySummoner = GetComponent<EnemySummoner>();
        }

        // Returns false when no summoner is assigned or found on the object.
        return enemySummoner != null && enemySummoner.RequestProfile(profileId);
    }

    protected override void HandleSummonsRequested()
    {
        SpawnSummons();
    }

    protected virtual bool ShouldStartSummon()
    {
        if (!repeatSummonsDuringCombat && summonUsedThisPhase)
        {
            return false;
        }

        if (Time.time < nextSummonReadyTime || target == null)
        {
            return false;
        }

        return IsTargetAlive(target);
    }

    protected virtual IEnumerator IntroductionRoutine()
    {
        combatAllowed = false;
        StopAgent();
        SetMoving(false);

        onIntroductionStarted?.Invoke();
        SetTriggerIfExists(introductionParameter);
        yield return new WaitForSeconds(Mathf.Max(0f, introductionDuration));

        introductionFinished = true;
        onIntroductionFinished?.Invoke();

        // With external start enabled, combat stays off after the introduction until AllowCombat
        // is called.
        if (!waitForExternalCombatStart)
        {
            combatAllowed = true;
        }
    }

    protected virtual IEnumerator SummonRoutine()
    {
        isSummoning = true;
        summonEventInvokedThisState = false;
        summonUsedThisPhase = true;
        // The cooldown counts from the start of the summon: starting at 20 s with the default 12 s
        // allows the next at 32 s.
        nextSummonReadyTime = Time.time + Mathf.Max(0.1f, summonCooldown);
        StopAgent();
        SetMoving(false);

        SetTriggerIfExists(summonParameter);
        yield return new WaitForSeconds(Mathf.Max(0.1f, summonDuration));

        // Guarantees the summon request even if the animation never calls HandleSummonsRequested.
        if (!summonEventInvokedThisState)
        {
            SpawnSummons();
        }

        isSummoning = false;

        if (!isDead)
        {
            state = target != null ? EnemyAIState.Chase : EnemyAIState.Idle;
        }
    }

    protected override void HandleDamaged(DamageInfo damageInfo)
    {
        // While summoning, hits are dropped entirely unless allowHitDuringSummon is set.
        if (isSummoning && !allowHitDuringSummon)
        {
            return;
        }

        base.HandleDamaged(damageInfo);
    }

    protected virtual void HandlePlayerDeath()
    {
        DisableCombat();
        activeAttack = null;
        attackDamageApplied = false;
    }
}
