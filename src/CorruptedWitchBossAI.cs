// CorruptedWitchBossAI.cs
using UnityEngine;

/// <summary>
/// Boss2. Ranged caster that retreats from the player and fires fireballs.
/// Overrides Reset() for wizard defaults.
/// </summary>
public sealed class CorruptedWitchBossAI : ConsequenceBossAI
{
    // Boss is dormant at scene start, gets externally triggered to begin combat,
    // then plays an intro animation (if assigned) before engaging the player. This
    // gives the player a moment to take in the encounter rather than being attacked
    // the instant they enter the trigger zone.

    // Defaults applied when the script is added or via the Reset context menu.
    // Overridden to a passive ranged caster: dormant, fireball only, retreats
    // when the player gets close, nothing else.
    protected override void Reset()
    {
        // Base defaults run first, so only the fields set below differ from the shared boss
        // profile; anything not assigned here keeps the base value.
        base.Reset();

        // Subclass is dormant and intro-gated.
        startWithIntroduction    = true;
        waitForExternalCombatStart = true;

        // Subclass behavior: caster, doesn't wander.
        canPatrol                = false;
        canReposition            = true;   // CHARGE = back away from player

        // Subclass triggers
        useDualAttackTriggers    = false;  //single trigger for this boss

        attackParameter          = "Cast";

        // Subclass range and move settings.
        detectRadius             = 13f;
        leashRadius              = 18f;
        // Stopping at 6 keeps the witch inside her 11 fireball range, leaving 5 units of margin
        // before the player falls out of reach.
        stoppingDistance         = 6f;     // wide preferred distance from player

        // Melee slots all disabled, this boss uses ranged attacks only.
        closeAttack.enabled  = false;
        // Both melee slots are switched off, so the far slot is the only attack she can choose.
        mediumAttack.enabled = false;

        // Far slot is the fireball. Inspector can tweak damage / cooldown / range.
        farAttack.enabled    = true;
        farAttack.label      = "Fireball";
        farAttack.kind       = EnemyAttackKind.Far;
        farAttack.range      = 11f;
        farAttack.damage     = 14;
        farAttack.cooldown   = 2.4f;
        farAttack.damageDelay = 0.58f;
        farAttack.duration    = 1.10f;
        // Damage lands 0.58s into a 1.10s cast, so the fireball spawns about halfway through the
        // animation.
        farAttack.useProjectile             = true;
        farAttack.projectileCount           = 1;
        // With a single projectile the spread angle has nothing to fan out; it is zeroed so that
        // raising the count starts from a straight volley.
        farAttack.projectileSpreadAngle     = 0f;
        // Spawning 0.75 ahead of the boss keeps the fireball from starting inside her own body.
        farAttack.projectileSpawnForwardOffset = 0.75f;   // visible clear in front
        farAttack.projectileSpeed          = 12f;  // slower than default, easier to react to

    }
}
