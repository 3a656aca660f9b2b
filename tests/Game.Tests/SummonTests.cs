/*
 * Tests EnemySummoner profiles: how many enemies each request spawns, where they appear, their
 * rise phase, and the limits set by cooldown, use count and alive cap. Each summon carries
 * SummonedEnemyRuntime. While it appears, its AI, NavMeshAgent and collider are off and its visual
 * child is sunk below ground. When the rise ends they switch on and the summon faces the player,
 * unless it was killed or cleared during the rise.
 */
using UnityEngine;
using Xunit;

public class SummonTests : EnemyWorld
{
    private static SummonedEnemyRuntime[] Summons() => Object.FindObjectsByType<SummonedEnemyRuntime>(FindObjectsSortMode.None);

    /// <summary>
    /// The owner is inactive while the profiles array is assigned, so the summoner starts with its
    /// profiles already set.
    /// </summary>
    private static EnemySummoner Summoner(params EnemySummonProfile[] profiles)
    {
        GameObject owner = new GameObject("Summoner");
        owner.SetActive(false);
        Engine.Set(owner.AddComponent<EnemySummoner>(), "profiles", profiles);
        owner.SetActive(true);
        return owner.GetComponent<EnemySummoner>();
    }

    [Fact]
    public void TriggerSummonsTwoSkeletonsInTheRingThatRiseAndWakeFacingThePlayer()
    {
        PlayerHealth player = Hero(new Vector3(0f, 0f, 3f));
        EnemyHybridAI skeleton = Enemy<EnemyHybridAI>(Vector3.zero, prefab: true);
        // One request under this profile spawns 2 skeletons using the SkeletonRise style.
        EnemySummoner summoner = Summoner(Profile("default", skeleton.gameObject, 2, EnemySpawnStyle.SkeletonRise));
        EnemySummonProfileTrigger trigger = summoner.gameObject.AddComponent<EnemySummonProfileTrigger>();
        InspectorReset(trigger);

        trigger.RequestConfiguredProfile();
        Engine.Run(0.25f);
        SummonedEnemyRuntime[] summons = Summons();
        Assert.Equal(2, summons.Length);
        foreach (SummonedEnemyRuntime summon in summons)
        {
            // Summons land in a ring 2 to 3.1 units from the summoner, and never within 2 units of
            // the player at z = 3.
            Assert.InRange(Vector3.Distance(summon.transform.position, Vector3.zero), 2f, 3.1f);
            Assert.True(Vector3.Distance(summon.transform.position, player.transform.position) >= 2f);
            Assert.False(summon.GetComponent<EnemyHybridAI>().enabled);
            Assert.False(summon.GetComponent<UnityEngine.AI.NavMeshAgent>().enabled);
            Assert.False(summon.GetComponent<Collider>().enabled);
            // 0.25 s into the rise, the visual child is still sunk between 1.5 and 0.9 units below
            // the root.
            Assert.InRange(summon.transform.GetChild(0).localPosition.y, -1.5f, -0.9f);
        }

        Engine.Run(1f);
        foreach (SummonedEnemyRuntime summon in summons)
        {
            Vector3 toPlayer = player.transform.position - summon.transform.position;
            toPlayer.y = 0f;
            Assert.True(summon.GetComponent<EnemyHybridAI>().enabled);
            Assert.True(summon.GetComponent<UnityEngine.AI.NavMeshAgent>().enabled);
            Assert.True(summon.GetComponent<Collider>().enabled);
            Assert.Equal(0f, summon.transform.GetChild(0).localPosition.y, 3);
            // Facing is checked on the flattened direction to the player, and a dot above 0.99
            // means within about 8 degrees.
            Assert.True(Vector3.Dot(summon.transform.forward, toPlayer.normalized) > 0.99f);
        }
    }

    [Fact]
    public void RequestsStopAtCooldownUsesAndAliveCapUntilASummonDiesOrAllAreCleared()
    {
        EnemyHybridAI slime = Enemy<EnemyHybridAI>(Vector3.zero, prefab: true);
        EnemySummoner summoner = Summoner(Profile("default", slime.gameObject, 2, EnemySpawnStyle.SlimeScaleUp, maxUses: 3, cooldown: 5f, maxAlive: 3));

        // Profile ids are case-sensitive, so "Default" does not match "default".
        Assert.False(summoner.RequestProfile("Default"));
        Assert.True(summoner.RequestProfile("default"));
        // The 5 s cooldown refuses an immediate second request.
        Assert.False(summoner.RequestProfile("default"));
        Engine.Run(5.1f);
        Assert.True(summoner.RequestProfile("default"));
        Engine.Run(5.1f);
        // Two requests of 2 would make 4, but maxAlive 3 caps the summons at 3. The next request
        // is then refused by the cap, not by uses, since only 2 of 3 uses are spent.
        Assert.Equal(3, Summons().Length);
        Assert.False(summoner.RequestProfile("default"));

        SummonedEnemyRuntime dead = Summons()[0];
        dead.GetComponent<HealthComponent>().TakeDamage(100);
        // One summon died, leaving 2 alive, so the cap allows one more. The killed object still
        // exists, so the count becomes 2 + 1 + 1 = 4.
        Assert.True(summoner.RequestProfile("default"));
        Engine.Run(5.1f);
        Assert.Equal(4, Summons().Length);
        // The Step lets the clear's removals happen. Afterwards only the killed summon is still
        // found.
        summoner.ClearAllSummons();
        Engine.Step();
        Assert.Equal(new[] { dead }, Summons());
        // All 3 uses are spent and the cooldown has passed, so the use limit is what refuses this
        // request.
        Assert.False(summoner.RequestProfile("default"));
    }

    [Fact]
    public void SummonsKilledOrStoppedWhileTheyAppearStayOutOfTheFight()
    {
        PlayerHealth player = Hero(new Vector3(0f, 0f, 3f));
        EnemyHybridAI skeleton = Enemy<EnemyHybridAI>(Vector3.zero, prefab: true);
        EnemySummoner summoner = Summoner(Profile("default", skeleton.gameObject, 1, EnemySpawnStyle.SkeletonRise));
        // Clearing now stops summons in place instead of removing them.
        Engine.Set(summoner, "destroySummonsOnClear", false);

        Assert.True(summoner.RequestProfile("default"));
        Engine.Run(0.3f);
        SummonedEnemyRuntime killed = Summons()[0];
        Vector3 fallenAt = killed.transform.position;
        // Killed 0.3 s into its rise, the summon stays where it fell and never gets a target.
        // After the rise time has passed, the player is still unhurt.
        killed.GetComponent<HealthComponent>().TakeDamage(100);
        Engine.Run(1.5f);
        Assert.Equal(fallenAt, killed.transform.position);
        Assert.Null(Engine.Get<Transform>(killed.GetComponent<EnemyHybridAI>(), "target"));
        Assert.Equal(player.MaxHealth, player.CurrentHealth);

        Assert.True(summoner.RequestProfile("default"));
        Engine.Run(0.3f);
        // Summons() also returns the earlier killed summon, so the new one is found as the one
        // that is not it.
        SummonedEnemyRuntime stopped = System.Array.Find(Summons(), summon => summon != killed);
        summoner.ClearAllSummons();
        Engine.Run(1.5f);
        Assert.False(stopped.GetComponent<EnemyHybridAI>().enabled);
        Assert.False(stopped.GetComponent<UnityEngine.AI.NavMeshAgent>().enabled);
        // Cleared mid-rise, this summon stays inert: its AI, agent and collider are still off
        // after the rise would have ended.
        Assert.False(stopped.GetComponent<Collider>().enabled);
    }
}
