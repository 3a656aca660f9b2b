/*
 * Gives a melee-only ally its Reset defaults: one close attack labeled Melee, with the medium and
 * far slots disabled.
 */
using UnityEngine;

public sealed class SirEdricAllyAI : AlliedNpcAI
{
    protected override void Reset()
    {
        base.Reset();
        useDualAttackTriggers = false;
        stoppingDistance = 1.35f;

        closeAttack.enabled = true;
        closeAttack.label = "Melee";
        closeAttack.kind = EnemyAttackKind.Close;
        // The 1.45 range exceeds the 1.35 stopping distance.
        closeAttack.range = 1.45f;
        closeAttack.damage = 12;
        closeAttack.cooldown = 1.35f;
        closeAttack.damageDelay = 0.30f;
        closeAttack.useProjectile = false;

        mediumAttack.enabled = false;
        farAttack.enabled = false;
    }
}
