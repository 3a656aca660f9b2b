/*
 * Replaces the far attack of the hybrid enemy AI with a volley of three fireballs aimed left of,
 * straight at and right of the target. Any other attack runs the inherited routine, as does the
 * far attack when the volley is switched off or is not a projectile attack. Each step turns the
 * body by its yaw offset, plays sound and animation, waits the damage delay, turns again and
 * spawns a projectile whose direction is rotated by the same offset. After the third shot and a
 * recovery pause, the shared attack fields are cleared and control returns to chase or idle.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Extende EnemyHybridAI e adiciona uma sequencia de tres bolas de fogo no ataque longo.
/// </summary>
public class BeholderAI : EnemyHybridAI
{
    [Header("Beholder Fireball Sequence")]
    [SerializeField] private bool useTripleFireballAttack = true;
    [SerializeField] private float fireballSideAngle = 10f;
    [SerializeField] private float fireballRecoveryDelay = 0.35f;

    // Inspector defaults for the Beholder.
    protected override void Reset()
    {
        // Base defaults run first so the values below overwrite them.
        base.Reset();
        patrolRadius = 10f;
        detectRadius = 12f;
        leashRadius = 16f;
        stoppingDistance = 4f;
        canPatrol = true;
        canReposition = true;
        useDualAttackTriggers = true;
        if (visibility != null)
        {
            visibility.StealthCategory = EnemyStealthCategory.Ordinary;
        }

        // Ataque medio: lento. Ataque longo: fireball.
        closeAttack.enabled = false;
        mediumAttack.enabled = true;
        mediumAttack.kind = EnemyAttackKind.Medium;
        mediumAttack.range = 2.4f;
        mediumAttack.damage = 12;
        mediumAttack.cooldown = 1.8f;
        mediumAttack.damageDelay = 0.5f;
        mediumAttack.duration = 1.1f;
        mediumAttack.useProjectile = false;

        farAttack.enabled = true;
        farAttack.label = "Fireball";
        farAttack.kind = EnemyAttackKind.Far;
        farAttack.range = 10f;
        farAttack.damage = 12;
        farAttack.cooldown = 2.5f;
        farAttack.damageDelay = 0.5f;
        farAttack.duration = 1.0f;
        farAttack.useProjectile = true;
        // The volley spawns its own single projectile per step, so this count and spread only
        // apply when the inherited routine fires the far attack.
        farAttack.projectileCount = 1;
        farAttack.projectileSpreadAngle = 0f;
        farAttack.projectileSpawnForwardOffset = 0.45f;
    }

    // Fireball sequence: three projectiles with small left/center/right angles.
    protected override IEnumerator AttackRoutine(EnemyAttackSettings attack)
    {
        if (!useTripleFireballAttack || attack != farAttack || !IsProjectileAttack(attack))
        {
            yield return base.AttackRoutine(attack);
            yield break;
        }

        state = EnemyAIState.Attack;
        attackDamageApplied = false;
        StopAgent();
        SetMoving(false);

        // With the default 10 degrees the offsets are -10, 0 and 10, fired left, centre, right in
        // that order.
        float[] yawOffsets = new float[] { -fireballSideAngle, 0f, fireballSideAngle };
        for (int i = 0; i < yawOffsets.Length; i++)
        {
            if (isDead || target == null || !IsTargetAlive(target))
            {
                HandleTargetLostOrDead();
                yield break;
            }

            FaceFireballDirection(yawOffsets[i]);
            PlayRandomOneShot(attackSounds);
            PlayAttackAnimation(attack);

            yield return WaitDuringAttack(Mathf.Max(0f, attack.damageDelay), false);
            // Re-checked after the wind-up because the target can die or vanish while waiting;
            // leaving here skips the spawn and the recovery pause.
            if (target == null || !IsTargetAlive(target))
            {
                HandleTargetLostOrDead();
                yield break;
            }

            // Facing is refreshed because the target may have moved during the damage delay.
            FaceFireballDirection(yawOffsets[i]);
            SpawnFireballWithYawOffset(attack, yawOffsets[i]);

            // With the defaults, a duration of 1.0 minus a delay of 0.5 leaves 0.5 seconds after
            // each spawn; a delay longer than the duration clamps this to zero.
            float remainingTime = Mathf.Max(0f, attack.duration - attack.damageDelay);
            yield return WaitDuringAttack(remainingTime, false);
            yield return WaitForAttackAnimationToRelease(GetAttackStateName(attack));
        }

        if (fireballRecoveryDelay > 0f)
        {
            yield return WaitDuringAttack(fireballRecoveryDelay, false);
        }

        // Clears the attack fields and routine handle used during the volley, then picks Chase if
        // a target remains or Idle otherwise; a dead enemy keeps its state.
        activeAttack = null;
        attackDamageApplied = false;
        attackRoutine = null;

        if (!isDead)
        {
            state = target != null ? EnemyAIState.Chase : EnemyAIState.Idle;
        }
    }

    private void FaceFireballDirection(float yawOffset)
    {
        if (target == null || !IsTargetAlive(target))
        {
            return;
        }

        // Flattened so the body only yaws; a target within 0.01 m horizontally (squared length
        // 0.0001) leaves the rotation unchanged.
        Vector3 direction = GetTargetAimPoint(target) - transform.position;
        direction.y = 0f;
        if (direction.sqrMagnitude <= 0.0001f)
        {
            return;
        }

        Quaternion baseRotation = Quaternion.LookRotation(direction.normalized, Vector3.up);
        // The offset is applied after the look rotation, so it turns relative to the facing: +10
        // turns 10 degrees to the body's right.
        transform.rotation = baseRotation * Quaternion.Euler(0f, yawOffset, 0f);
    }

    private bool SpawnFireballWithYawOffset(EnemyAttackSettings attack, float yawOffset)
    {
        if (attack == null || attack.projectilePrefab == null || target == null || !IsTargetAlive(target))
        {
            return false;
        }

        Transform spawnTransform = projectileSpawnPoint != null ? projectileSpawnPoint : transform;
        // Without a spawn point the origin is raised by the aim height and pushed 0.4 m forward.
        Vector3 origin = projectileSpawnPoint != null
            ? projectileSpawnPoint.position
            : transform.position + Vector3.up * TargetAimHeight + transform.forward * 0.4f;

        // Unlike the facing, this keeps its vertical part, so the fireball heads up or down toward
        // the aim point before the yaw offset rotates it about world up.
        Vector3 baseDirection = GetTargetAimPoint(target) - origin;
        Vector3 launchDirection = baseDirection.sqrMagnitude > 0.0001f ? baseDirection.normalized : spawnTransform.forward;
        launchDirection = Quaternion.AngleAxis(yawOffset, Vector3.up) * launchDirection;
        launchDirection = launchDirection.sqrMagnitude > 0.0001f ? launchDirection.normalized : transform.forward;
        origin = GetSafeProjectileOrigin(origin, launchDirection, attack);

        PlayRandomOneShot(shootSounds);

        Quaternion spawnRotation = Quaternion.LookRotation(launchDirection, Vector3.up) * Quaternion.Euler(attack.projectileRotationOffsetEuler);
        EnemyProjectile projectile = Instantiate(attack.projectilePrefab, origin, spawnRotation);
        projectile.Initialize(transform, CombatFaction.Enemy, launchDirection, attack.damage, attack.projectileSpeed);
        return true;
    }
}
