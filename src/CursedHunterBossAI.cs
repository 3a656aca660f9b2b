// CursedHunterBossAI.cs
public sealed class CursedHunterBossAI : ConsequenceBossAI
{
    protected override void ConfigureBossCombatProfile()
    {
        // These trigger names must match parameters in the hunter's Animator; a mismatch leaves
        // that attack without an animation.
        attackCloseParameter = "Attack";
        attackMediumParameter = "HeavyAttack";
        // The arguments repeat the values in Reset below: close range 2.5, medium range 3.8,
        // stopping distance 2, range buffer 0.75, acquire buffer 1.4, hit radius 2, and hit offset
        // 1.7. If one side is edited without the other, inspector defaults and runtime values
        // drift apart.
        ApplyLargeMeleeBossRanges(2.5f, 3.8f, 2f, 0.75f, 1.4f, 2f, 1.7f);
    }

    // Boss1
    protected override void Reset()
    {
        base.Reset();
        //boss has intro and gets triggered
        startWithIntroduction      = true;
        waitForExternalCombatStart = true;

        // Cursed Hunter behaves like melee: stands his ground, doesn't wander,
        // doesn't retreat. Just waits at his spawn until the player is within
        // detectRadius, then closes in to melee.
        canPatrol                  = false;
        canReposition              = false;

        // Boss has separate combat trigger for each animation 
        useDualAttackTriggers      = true;

        // Wide detection: tuned so the hunter "notices" the player a few meters
        // ahead of where they'd actually reach him. Visually defensible, since
        // he's a strong, experienced hunter, but practically means you can't
        // sneak past him by walking quickly.
        detectRadius               = 11f;
        // The leash at 18 is 7 units past detection at 11, so a chase that starts at the edge of
        // detection does not break off at once.
        leashRadius                = 18f;
        stoppingDistance           = 2f;        // hunter fights up close

        // Squeeze tolerance: how much extra room he's willing to sit in before
        // TOO_CLOSE retreat kicks in.
        attackRangeBuffer          = 0.75f;

        attackCloseParameter       = "Attack";
        attackMediumParameter      = "HeavyAttack";

        // Acquire buffer for re-engaging an attack after a wind-up/commit.
        closeCombatAcquireBuffer   = 1.4f;

        // Hit detection for the boss melee hit-window.
        // Hunter has a wider swing reach, he has bigger animations and longer claymores.
        bossMeleeHitRadius         = 2.0f;
        // The hit sphere is centred 1.7 ahead with radius 2, so it reaches about 3.7 forward,
        // close to the heavy attack's 3.8 range.
        bossMeleeHitForwardOffset  = 1.7f;

        closeAttack.enabled          = true;
        closeAttack.label            = "Melee Attack";
        closeAttack.kind             = EnemyAttackKind.Close;
        closeAttack.range            = 2.5f;
        closeAttack.damage           = 14;
        closeAttack.cooldown         = 1.35f;
        closeAttack.damageDelay      = 0.28f;
        closeAttack.useProjectile    = false;

        mediumAttack.enabled         = true;
        mediumAttack.label           = "Heavy Attack";
        mediumAttack.kind            = EnemyAttackKind.Medium;
        // At 3.8 the heavy strike outranges the 2.5 normal strike, so the heavy strike also covers
        // players standing just outside normal reach.
        mediumAttack.range           = 3.8f;
        mediumAttack.damage          = 22;   // bigger damage
        mediumAttack.cooldown        = 2.8f;
        mediumAttack.damageDelay     = 0.42f;
        // The heavy strike lands 0.42s in, against 0.28s for the normal strike, which gives the
        // player a longer tell before the bigger 22 damage.
        mediumAttack.useProjectile   = false;

        // Far attack kept off for this boss. He's a melee predator, not a caster.
        farAttack.enabled            = false;
    }
}
