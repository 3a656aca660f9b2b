using UnityEngine;

/// <summary>
/// Bau-monstro: estado dormente com WakeUp, combate com ataque 01 e ataque 02.
/// No modo dormente o NavMeshAgent/root motion fica desligado, mas o Animator continua ativo.
/// O Animator deve ter uma transicao AnyState -> WakeUp com Trigger em "WakeUp".
/// </summary>
public class ChestMonsterAI : EnemyHybridAI
{
    [Header("Chest Mode")]
    [SerializeField] private float wakeDistance = 3f;
    [SerializeField] private float returnToChestDelay = 30f;
    [SerializeField] private string wakeUpTriggerName = "WakeUp";
    /// <summary>
    /// With this empty, going back to sleep plays closedStateName directly instead of firing a
    /// trigger.
    /// </summary>
    [SerializeField] private string returnToSleepTriggerName = "";
    [SerializeField] private string closedStateName = "Sleep";

    private bool isAwake;

    // Inspector defaults for the ChestMonster.
    protected override void Reset()
    {
        base.Reset();
        canPatrol = false;
        canReposition = false;
        // Threshold logico agora: fica atento a partir de 7 m e persegue ate 10 m.
        detectRadius = 7f;
        leashRadius = 10f;
        stoppingDistance = 1f;
        useDualAttackTriggers = true;
        if (visibility != null)
        {
            visibility.StealthCategory = EnemyStealthCategory.Ordinary;
        }

        // Ataques curtos, dentro do corpo-a-corpo padrao.
        closeAttack.enabled = true;
        closeAttack.label = "Attack 01";
        closeAttack.kind = EnemyAttackKind.Close;
        closeAttack.range = 1f;
        closeAttack.damage = 12;
        closeAttack.cooldown = 1.5f;

        mediumAttack.enabled = true;
        mediumAttack.label = "Attack 02";
        mediumAttack.kind = EnemyAttackKind.Medium;
        mediumAttack.range = 2f;
        mediumAttack.damage = 14;
        mediumAttack.cooldown = 1.8f;

        farAttack.enabled = false;
    }

    // Starts dormant until the player gets close enough.
    protected override void Awake()
    {
        base.Awake();
        isAwake = false;
        // Awake here means active: TickAI stays in TickDormant until the player is close and
        // visible.
        state = EnemyAIState.Dormant;
    }

    protected override void TickAI()
    {
        if (!isAwake)
        {
            TickDormant();
            return;
        }

        base.TickAI();
    }

    // Return to the chest after a grace period without seeing the player.
    protected override void TickNoTarget()
    {
        if (!isAwake)
        {
            TickDormant();
            return;
        }

        // Stays awake and idle for returnToChestDelay seconds after losing the target, then walks
        // home.
        if (Time.time < lostTargetTime + returnToChestDelay)
        {
            IdleAwake();
            return;
        }

        state = EnemyAIState.ReturnToChestMode;
        // Goes dormant only once within DestinationTolerance of HomePosition.
        if (Vector3.Distance(transform.position, HomePosition) > DestinationTolerance)
        {
            ReturnHome();
            return;
        }

        EnterDormantMode();
    }

    private void TickDormant()
    {
        state = EnemyAIState.Dormant;
        StopAgent();
        SetMoving(false);

        Transform player = FindPlayerCandidate();
        if (player == null || !IsTargetAlive(player))
        {
            return;
        }

        // Waking needs the player within wakeDistance; with no visibility component, any living
        // player wakes the chest at any range.
        if (visibility != null && !visibility.CanSee(transform, player, wakeDistance))
        {
            return;
        }

        target = player;
        WakeUp();
    }

    private Transform FindPlayerCandidate()
    {
        return FindPlayerTransform();
    }

    private void WakeUp()
    {
        isAwake = true;
        state = EnemyAIState.AwakeIdle;
        // Starting the lost-target timer now gives a full grace period even if the target is lost
        // at once.
        lostTargetTime = Time.time;
        SetTriggerIfExists(wakeUpTriggerName);
    }

    private void IdleAwake()
    {
        state = EnemyAIState.AwakeIdle;
        StopAgent();
        SetMoving(false);
    }

    private void EnterDormantMode()
    {
        isAwake = false;
        target = null;
        state = EnemyAIState.Dormant;
        StopAgent();
        SetMoving(false);

        // Falls back to playing the closed state on layer 0 from its start when the sleep trigger
        // is missing.
        if (!SetTriggerIfExists(returnToSleepTriggerName) && animator != null && !string.IsNullOrWhiteSpace(closedStateName))
        {
            animator.Play(closedStateName, 0, 0f);
        }
    }
}
