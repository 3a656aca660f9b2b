/*
 * Sets the editor defaults for a ranged-only ally by overriding Reset and adjusting the attack
 * slots inherited from AlliedNpcAI.
 */
using UnityEngine;

public sealed class EliaraAllyAI : AlliedNpcAI
{
    protected override void Reset()
    {
        // Base defaults run first, so the values below overwrite them.
        base.Reset();
        canReposition = true;
        useDualAttackTriggers = false;
        attackParameter = "Cast";
        // A 5.5 stopping distance sits well inside the far attack's 10 range.
        stoppingDistance = 5.5f;

        closeAttack.enabled = false;
        mediumAttack.enabled = false;
        farAttack.enabled = true;
        farAttack.label = "Fireball";
        farAttack.kind = EnemyAttackKind.Far;
        farAttack.range = 10f;
        farAttack.damage = 10;
        farAttack.cooldown = 2.1f;
        farAttack.damageDelay = 0.58f;
        farAttack.duration = 1f;
        farAttack.useProjectile = true;
        farAttack.projectileCount = 1;
        farAttack.projectileSpreadAngle = 0f;
        farAttack.projectileSpawnForwardOffset = 0.65f;
        farAttack.projectileSpeed = 13f;
    }
}
