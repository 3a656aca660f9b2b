using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BossTests : EnemyWorld
{
    /// <summary>
    /// Measures between the two components' transform world positions, so it works for any pair of
    /// objects in the scene.
    /// </summary>
    private static float Distance(Component a, Component b) => Vector3.Distance(a.transform.position, b.transform.position);

    [Fact]
    public void HunterWaitsForAllowCombatThenItsOverlapMeleeHitsAndPlayerDeathStopsIt()
    {
        // The hero starts 9 units from the boss on +Z. The Introduction bool is expected to be set
        // on the animator as soon as the boss exists, before any frame runs.
        PlayerHealth player = Hero(new Vector3(0f, 0f, 9f));
        CursedHunterBossAI boss = Enemy<CursedHunterBossAI>(Vector3.zero, health: 200);
        Assert.True(boss.GetComponentInChildren<Animator>().GetBool("Introduction"));

        // Three seconds is enough for the intro to finish, but with no AllowCombat call the boss
        // must still be at the origin. Vector3 == allows a difference of up to 1e-5.
        Engine.Run(3f);
        Assert.True(boss.IntroductionFinished);
        Assert.Equal(Vector3.zero, boss.transform.position);

        boss.AllowCombat();
        // Steps one frame at a time and stops at the first frame where health leaves 100. The
        // assert therefore sees exactly one hit of 14 (100 − 14 = 86). The 600-frame cap keeps a
        // boss that never attacks from looping forever.
        for (int frame = 0; frame < 600 && player.CurrentHealth == 100; frame++)
        {
            Engine.Step();
        }

        // Beyond the plain reach of the close attack (2.5 + 0.75): only the overlap sphere lands it.
        Assert.Equal(86, player.CurrentHealth);
        Assert.True(Distance(boss, player) > 3.25f);

        // Damage of 1000 kills the player from any health. After that, two seconds with no
        // movement show that the boss has stopped acting.
        player.TakeDamage(1000);
        Vector3 standing = boss.transform.position;
        Engine.Run(2f);
        Assert.Equal(standing, boss.transform.position);
    }

    [Fact]
    public void HunterSummonsAfterItsAttackOncePerSummonOnlyAfterItsCooldownAndIgnoresHitsMeanwhile()
    {
        // The hero starts at 3 units, close enough for the close attack to land 0.5 seconds after
        // combat is allowed.
        PlayerHealth player = Hero(new Vector3(0f, 0f, 3f));
        GameObject minion = Engine.CreatePrefab("Minion");
        // The relay is created inside the setup callback and captured here so that the test can
        // fire the summon animation event by hand.
        CharacterAnimationEventRelay relay = null;
        CursedHunterBossAI boss = Enemy<CursedHunterBossAI>(Vector3.zero, ai =>
        {
            Engine.Set(ai.gameObject.AddComponent<EnemySummoner>(), "profiles", new[] { Profile("default", minion, 1) });
            relay = ai.GetComponentInChildren<Animator>(true).gameObject.AddComponent<CharacterAnimationEventRelay>();
        }, health: 200);
        Animator animator = boss.GetComponentInChildren<Animator>();
        // After the 1.5-second intro, combat is allowed. The first 0.5 seconds bring one hit and
        // no summon. The next 0.5 seconds start the summon and set the Summon bool.
        Engine.Run(1.5f);
        boss.AllowCombat();

        Engine.Run(0.5f);
        Assert.Equal(86, player.CurrentHealth);
        Assert.False(boss.IsSummoning);
        Engine.Run(0.5f);
        Assert.True(boss.IsSummoning);
        Assert.True(animator.GetBool("Summon"));
        // Damage taken while summoning must not set the Hit parameter.
        boss.GetComponent<HealthComponent>().TakeDamage(5);
        Assert.False(animator.GetBool("Hit"));
        // Fires the spawn event as the animation would. The loop below then passes ten seconds and
        // heals the player each second so that the hero survives.
        relay.SpawnSummons();
        for (int second = 0; second < 10; second++)
        {
            Engine.Run(1f);
            player.Heal(100);
        }

        // Ten seconds after the first summon there is still one minion, so the cooldown has not
        // run out. After five seconds more there are two, and no further relay call is made.
        Assert.Single(Object.FindObjectsByType<SummonedEnemyRuntime>(FindObjectsSortMode.None));
        Engine.Run(5f);
        Assert.Equal(2, Object.FindObjectsByType<SummonedEnemyRuntime>(FindObjectsSortMode.None).Length);
    }

    [Fact]
    public void HunterSwitchedOffMidSummonFightsAgainOnceBackAndAllowed()
    {
        PlayerHealth player = Hero(new Vector3(0f, 0f, 3f));
        CursedHunterBossAI boss = Enemy<CursedHunterBossAI>(Vector3.zero, health: 200);
        Engine.Run(1.5f);
        boss.AllowCombat();
        // One second after AllowCombat the boss is already in its summon, as in the previous test.
        Engine.Run(1f);
        Assert.True(boss.IsSummoning);

        // Switches the boss off and on while it summons. The player is healed to 100 so that the
        // 86 below counts one new hit.
        boss.gameObject.SetActive(false);
        boss.gameObject.SetActive(true);
        player.Heal(100);
        // Repeats the startup: 1.5 seconds, then AllowCombat. After one more second the boss must
        // be fighting again, not stuck in the old summon, and must have landed exactly one hit.
        Engine.Run(1.5f);
        boss.AllowCombat();
        Engine.Run(1f);
        Assert.False(boss.IsSummoning);
        Assert.Equal(86, player.CurrentHealth);
    }

    [Fact]
    public void WitchKeepsHerDistanceAndCastsFireballs()
    {
        PlayerHealth player = Hero(new Vector3(0f, 0f, 10f));
        EnemyProjectile fireball = Projectile<EnemyProjectile>("Fireball");
        // The fireball prefab goes into the farAttack slot before the witch runs.
        CorruptedWitchBossAI witch = Enemy<CorruptedWitchBossAI>(Vector3.zero, ai => Slot(ai, "farAttack").projectilePrefab = fireball);
        Engine.Run(1.5f);
        witch.AllowCombat();

        // Starting 10 units away, within eight seconds the witch must both hit the player and
        // settle at 6 ± 0.6 units from them.
        Engine.Run(8f);
        Assert.True(player.CurrentHealth < 100);
        Assert.InRange(Distance(witch, player), 5.4f, 6.6f);

        // Placing the player 2 units from the witch checks that she retreats back into the same
        // band within four seconds.
        player.transform.position = witch.transform.position + new Vector3(0f, 0f, 2f);
        Engine.Run(4f);
        Assert.InRange(Distance(witch, player), 5.4f, 6.6f);
    }

    [Fact]
    public void ShadowShootsOnlyWhileCombatIsAllowed()
    {
        Hero(new Vector3(0f, 0f, 8f));
        EnemyProjectile bolt = Projectile<EnemyProjectile>("Bolt");
        ChargedEnemyProjectile charged = Projectile<ChargedEnemyProjectile>("Charged Bolt");
        PlayerShadowBossAI shadow = Enemy<PlayerShadowBossAI>(Vector3.zero, ai =>
        {
            Slot(ai, "closeAttack").projectilePrefab = bolt;
            // The plain bolt goes to closeAttack and the charged bolt to mediumAttack, so shots
            // from either slot are seen.
            Slot(ai, "mediumAttack").projectilePrefab = charged;
        });

        // Three seconds with no shots before AllowCombat, and at least one shot in four seconds
        // after it.
        Assert.Empty(WatchShots(3f));
        shadow.AllowCombat();
        Assert.NotEmpty(WatchShots(4f));
        // After DisableCombat the test waits one second before watching again. The next four
        // seconds must then show no shots.
        shadow.DisableCombat();
        Engine.Run(1f);
        Assert.Empty(WatchShots(4f));
    }

    [Fact]
    public void BossBarBuildsItsPanelAndFollowsTheBossUntilHidden()
    {
        // Only a canvas is created. The bar places its panel under it, and the test finds that
        // panel as the canvas's first child.
        Canvas canvas = new GameObject("HUD Canvas").AddComponent<Canvas>();
        BossEncounterPresentation bar = new GameObject("Boss Bar").AddComponent<BossEncounterPresentation>();
        HealthComponent boss = Target(Vector3.zero, CombatFaction.Enemy, 200).GetComponent<HealthComponent>();

        bar.ShowBoss("Hunter", boss);
        Transform panel = canvas.transform.GetChild(0);
        TMP_Text[] texts = panel.GetComponentsInChildren<TMP_Text>();
        Slider slider = panel.GetComponentInChildren<Slider>();
        Assert.True(panel.gameObject.activeSelf);
        // The first text holds the boss name and the second holds current/max health. The slider
        // starts full at 1.
        Assert.Equal("Hunter", texts[0].text);
        Assert.Equal("200/200", texts[1].text);
        Assert.Equal(1f, slider.value);

        // 50 damage leaves 150 of 200. The bar updates the text to "150/200" and the slider to 150
        // / 200 = 0.75, compared to three decimals.
        boss.TakeDamage(50);
        Assert.Equal("150/200", texts[1].text);
        Assert.Equal(0.75f, slider.value, 3);

        // After HideBoss, another 50 damage brings the boss to 100, yet the text keeps "150/200".
        // The bar no longer follows the boss once it is hidden.
        bar.HideBoss();
        boss.TakeDamage(50);
        Assert.False(panel.gameObject.activeSelf);
        Assert.Equal("150/200", texts[1].text);
    }
}
