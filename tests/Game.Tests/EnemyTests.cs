/*
 * Shared builders assemble enemies, targets, projectiles and summon profiles the way the game's
 * prefabs and inspector hold them. The enemy tests use them to check chasing, melee timing, death,
 * stealth, ally targeting, fireball volleys, the chest's sleep cycle and a charged shot's blast.
 * Enemy builds its object inactive, adds health, a NavMesh agent, a collider and an Animator
 * child, then runs the AI's Reset defaults and the caller's setup before activating it, so the AI
 * wakes fully configured. WatchShots is how ranged tests observe projectiles: it records each
 * one's velocity on the first frame it is seen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>
/// Builders shared by the enemy, boss and summon tests.
/// </summary>
public abstract class EnemyWorld : TestWorld
{
    /// <summary>
    /// The player with its capsule raised to the body, as the scene holds it, so shots at chest
    /// height meet it.
    /// </summary>
    protected static PlayerHealth Hero(Vector3 position)
    {
        GameObject player = Player(position);
        player.GetComponent<CapsuleCollider>().center = Vector3.up;
        return player.GetComponent<PlayerHealth>();
    }

    /// <summary>
    /// An enemy as its prefab holds it: health, agent, body, an Animator with every parameter the
    /// AIs set on a "Visual" child, the AI with its Reset defaults; setup runs before it wakes.
    /// </summary>
    protected static T Enemy<T>(Vector3 position, Action<T> setup = null, int health = 50, CombatFaction faction = CombatFaction.Enemy, bool prefab = false) where T : EnemyHybridAI
    {
        GameObject body = prefab ? Engine.CreatePrefab(typeof(T).Name) : new GameObject(typeof(T).Name);
        // The body is kept inactive until the end so that health, faction and setup values are all
        // in place before any component's startup runs.
        body.SetActive(false);
        body.transform.position = position;
        HealthComponent healthComponent = body.AddComponent<HealthComponent>();
        Engine.Set(healthComponent, "maxHealth", health);
        Engine.Set(healthComponent, "faction", faction);
        body.AddComponent<NavMeshAgent>();
        // The capsule is centred one unit up, like the hero's, so attacks and shots at body height
        // meet it.
        body.AddComponent<CapsuleCollider>().center = Vector3.up;
        GameObject visual = prefab ? Engine.CreatePrefab("Visual", body.transform) : new GameObject("Visual");
        visual.transform.SetParent(body.transform, false);
        // There are three state parameters plus ten triggers. Unity warns when an Animator is
        // given a parameter its controller lacks, so the list covers every name the AIs set.
        List<(string, AnimatorControllerParameterType)> parameters = new List<(string, AnimatorControllerParameterType)>
        {
            ("IsMoving", AnimatorControllerParameterType.Bool),
            ("IsDead", AnimatorControllerParameterType.Bool),
            ("Speed", AnimatorControllerParameterType.Float)
        };
        foreach (string trigger in new[] { "Attack", "HeavyAttack", "Hit", "Death", "WakeUp", "Introduction", "Summon", "Cast", "Shoot", "ChargedShoot" })
        {
            parameters.Add((trigger, AnimatorControllerParameterType.Trigger));
        }

        visual.AddComponent<Animator>().runtimeAnimatorController = Controller(parameters.ToArray());
        T ai = body.AddComponent<T>();
        // Reset defaults come first and setup second, so a test's overrides, such as a projectile
        // prefab or a disabled attack, are not overwritten by the defaults.
        InspectorReset(ai);
        setup?.Invoke(ai);
        body.SetActive(true);
        return ai;
    }

    protected static GameObject Target(Vector3 position, CombatFaction faction, int health = 50)
    {
        GameObject target = new GameObject("Target");
        target.SetActive(false);
        target.transform.position = position;
        HealthComponent healthComponent = target.AddComponent<HealthComponent>();
        Engine.Set(healthComponent, "maxHealth", health);
        Engine.Set(healthComponent, "faction", faction);
        // A 0.4-radius sphere around the position is what attacks and blasts hit. The target has
        // no agent or AI, so it stays where it is placed.
        target.AddComponent<SphereCollider>().radius = 0.4f;
        target.SetActive(true);
        return target;
    }

    protected static T Projectile<T>(string name) where T : EnemyProjectile
    {
        // The projectile is made through CreatePrefab so copies can be instantiated from it.
        // Gravity is off, so a shot keeps a straight path along its launch velocity.
        GameObject shot = Engine.CreatePrefab(name);
        shot.AddComponent<Rigidbody>().useGravity = false;
        shot.AddComponent<SphereCollider>().radius = 0.2f;
        return shot.AddComponent<T>();
    }

    /// <summary>
    /// A profile of one entry of exactly count enemies; no limits unless given.
    /// </summary>
    protected static EnemySummonProfile Profile(string id, GameObject prefab, int count, EnemySpawnStyle style = EnemySpawnStyle.Default, int maxUses = 0, float cooldown = 0f, int maxAlive = 6)
    {
        // minCount equal to maxCount pins the entry to exactly count spawns. maxAlive still
        // defaults to 6 even when maxUses and cooldown are left at zero.
        EnemySummonEntry entry = new EnemySummonEntry();
        Engine.Set(entry, "prefab", prefab);
        Engine.Set(entry, "minCount", count);
        Engine.Set(entry, "maxCount", count);
        Engine.Set(entry, "spawnStyle", style);
        EnemySummonProfile profile = new EnemySummonProfile();
        Engine.Set(profile, "profileId", id);
        Engine.Set(profile, "entries", new[] { entry });
        Engine.Set(profile, "maxUses", maxUses);
        Engine.Set(profile, "cooldown", cooldown);
        Engine.Set(profile, "maxAliveSummons", maxAlive);
        return profile;
    }

    /// <summary>
    /// Reads an attack settings field by name, such as farAttack on BeholderAI.
    /// </summary>
    protected static EnemyAttackSettings Slot(EnemyHybridAI ai, string slot) => Engine.Get<EnemyAttackSettings>(ai, slot);

    /// <summary>
    /// Runs frames and keeps each projectile that appears with its launch velocity.
    /// </summary>
    protected static Dictionary<EnemyProjectile, Vector3> WatchShots(float seconds)
    {
        Dictionary<EnemyProjectile, Vector3> shots = new Dictionary<EnemyProjectile, Vector3>();
        // Time advances in 1/60 s frames, so 3 seconds means about 180 steps with a scan after
        // each one.
        for (float t = 0f; t < seconds; t += 1f / 60f)
        {
            Engine.Step();
            foreach (EnemyProjectile shot in UnityEngine.Object.FindObjectsByType<EnemyProjectile>(FindObjectsSortMode.None))
            {
                // TryAdd keeps only the first velocity seen for each projectile, which is its
                // launch velocity, and ignores later frames.
                shots.TryAdd(shot, shot.GetComponent<Rigidbody>().linearVelocity);
            }
        }

        return shots;
    }
}

public class EnemyTests : EnemyWorld
{
    [Fact]
    public void EnemyChasesHitsAfterItsDelayAndStopsOnceKilled()
    {
        // The enemy starts at the origin with the hero six units ahead. After 1.4 s it has passed
        // z = 4 without striking, and the 10 damage lands only in the following 0.3 s, so the hit
        // waits on a delay after the enemy reaches range.
        PlayerHealth player = Hero(new Vector3(0f, 0f, 6f));
        EnemyHybridAI enemy = Enemy<EnemyHybridAI>(Vector3.zero);

        Engine.Run(1.4f);
        Assert.True(enemy.transform.position.z > 4f);
        Assert.Equal(100, player.CurrentHealth);
        Engine.Run(0.3f);
        Assert.Equal(90, player.CurrentHealth);

        // 50 damage empties the default 50 health. The player then moves a unit away, and three
        // seconds later the body has not moved or struck again, and it shows IsDead.
        enemy.GetComponent<HealthComponent>().TakeDamage(50);
        Vector3 corpse = enemy.transform.position;
        player.transform.position = new Vector3(0f, 0f, 7f);
        Engine.Run(3f);
        Assert.Equal(corpse, enemy.transform.position);
        Assert.Equal(90, player.CurrentHealth);
        Assert.True(enemy.GetComponentInChildren<Animator>().GetBool("IsDead"));
    }

    [Fact]
    public void OrdinaryEnemyIgnoresAStealthedPlayerUntilStealthEnds()
    {
        PlayerHealth player = Hero(new Vector3(0f, 0f, 1f));
        // A tap of left shift puts the player into stealth. With an EnemyVisibility on it, the
        // enemy has no target for three seconds and deals damage only within the following five,
        // after the stealth has ended.
        Keyboard.current.leftShiftKey.Press();
        Engine.Step();
        Keyboard.current.leftShiftKey.Release();
        EnemyHybridAI enemy = Enemy<EnemyHybridAI>(Vector3.zero, ai => ai.gameObject.AddComponent<EnemyVisibility>());

        Engine.Run(3f);
        Assert.Null(Engine.Get<Transform>(enemy, "target"));
        Assert.Equal(100, player.CurrentHealth);
        Engine.Run(5f);
        Assert.True(player.CurrentHealth < 100);
    }

    [Fact]
    public void AllyKillsAnEnemyAndNeverHurtsThePlayerBesideIt()
    {
        // The player stands 0.8 units off the line between the ally and its 40-health foe, so a
        // swing that ignored faction would hit the player too. The ally itself is built on
        // CombatFaction.Player.
        PlayerHealth player = Hero(new Vector3(0.8f, 0f, 3f));
        HealthComponent foe = Target(new Vector3(0f, 0f, 5f), CombatFaction.Enemy, 40).GetComponent<HealthComponent>();
        Enemy<RowanAllyAI>(Vector3.zero, faction: CombatFaction.Player);

        Engine.Run(8f);
        Assert.True(foe.IsDead);
        Assert.Equal(100, player.CurrentHealth);
    }

    [Fact]
    public void BeholderVolleyFansThreeFireballsAroundTheAim()
    {
        // The fireball prefab is placed in the farAttack slot during setup, so the Beholder wakes
        // already armed.
        PlayerHealth player = Hero(new Vector3(0f, 0f, 7f));
        EnemyProjectile fireball = Projectile<EnemyProjectile>("Fireball");
        Enemy<BeholderAI>(Vector3.zero, ai => Slot(ai, "farAttack").projectilePrefab = fireball);

        List<float> yaws = new List<float>();
        foreach (Vector3 velocity in WatchShots(3f).Values)
        {
            // Yaw in degrees around the y axis: Atan2(x, z) is 0 straight along +z toward the hero
            // and positive toward +x.
            yaws.Add(Mathf.Atan2(velocity.x, velocity.z) * Mathf.Rad2Deg);
        }

        yaws.Sort();
        // Exactly three shots come in three seconds, at -10, 0 and +10 degrees within 1 degree,
        // leaving the hero at 88 health.
        Assert.Equal(3, yaws.Count);
        Assert.Equal(-10f, yaws[0], 1f);
        Assert.Equal(0f, yaws[1], 1f);
        Assert.Equal(10f, yaws[2], 1f);
        Assert.Equal(88, player.CurrentHealth);
    }

    [Fact]
    public void BeholderWithoutTheTripleShotFiresOneFireball()
    {
        Hero(new Vector3(0f, 0f, 7f));
        EnemyProjectile fireball = Projectile<EnemyProjectile>("Fireball");
        Enemy<BeholderAI>(Vector3.zero, ai =>
        {
            Slot(ai, "farAttack").projectilePrefab = fireball;
            // Turning useTripleFireballAttack off during setup, before the AI wakes, leaves one
            // projectile in two seconds.
            Engine.Set(ai, "useTripleFireballAttack", false);
        });

        Assert.Single(WatchShots(2f));
    }

    [Fact]
    public void ChestWakesNearThePlayerFightsAndSleepsAgainAfterItsDelay()
    {
        PlayerHealth player = Hero(new Vector3(0f, 0f, 5f));
        // The state is read by field name. At five units the chest stays Dormant and in place, and
        // at 2.5 units it sets WakeUp and hurts the player within 1.5 s.
        ChestMonsterAI chest = Enemy<ChestMonsterAI>(Vector3.zero, ai => ai.gameObject.AddComponent<EnemyVisibility>());
        Animator animator = chest.GetComponentInChildren<Animator>();

        Engine.Run(1f);
        Assert.Equal(Vector3.zero, chest.transform.position);
        Assert.Equal(EnemyAIState.Dormant, Engine.Get<EnemyAIState>(chest, "state"));

        player.transform.position = new Vector3(0f, 0f, 2.5f);
        Engine.Run(1.5f);
        Assert.True(animator.GetBool("WakeUp"));
        Assert.True(player.CurrentHealth < 100);

        // With the player 30 units away, the chest is back in AwakeIdle after 25 s. Only after 8 s
        // more does it go Dormant again, play Sleep, and end within 0.5 units of where it began.
        player.transform.position = new Vector3(0f, 0f, 30f);
        Engine.Run(25f);
        Assert.Equal(EnemyAIState.AwakeIdle, Engine.Get<EnemyAIState>(chest, "state"));
        Engine.Run(8f);
        Assert.Equal(EnemyAIState.Dormant, Engine.Get<EnemyAIState>(chest, "state"));
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Sleep"));
        Assert.True(chest.transform.position.magnitude <= 0.5f);
    }

    [Fact]
    public void ChargedShotExplodesOnAWallHurtingOnceOtherSidesInItsRadiusOnly()
    {
        // A default BoxCollider is a unit cube, so the wall centred at (0, 1, 3) stops a bolt
        // flying along +z from (0, 1, 0) at its near face, z = 2.5.
        new GameObject("Wall").AddComponent<BoxCollider>().transform.position = new Vector3(0f, 1f, 3f);
        PlayerHealth player = Hero(new Vector3(1.2f, 0f, 2.6f));
        // Near the impact, the player and a Player-side target take damage and the Enemy-side
        // target takes none, because it shares the bolt's faction. The Player target at x = 6 lies
        // outside the blast.
        HealthComponent kin = Target(new Vector3(-1f, 1f, 2.7f), CombatFaction.Enemy).GetComponent<HealthComponent>();
        GameObject ally = Target(new Vector3(0f, 1f, 4.3f), CombatFaction.Player);
        GameObject limb = new GameObject("Limb");
        limb.transform.SetParent(ally.transform, false);
        // The limb is a second collider on the ally. The ally losing 8 once, not twice, shows each
        // health component is damaged once however many of its colliders the blast overlaps.
        limb.AddComponent<SphereCollider>().radius = 0.3f;
        HealthComponent far = Target(new Vector3(6f, 1f, 3f), CombatFaction.Player).GetComponent<HealthComponent>();
        ChargedEnemyProjectile shot = UnityEngine.Object.Instantiate(Projectile<ChargedEnemyProjectile>("Charged Bolt"), new Vector3(0f, 1f, 0f), Quaternion.identity);
        shot.Initialize(new GameObject("Shooter").transform, CombatFaction.Enemy, Vector3.forward, 20, 10f);

        Engine.Run(1f);
        Assert.Equal(92, player.CurrentHealth);
        Assert.Equal(50, kin.CurrentHealth);
        Assert.Equal(42, ally.GetComponent<HealthComponent>().CurrentHealth);
        Assert.Equal(50, far.CurrentHealth);
        // Unity's overloaded == treats a destroyed object as null, so this checks that the bolt
        // destroyed itself after exploding.
        Assert.True(shot == null);
    }
}
