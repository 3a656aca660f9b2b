using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Base of every test: a clean engine world, the console kept for assertions, and a script
/// exception (which the engine logs rather than throws) failing the test.
/// </summary>
public abstract class TestWorld : IDisposable
{
    protected readonly List<string> Logs = new List<string>();

    protected TestWorld()
    {
        Engine.Reset();
        // The game's own static hand-off outlives scenes, so it would outlive a test too.
        SceneTransitionData.Clear();
        // Patrols and spawn rings roll dice: one seed keeps a failure repeatable.
        UnityEngine.Random.InitState(1);
        Application.logMessageReceived += (message, stackTrace, type) => Logs.Add(type + ": " + message);
    }

    public void Dispose()
    {
        Assert.DoesNotContain(Logs, line => line.StartsWith("Exception"));
    }

    protected static RuntimeAnimatorController Controller(params (string name, AnimatorControllerParameterType type)[] parameters)
    {
        List<AnimatorControllerParameter> list = new List<AnimatorControllerParameter>();
        foreach ((string name, AnimatorControllerParameterType type) in parameters)
        {
            list.Add(new AnimatorControllerParameter { name = name, type = type });
        }

        return new RuntimeAnimatorController("Test Controller", list);
    }

    /// <summary>
    /// The editor's Reset, which fills a script's inspector defaults when it is added; the engine
    /// never calls it at run time.
    /// </summary>
    protected static void InspectorReset(MonoBehaviour behaviour)
    {
        behaviour.GetType().GetMethod("Reset", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
            .Invoke(behaviour, null);
    }

    protected static Camera MainCamera()
    {
        GameObject cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
        cameraObject.transform.SetPositionAndRotation(new Vector3(0f, 12f, -8f), Quaternion.Euler(55f, 0f, 0f));
        return cameraObject.AddComponent<Camera>();
    }

    /// <summary>
    /// The player as the hub scene holds it: every component in place before any of them wakes.
    /// </summary>
    protected static GameObject Player(Vector3 position = default)
    {
        GameObject player = new GameObject("Player") { tag = "Player" };
        player.SetActive(false);
        player.transform.position = position;
        GameObject visual = new GameObject("Visual");
        visual.transform.SetParent(player.transform, false);
        Animator animator = visual.AddComponent<Animator>();
        animator.runtimeAnimatorController = Controller(
            ("Speed", AnimatorControllerParameterType.Float),
            ("IsMoving", AnimatorControllerParameterType.Bool),
            ("IsDead", AnimatorControllerParameterType.Bool),
            ("IsInvisible", AnimatorControllerParameterType.Bool),
            ("Hit", AnimatorControllerParameterType.Trigger),
            ("Die", AnimatorControllerParameterType.Trigger),
            ("Revive", AnimatorControllerParameterType.Trigger),
            ("Shoot", AnimatorControllerParameterType.Trigger));

        player.AddComponent<Rigidbody>();
        player.AddComponent<CapsuleCollider>().radius = 0.5f;
        player.AddComponent<PlayerInputReader>();
        player.AddComponent<PlayerHealth>();
        player.AddComponent<PlayerStealthAbility>();
        PlayerMovement movement = player.AddComponent<PlayerMovement>();
        Engine.Set(movement, "visualRoot", visual.transform);
        CrossbowStats stats = ScriptableObject.CreateInstance<CrossbowStats>();
        PlayerCrossbowShooter shooter = player.AddComponent<PlayerCrossbowShooter>();
        Engine.Set(shooter, "stats", stats);
        Engine.Set(shooter, "arrowPrefabs", new[] { ArrowPrefab() });
        player.AddComponent<PlayerAnimator>();
        player.AddComponent<PlayerStoryLock>();
        player.SetActive(true);
        return player;
    }

    protected static GameObject ArrowPrefab()
    {
        GameObject arrow = Engine.CreatePrefab("Arrow");
        Rigidbody body = arrow.AddComponent<Rigidbody>();
        body.useGravity = false;
        arrow.AddComponent<SphereCollider>().radius = 0.1f;
        arrow.AddComponent<ArrowProjectile>();
        return arrow;
    }
}
