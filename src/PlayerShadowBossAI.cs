/// <summary>
/// The final boss: a dark copy of the player that fights with the player's crossbow. The battle
/// sequence holds it with DisableCombat and releases it with AllowCombat.
/// </summary>
public sealed class PlayerShadowBossAI : ConsequenceBossAI
{
    /// <summary>
    /// Crossbow presets named after the shadow animator's triggers: a quick "Shoot" and a slower,
    /// harder "ChargedShoot" (give that slot a ChargedEnemyProjectile prefab).
    /// </summary>
    protected override void Reset()
    {
        base.Reset();
        // Appears during the battle sequence, which releases it after its introduction.
        startWithIntroduction = true;
        waitForExternalCombatStart = true;

        // Keeps shooting distance like the player does, stepping back when rushed.
        canPatrol = false;
        canReposition = true;
        detectRadius = 16f;
        leashRadius = 30f;
        stoppingDistance = 6f;

        useDualAttackTriggers = true;
        attackCloseParameter = "Shoot";
        attackMediumParameter = "ChargedShoot";

        closeAttack.enabled = true;
        closeAttack.label = "Shoot";
        closeAttack.kind = EnemyAttackKind.Close;
        closeAttack.range = 10f;
        closeAttack.damage = 10;
        closeAttack.cooldown = 1.2f;
        closeAttack.damageDelay = 0.35f;
        closeAttack.duration = 0.8f;
        closeAttack.useProjectile = true;
        closeAttack.projectileCount = 1;
        closeAttack.projectileSpreadAngle = 0f;
        closeAttack.projectileSpawnForwardOffset = 0.6f;
        closeAttack.projectileSpeed = 18f;

        // Fired while the quick shot cools down; the longer wind-up is the player's cue to dodge.
        mediumAttack.enabled = true;
        mediumAttack.label = "Charged Shoot";
        mediumAttack.kind = EnemyAttackKind.Medium;
        mediumAttack.range = 12f;
        mediumAttack.damage = 18;
        mediumAttack.cooldown = 4f;
        mediumAttack.damageDelay = 0.8f;
        mediumAttack.duration = 1.3f;
        mediumAttack.useProjectile = true;
        mediumAttack.projectileCount = 1;
        mediumAttack.projectileSpreadAngle = 0f;
        mediumAttack.projectileSpawnForwardOffset = 0.6f;
        mediumAttack.projectileSpeed = 14f;

        farAttack.enabled = false;
    }
}
