/*
 * Overrides Reset to give a melee ally two short-range attack slots, labeled Melee and Heavy
 * Attack, with the far slot disabled, all applied on top of the base defaults.
 */
using UnityEngine;

public sealed class RowanAllyAI : AlliedNpcAI
{
    protected override void Reset()
    {
        base.Reset();
        // Close and medium slots are both enabled, so dual attack triggers are switched on.
        useDualAttackTriggers = true;
        // A stopping distance of 1.25 sits inside both the close range of 1.35 and the medium
        // range of 2.0.
        stoppingDistance = 1.25f;

        closeAttack.enabled = true;
        closeAttack.label = "Melee";
        closeAttack.kind = EnemyAttackKind.Close;
        closeAttack.range = 1.35f;
        closeAttack.damage = 11;
        closeAttack.cooldown = 1.2f;
        closeAttack.damageDelay = 0.28f;
        closeAttack.useProjectile = false;

        mediumAttack.enabled = true;
        mediumAttack.label = "Heavy Attack";
        mediumAttack.kind = EnemyAttackKind.Medium;
        mediumAttack.range = 2.0f;
        mediumAttack.damage = 18;
        mediumAttack.cooldown = 2.6f;
        mediumAttack.damageDelay = 0.40f;
        mediumAttack.useProjectile = false;

        farAttack.enabled = false;
    }
}
