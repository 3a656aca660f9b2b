using System.Collections;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Patrol, chase and a close, medium and far attack slot on a NavMeshAgent. Plain enemies use it as
/// it is; bosses, allies and special enemies override its virtual steps.
/// </summary>
public class EnemyHybridAI : EnemyAIBase
{
    /// <summary>
    /// How near counts as arrived at home or a patrol point; waypoint moves stop at half of it so
    /// the arrival test is never missed by a rounding error.
    /// </summary>
    protected const float DestinationTolerance = 0.5f;

    /// <summary>Chest height of a standing target, also the fallback height of a shot.</summary>
    protected const float TargetAimHeight = 1.1f;

    /// <summary>Upper bound on waiting for an attack state to end, so a missing exit never stalls.</summary>
    private const float MaxAnimationReleaseWait = 1.5f;

    [Header("Movement")]
    [SerializeField] protected float patrolRadius = 6f;
    [SerializeField] protected float detectRadius = 8f;
    /// <summary>How far from HomePosition a target may be before the chase is given up.</summary>
    [SerializeField] protected float leashRadius = 14f;
    [SerializeField] protected float stoppingDistance = 1.2f;
    [SerializeField] protected bool canPatrol = true;
    /// <summary>Lets the enemy back away from a target closer than stoppingDistance - attackRangeBuffer.</summary>
    [SerializeField] protected bool canReposition;
    /// <summary>Extra reach of a hit, and the slack before repositioning kicks in.</summary>
    [SerializeField] protected float attackRangeBuffer = 0.5f;
    /// <summary>Extra range for choosing the close and medium attacks, so a target at the stopping edge is still engaged.</summary>
    [SerializeField] protected float closeCombatAcquireBuffer = 0.25f;

    [Header("Animation")]
    [SerializeField] protected Animator animator;
    /// <summary>Close and medium attacks get their own triggers; otherwise (and for far attacks) attackParameter.</summary>
    [SerializeField] protected bool useDualAttackTriggers;
    [SerializeField] protected string attackParameter = "Attack";
    [SerializeField] protected string attackCloseParameter = "Attack";
    [SerializeField] protected string attackMediumParameter = "HeavyAttack";

    [Header("Attacks")]
    [SerializeField] protected EnemyAttackSettings closeAttack = new EnemyAttackSettings { label = "Close Attack", kind = EnemyAttackKind.Close };
    [SerializeField] protected EnemyAttackSettings mediumAttack = new EnemyAttackSettings { enabled = false, label = "Medium Attack", kind = EnemyAttackKind.Medium, range = 3f, damage = 14, cooldown = 2.5f, damageDelay = 0.4f, duration = 1f };
    [SerializeField] protected EnemyAttackSettings farAttack = new EnemyAttackSettings { enabled = false, label = "Far Attack", kind = EnemyAttackKind.Far, range = 10f, cooldown = 2.5f, damageDelay = 0.5f, duration = 1f, useProjectile = true };
    [SerializeField] protected Transform projectileSpawnPoint;

    [Header("References")]
    [SerializeField] protected NavMeshAgent agent;
    [SerializeField] protected EnemyVisibility visibility;
    [SerializeField] private AudioSource audioSource;

    [Header("Audio")]
    [SerializeField] protected AudioClip[] attackSounds;
    [SerializeField] protected AudioClip[] shootSounds;

    protected EnemyAIState state = EnemyAIState.Idle;
    protected Transform target;
    protected bool isDead;
    /// <summary>Cleared by anyone who wants the running attack to land no hit.</summary>
    protected EnemyAttackSettings activeAttack;
    protected bool attackDamageApplied;
    protected Coroutine attackRoutine;
    protected float lostTargetTime;

    private HealthComponent health;
    private CharacterAnimationEventRelay animationRelay;
    private Transform playerTransform;
    private Vector3 patrolDestination;
    private bool hasPatrolDestination;

    protected Vector3 HomePosition { get; private set; }

    /// <summary>The side its projectiles and hits fight for.</summary>
    protected virtual CombatFaction Faction => CombatFaction.Enemy;

    /// <summary>
    /// Fills the references so subclass presets can reach the visibility component.
    /// </summary>
    protected virtual void Reset()
    {
        ResolveReferences();
    }

    protected virtual void Awake()
    {
        ResolveReferences();
        health = GetComponent<HealthComponent>();
        animationRelay = GetComponentInChildren<CharacterAnimationEventRelay>(true);
        if (agent != null)
        {
            agent.stoppingDistance = stoppingDistance;
        }

        HomePosition = transform.position;
    }

    protected virtual void OnEnable()
    {
        if (health == null)
        {
            health = GetComponent<HealthComponent>();
        }

        if (health != null)
        {
            health.OnDamaged += HandleDamaged;
            health.OnDeath += HandleDeath;

            // A death while switched off (a summon killed as it rises) sent no event to this AI.
            if (health.IsDead && !isDead)
            {
                HandleDeath(default);
            }
        }

        if (animationRelay != null)
        {
            animationRelay.SummonsSpawnRequested += HandleSummonsRequested;
        }
    }

    /// <summary>
    /// Disabling a behaviour does not stop its coroutines, so the running attack is stopped here:
    /// a switched-off AI must not land a pending hit.
    /// </summary>
    protected virtual void OnDisable()
    {
        if (health != null)
        {
            health.OnDamaged -= HandleDamaged;
            health.OnDeath -= HandleDeath;
        }

        if (animationRelay != null)
        {
            animationRelay.SummonsSpawnRequested -= HandleSummonsRequested;
        }

        if (attackRoutine != null)
        {
            StopCoroutine(attackRoutine);
        }

        activeAttack = null;
        attackDamageApplied = false;
        attackRoutine = null;
        StopAgent();
        SetMoving(false);
    }

    /// <summary>
    /// The checks are here rather than in TickAI so overrides of TickAI never run on a corpse nor
    /// act (a boss summon, say) while a running attack owns the body; the attack checks the target
    /// itself.
    /// </summary>
    protected void Update()
    {
        if (!isDead && attackRoutine == null)
        {
            TickAI();
        }
    }

    protected virtual void TickAI()
    {
        RefreshTarget();
        if (target == null)
        {
            TickNoTarget();
            return;
        }

        state = EnemyAIState.Chase;
        float distance = DistanceToTarget();
        EnemyAttackSettings attack = ChooseAttack(distance);
        if (attack != null)
        {
            StartAttack(attack);
            return;
        }

        if (canReposition && distance < stoppingDistance - attackRangeBuffer)
        {
            Vector3 away = transform.position - target.position;
            away.y = 0f;
            if (away.sqrMagnitude < 0.0001f)
            {
                away = -transform.forward;
            }

            MoveTo(target.position + away.normalized * stoppingDistance, DestinationTolerance * 0.5f);
            return;
        }

        if (distance > stoppingDistance)
        {
            MoveTo(target.position, stoppingDistance);
            return;
        }

        StopAgent();
        SetMoving(false);
        FaceTarget();
    }

    protected virtual void TickNoTarget()
    {
        if (canPatrol && patrolRadius > 0f)
        {
            state = EnemyAIState.Patrol;
            if (!hasPatrolDestination || Vector3.Distance(transform.position, patrolDestination) <= DestinationTolerance)
            {
                patrolDestination = PickPatrolPoint();
                hasPatrolDestination = true;
            }

            MoveTo(patrolDestination, DestinationTolerance * 0.5f);
            return;
        }

        if (Vector3.Distance(transform.position, HomePosition) > DestinationTolerance)
        {
            state = EnemyAIState.ReturnHome;
            ReturnHome();
            return;
        }

        state = EnemyAIState.Idle;
        StopAgent();
        SetMoving(false);
    }

    /// <summary>
    /// The player for enemies; allies override it to pick their own kind of target.
    /// </summary>
    protected virtual Transform FindTargetCandidate()
    {
        return FindPlayerTransform();
    }

    protected virtual IEnumerator AttackRoutine(EnemyAttackSettings attack)
    {
        state = EnemyAIState.Attack;
        activeAttack = attack;
        attackDamageApplied = false;
        StopAgent();
        SetMoving(false);
        FaceTarget();
        PlayRandomOneShot(attackSounds);
        PlayAttackAnimation(attack);

        yield return WaitDuringAttack(attack.damageDelay, true);

        // A cleared activeAttack (player death, combat switched off) cancels the hit.
        if (!isDead && activeAttack == attack && !attackDamageApplied && target != null && IsTargetAlive(target))
        {
            attackDamageApplied = true;
            ExecuteAttack(attack);
            yield return WaitDuringAttack(attack.duration - attack.damageDelay, true);
            yield return WaitForAttackAnimationToRelease(GetAttackStateName(attack));
        }

        // Restarted here so the cooldown counts from the end of the attack.
        attack.StartCooldown();
        activeAttack = null;
        attackDamageApplied = false;
        attackRoutine = null;
        if (!isDead)
        {
            state = target != null ? EnemyAIState.Chase : EnemyAIState.Idle;
        }
    }

    protected virtual bool ExecuteAttack(EnemyAttackSettings attack)
    {
        if (attack == null || target == null || !IsTargetAlive(target))
        {
            return false;
        }

        if (!IsProjectileAttack(attack))
        {
            FaceTarget();
            return DealDirectDamage(attack);
        }

        Vector3 origin = projectileSpawnPoint != null ? projectileSpawnPoint.position : transform.position + Vector3.up * TargetAimHeight;
        Vector3 aim = GetTargetAimPoint(target) - origin;
        Vector3 aimDirection = aim.sqrMagnitude > 0.0001f ? aim.normalized : transform.forward;
        int count = Mathf.Max(1, attack.projectileCount);
        PlayRandomOneShot(shootSounds);

        for (int i = 0; i < count; i++)
        {
            // Spread evenly over the whole fan: three over 20 degrees fly at -10, 0 and +10.
            float yaw = count > 1 ? Mathf.Lerp(-0.5f, 0.5f, i / (float)(count - 1)) * attack.projectileSpreadAngle : 0f;
            Vector3 direction = Quaternion.AngleAxis(yaw, Vector3.up) * aimDirection;
            Vector3 spawnPosition = GetSafeProjectileOrigin(origin, direction, attack);
            Quaternion rotation = Quaternion.LookRotation(direction, Vector3.up) * Quaternion.Euler(attack.projectileRotationOffsetEuler);
            EnemyProjectile projectile = Instantiate(attack.projectilePrefab, spawnPosition, rotation);
            projectile.Initialize(transform, Faction, direction, attack.damage, attack.projectileSpeed);
        }

        return true;
    }

    /// <summary>
    /// The hit lands on the current target only; nobody of this AI's own side is ever damaged.
    /// </summary>
    protected virtual bool DealDirectDamage(EnemyAttackSettings attack)
    {
        if (attack == null || target == null || !IsTargetAlive(target) || DistanceToTarget() > attack.range + attackRangeBuffer)
        {
            return false;
        }

        PlayerHealth player = target.GetComponentInParent<PlayerHealth>();
        if (player != null)
        {
            if (Faction == CombatFaction.Player)
            {
                return false;
            }

            player.TakeDamage(attack.damage);
            return true;
        }

        HealthComponent targetHealth = target.GetComponentInParent<HealthComponent>();
        if (targetHealth == null || targetHealth.Faction == Faction)
        {
            return false;
        }

        targetHealth.TakeDamage(new DamageInfo(attack.damage, gameObject, Faction, target.position, target.position - transform.position));
        return true;
    }

    /// <summary>
    /// Plain enemies cannot summon; bosses override this for the relay's summon event.
    /// </summary>
    protected virtual void HandleSummonsRequested()
    {
    }

    protected virtual void HandleDamaged(DamageInfo damageInfo)
    {
        if (isDead)
        {
            return;
        }

        SetTriggerIfExists("Hit");

        // Being shot from out of sight still turns the enemy on its attacker.
        if (target == null && damageInfo.Source != null && damageInfo.SourceFaction != Faction && IsTargetAlive(damageInfo.Source.transform))
        {
            target = damageInfo.Source.transform;
        }
    }

    protected void StopAgent()
    {
        if (IsAgentReady())
        {
            agent.isStopped = true;
            agent.ResetPath();
        }
    }

    protected void SetMoving(bool moving)
    {
        SetBoolIfExists("IsMoving", moving);
        if (HasParameter("Speed", AnimatorControllerParameterType.Float))
        {
            animator.SetFloat("Speed", moving ? 1f : 0f);
        }
    }

    /// <summary>
    /// A player counts by its PlayerHealth, others by their HealthComponent; anything else is alive
    /// while active.
    /// </summary>
    protected bool IsTargetAlive(Transform candidate)
    {
        if (candidate == null || !candidate.gameObject.activeInHierarchy)
        {
            return false;
        }

        PlayerHealth player = candidate.GetComponentInParent<PlayerHealth>();
        if (player != null)
        {
            return !player.IsDead;
        }

        HealthComponent candidateHealth = candidate.GetComponentInParent<HealthComponent>();
        return candidateHealth == null || !candidateHealth.IsDead;
    }

    /// <summary>
    /// Also ends the attack bookkeeping, because a routine that gives up calls this and stops.
    /// </summary>
    protected void HandleTargetLostOrDead()
    {
        target = null;
        lostTargetTime = Time.time;
        activeAttack = null;
        attackDamageApplied = false;
        attackRoutine = null;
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

    protected void PlayAttackAnimation(EnemyAttackSettings attack)
    {
        SetTriggerIfExists(GetAttackStateName(attack));
    }

    /// <summary>
    /// Waits at least one frame and ends early when the AI dies or the target dies or is lost.
    /// </summary>
    protected IEnumerator WaitDuringAttack(float duration, bool faceTarget)
    {
        float endTime = Time.time + Mathf.Max(0f, duration);
        do
        {
            if (isDead)
            {
                yield break;
            }

            if (!CanTrack(target, float.PositiveInfinity))
            {
                HandleTargetLostOrDead();
                yield break;
            }

            if (faceTarget)
            {
                FaceTarget();
            }

            yield return null;
        }
        while (Time.time < endTime);
    }

    /// <summary>
    /// Bounded in time: a controller without that state, or one that never leaves it, must not
    /// freeze the AI.
    /// </summary>
    protected IEnumerator WaitForAttackAnimationToRelease(string stateName)
    {
        if (animator == null || string.IsNullOrEmpty(stateName))
        {
            yield break;
        }

        float endTime = Time.time + MaxAnimationReleaseWait;
        while (!isDead && Time.time < endTime && animator.GetCurrentAnimatorStateInfo(0).IsName(stateName))
        {
            yield return null;
        }
    }

    /// <summary>
    /// The attack's trigger; the controllers name each attack state after its trigger.
    /// </summary>
    protected string GetAttackStateName(EnemyAttackSettings attack)
    {
        if (useDualAttackTriggers && attack != null && attack.kind == EnemyAttackKind.Close)
        {
            return attackCloseParameter;
        }

        if (useDualAttackTriggers && attack != null && attack.kind == EnemyAttackKind.Medium)
        {
            return attackMediumParameter;
        }

        return attackParameter;
    }

    protected Vector3 GetTargetAimPoint(Transform aimTarget)
    {
        return aimTarget.position + Vector3.up * TargetAimHeight;
    }

    /// <summary>
    /// Moves the spawn point forward along the shot so the projectile does not start inside the
    /// shooter's body.
    /// </summary>
    protected Vector3 GetSafeProjectileOrigin(Vector3 origin, Vector3 direction, EnemyAttackSettings attack)
    {
        Vector3 forward = direction.sqrMagnitude > 0.0001f ? direction.normalized : transform.forward;
        float offset = attack != null ? Mathf.Max(0f, attack.projectileSpawnForwardOffset) : 0f;
        return origin + forward * offset;
    }

    protected bool IsProjectileAttack(EnemyAttackSettings attack)
    {
        return attack != null && attack.useProjectile && attack.projectilePrefab != null;
    }

    /// <summary>
    /// Only walks; callers set the state, so the chest can walk home in its own state.
    /// </summary>
    protected void ReturnHome()
    {
        MoveTo(HomePosition, DestinationTolerance * 0.5f);
    }

    protected Transform FindPlayerTransform()
    {
        if (playerTransform == null)
        {
            PlayerHealth player = FindFirstObjectByType<PlayerHealth>();
            playerTransform = player != null ? player.transform : null;
        }

        return playerTransform;
    }

    /// <summary>
    /// Returns false when the animator lacks that trigger, so callers can fall back.
    /// </summary>
    protected bool SetTriggerIfExists(string triggerName)
    {
        if (!HasParameter(triggerName, AnimatorControllerParameterType.Trigger))
        {
            return false;
        }

        animator.SetTrigger(triggerName);
        return true;
    }

    protected float DistanceToTarget()
    {
        return target != null ? Vector3.Distance(transform.position, target.position) : float.PositiveInfinity;
    }

    /// <summary>
    /// Turns only around the vertical axis, so the body never tilts toward a lower or higher target.
    /// </summary>
    protected void FaceTarget()
    {
        if (target == null)
        {
            return;
        }

        Vector3 direction = target.position - transform.position;
        direction.y = 0f;
        if (direction.sqrMagnitude > 0.0001f)
        {
            transform.rotation = Quaternion.LookRotation(direction.normalized, Vector3.up);
        }
    }

    protected void ClearTarget()
    {
        target = null;
    }

    private void ResolveReferences()
    {
        if (animator == null)
        {
            animator = GetComponentInChildren<Animator>();
        }

        if (agent == null)
        {
            agent = GetComponent<NavMeshAgent>();
        }

        if (visibility == null)
        {
            visibility = GetComponent<EnemyVisibility>();
        }

        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }
    }

    /// <summary>
    /// Drops a target that died, vanished into stealth or left the leash, then looks for a new one.
    /// </summary>
    private void RefreshTarget()
    {
        if (target != null && !CanTrack(target, float.PositiveInfinity))
        {
            HandleTargetLostOrDead();
        }

        if (target == null)
        {
            Transform candidate = FindTargetCandidate();
            if (CanTrack(candidate, detectRadius))
            {
                target = candidate;
            }
        }
    }

    /// <summary>
    /// The leash is measured from home so the enemy does not re-acquire a target it just gave up on.
    /// </summary>
    private bool CanTrack(Transform candidate, float sightRange)
    {
        return IsTargetAlive(candidate)
            && Vector3.Distance(HomePosition, candidate.position) <= leashRadius
            && Vector3.Distance(transform.position, candidate.position) <= sightRange
            && (visibility == null || visibility.CanSee(transform, candidate, sightRange));
    }

    /// <summary>
    /// First usable slot in close, medium, far order, so the nearest attack wins when several reach.
    /// </summary>
    private EnemyAttackSettings ChooseAttack(float distance)
    {
        EnemyAttackSettings[] slots = { closeAttack, mediumAttack, farAttack };
        foreach (EnemyAttackSettings attack in slots)
        {
            if (attack == null || !attack.enabled || !attack.IsReady)
            {
                continue;
            }

            float reach = attack.range + (attack != farAttack ? closeCombatAcquireBuffer : 0f);
            if (distance <= reach)
            {
                return attack;
            }
        }

        return null;
    }

    /// <summary>
    /// The cooldown also starts here, so an overridden routine that never reaches the base ending
    /// still waits between attacks.
    /// </summary>
    private void StartAttack(EnemyAttackSettings attack)
    {
        activeAttack = attack;
        attack.StartCooldown();
        Coroutine routine = StartCoroutine(AttackRoutine(attack));

        // A routine that already gave up during its first step has cleared activeAttack.
        if (activeAttack == attack)
        {
            attackRoutine = routine;
        }
    }

    private void HandleDeath(DamageInfo damageInfo)
    {
        isDead = true;
        state = EnemyAIState.Dead;

        // Summons and introductions of bosses end too, not only the attack.
        StopAllCoroutines();
        activeAttack = null;
        attackDamageApplied = false;
        attackRoutine = null;
        StopAgent();
        SetMoving(false);
        if (agent != null)
        {
            agent.enabled = false;
        }

        SetBoolIfExists("IsDead", true);
        SetTriggerIfExists("Death");
        foreach (Collider bodyCollider in GetComponentsInChildren<Collider>())
        {
            bodyCollider.enabled = false;
        }
    }

    private Vector3 PickPatrolPoint()
    {
        Vector2 offset = Random.insideUnitCircle * patrolRadius;
        Vector3 point = HomePosition + new Vector3(offset.x, 0f, offset.y);
        return NavMesh.SamplePosition(point, out NavMeshHit hit, patrolRadius, NavMesh.AllAreas) ? hit.position : HomePosition;
    }

    /// <summary>
    /// The agent's stopping distance is set per move: the chase stops at stoppingDistance, waypoints
    /// are walked up to.
    /// </summary>
    private void MoveTo(Vector3 destination, float stopDistance)
    {
        if (!IsAgentReady())
        {
            return;
        }

        agent.stoppingDistance = stopDistance;
        agent.isStopped = false;
        agent.SetDestination(destination);
        SetMoving(true);
    }

    private bool IsAgentReady()
    {
        return agent != null && agent.enabled && agent.isOnNavMesh;
    }

    private void SetBoolIfExists(string parameterName, bool value)
    {
        if (HasParameter(parameterName, AnimatorControllerParameterType.Bool))
        {
            animator.SetBool(parameterName, value);
        }
    }

    private bool HasParameter(string parameterName, AnimatorControllerParameterType type)
    {
        if (animator == null || string.IsNullOrEmpty(parameterName))
        {
            return false;
        }

        foreach (AnimatorControllerParameter parameter in animator.parameters)
        {
            if (parameter.type == type && parameter.name == parameterName)
            {
                return true;
            }
        }

        return false;
    }
}
