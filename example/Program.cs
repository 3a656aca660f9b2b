// The start: does the engine's part and no more. It adds the three scenes the scripts name, built
// in code with the plain objects their scene files would hold, then runs frames and presses the
// keys and the mouse as a player would through the game's opening, printing each step.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Set only while BuildMainMenu runs, so Main can click it after the menu loads; it stays null
    /// if that builder never ran.
    /// </summary>
    private static Button newGameButton;
    /// <summary>
    /// Raised by the log handler added in Main for each entry of type Exception; any nonzero count
    /// fails the run at the end, even when the scenes and the fight succeeded.
    /// </summary>
    private static int exceptions;

    public static int Main()
    {
        Engine.Reset();
        // Subscribed before the first scene loads, so exceptions thrown by scripts during the very
        // first step are counted too.
        Application.logMessageReceived += (message, stackTrace, type) => exceptions += type == LogType.Exception ? 1 : 0;
        Engine.AddScene("MainMenu", BuildMainMenu);
        Engine.AddScene("LoadingScene", BuildLoadingScene);
        Engine.AddScene("GameHub Scene", BuildHub);

        SceneManager.LoadScene("MainMenu");
        // SceneManager.LoadScene finishes on the following frame, so one step runs before the
        // active scene is read.
        Engine.Step();
        Print("scene " + Scene());
        if (Scene() != "MainMenu" || newGameButton == null)
        {
            return Fail("the main menu did not load");
        }

        Print("click New Game");
        newGameButton.onClick.Invoke();
        // Starts with the scene active at the click and gains an entry only when the active scene
        // changes, so the check below compares the exact order of distinct scenes.
        List<string> chain = new List<string> { Scene() };
        // At most 600 frames are stepped, and the loop ends as soon as the hub is active.
        for (int frame = 0; frame < 600 && Scene() != "GameHub Scene"; frame++)
        {
            Engine.Step();
            if (Scene() != chain[chain.Count - 1])
            {
                chain.Add(Scene());
                Print("scene " + Scene());
            }
        }

        // A run that skipped the loading scene would give "MainMenu > GameHub Scene" and fail
        // here.
        if (string.Join(" > ", chain) != "MainMenu > LoadingScene > GameHub Scene")
        {
            return Fail("the scenes ran " + string.Join(" > ", chain));
        }

        PlayerHealth player = UnityEngine.Object.FindFirstObjectByType<PlayerHealth>();
        HealthComponent enemy = UnityEngine.Object.FindFirstObjectByType<HealthComponent>();
        Vector3 start = player.transform.position;
        Print("player at " + start + ", enemy at " + enemy.transform.position);
        // The cursor is placed on the enemy before the walk starts.
        Mouse.current.position.Set(ScreenPoint(Camera.main, enemy.transform.position));

        Keyboard.current.wKey.Press();
        // W stays held for one second of engine time; after the release, one more frame runs
        // before the position is read.
        Engine.Run(1f);
        Keyboard.current.wKey.Release();
        Engine.Step();
        Print("held W for a second: player at " + player.transform.position);
        // A move of less than one unit in that second counts as a failure.
        if (Vector3.Distance(start, player.transform.position) < 1f)
        {
            return Fail("W did not move the player");
        }

        // FindObjectsByType returns every live arrow on each frame, so the set keeps each arrow
        // from being printed more than once.
        HashSet<ArrowProjectile> arrows = new HashSet<ArrowProjectile>();
        string health = "";
        // Bounded at 1800 frames, and ends early once either side dies.
        for (int frame = 0; frame < 60 * 30 && !enemy.IsDead && !player.IsDead; frame++)
        {
            // Recomputed every frame because the enemy moves.
            Vector2 aim = ScreenPoint(Camera.main, enemy.transform.position);
            Mouse.current.position.Set(aim);
            // Pressed on frames 0, 10, 20 and so on, released on 1, 11, 21, so the button is held
            // for one frame in every ten, giving a click every ten frames.
            if (frame % 10 == 0)
            {
                Mouse.current.leftButton.Press();
            }
            else if (frame % 10 == 1)
            {
                Mouse.current.leftButton.Release();
            }

            Engine.Step();
            foreach (ArrowProjectile arrow in UnityEngine.Object.FindObjectsByType<ArrowProjectile>(FindObjectsSortMode.None))
            {
                if (arrows.Add(arrow))
                {
                    Print("mouse at " + aim + " on the enemy: arrow shot from " + arrow.transform.position
                        + " toward " + arrow.GetComponent<Rigidbody>().linearVelocity.normalized);
                }
            }

            // Kept as text so a line is printed only when one of the four health values changes.
            string now = "enemy " + enemy.CurrentHealth + "/" + enemy.MaxHealth + ", player " + player.CurrentHealth + "/" + player.MaxHealth;
            if (now != health)
            {
                health = now;
                Print(now + " (enemy at " + enemy.transform.position + ", player at " + player.transform.position + ")");
            }
        }

        Print(enemy.IsDead ? "the enemy is dead" : player.IsDead ? "the player is dead" : "nobody died");
        // Fails when no arrow was ever seen, or when the frame limit ran out with both still
        // alive.
        if (arrows.Count == 0 || !(enemy.IsDead || player.IsDead))
        {
            return Fail("the fight did not run to a death");
        }

        // Exit code 0 only when no script exception was logged during the whole run.
        return exceptions == 0 ? 0 : Fail(exceptions + " script exceptions were logged");
    }

    private static void BuildMainMenu()
    {
        GameObject canvas = new GameObject("Canvas");
        canvas.AddComponent<Canvas>();
        GameObject mainPanel = Child(canvas, "Main Panel");
        GameObject settingsPanel = Child(canvas, "Settings Panel");
        newGameButton = Child(mainPanel, "New Game Button").AddComponent<Button>();
        Button continueButton = Child(mainPanel, "Continue Button").AddComponent<Button>();
        MainMenuController menu = canvas.AddComponent<MainMenuController>();
        // The field names given here must match the controller's own fields.
        Engine.Set(menu, "mainMenuPanel", mainPanel);
        Engine.Set(menu, "settingsPanel", settingsPanel);
        Engine.Set(menu, "continueButton", continueButton);
        // Must equal the id given to the hub's spawn point in BuildHub.
        Engine.Set(menu, "startSpawnPointId", "HubStart");
        // Wired to the controller's methods the way a scene's button events would be.
        newGameButton.onClick.AddListener(menu.StartNewGame);
        continueButton.onClick.AddListener(menu.ContinueGame);
    }

    private static void BuildLoadingScene()
    {
        GameObject canvas = new GameObject("Canvas");
        canvas.AddComponent<Canvas>();
        LoadingSceneController loading = canvas.AddComponent<LoadingSceneController>();
        Engine.Set(loading, "progressSlider", Child(canvas, "Progress Bar").AddComponent<Slider>());
        Engine.Set(loading, "loadingText", Child(canvas, "Loading Text").AddComponent<TextMeshProUGUI>());
    }

    private static void BuildHub()
    {
        GameObject spawn = new GameObject("Spawn HubStart");
        // Four units behind the origin, facing the enemy placed at z = 5, nine units away.
        spawn.transform.position = new Vector3(0f, 0f, -4f);
        Engine.Set(spawn.AddComponent<SceneSpawnPoint>(), "spawnPointId", "HubStart");
        spawn.AddComponent<PlayerSpawnResolver>();

        GameObject player = Player();
        // Tagged MainCamera so Camera.main finds it for the ScreenPoint calls in Main.
        GameObject cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
        // Twelve units up and eight back, pitched 55 degrees down toward the origin.
        cameraObject.transform.SetPositionAndRotation(new Vector3(0f, 12f, -8f), Quaternion.Euler(55f, 0f, 0f));
        cameraObject.AddComponent<Camera>();
        cameraObject.AddComponent<TopDownCameraFollow>();

        GameObject hud = new GameObject("HUD Canvas");
        hud.AddComponent<Canvas>();
        PlayerHUDUI hudUI = hud.AddComponent<PlayerHUDUI>();
        Engine.Set(hudUI, "playerHealth", player.GetComponent<PlayerHealth>());
        Engine.Set(hudUI, "stealthAbility", player.GetComponent<PlayerStealthAbility>());
        Engine.Set(hudUI, "healthSlider", Child(hud, "Health Bar").AddComponent<Slider>());
        Engine.Set(hudUI, "healthText", Child(hud, "Health Text").AddComponent<TextMeshProUGUI>());
        Engine.Set(hudUI, "abilitySlider", Child(hud, "Ability Bar").AddComponent<Slider>());

        GameObject enemy = new GameObject("Enemy") { tag = "Enemy" };
        // With EnemyHybridAI's default detectRadius of 8 and leashRadius of 14, the player at z =
        // -4 starts out of reach and is noticed once within eight units of the enemy.
        enemy.transform.position = new Vector3(0f, 0f, 5f);
        // The centre is raised one unit, so the capsule sits above the object's position rather
        // than around it.
        enemy.AddComponent<CapsuleCollider>().center = Vector3.up;
        Engine.Set(enemy.AddComponent<HealthComponent>(), "maxHealth", 100);
        EnemyHybridAI ai = enemy.AddComponent<EnemyHybridAI>();
        Engine.Set(ai, "agent", enemy.AddComponent<NavMeshAgent>());
        // Only the damage and the label are set, so range 1.5 and cooldown 1.5 keep their
        // defaults; the medium and far slots stay disabled by their own defaults.
        Engine.Set(ai, "closeAttack", new EnemyAttackSettings { label = "Close Attack", kind = EnemyAttackKind.Close, damage = 10 });
    }

    /// <summary>
    /// The player as the hub scene holds it (its Animator on a "Visual" child, an arrow prefab).
    /// </summary>
    private static GameObject Player()
    {
        GameObject player = new GameObject("Player") { tag = "Player" };
        GameObject visual = Child(player, "Visual");
        List<AnimatorControllerParameter> parameters = new List<AnimatorControllerParameter>();
        foreach (string name in new[] { "Speed", "IsMoving", "IsDead", "IsInvisible", "Hit", "Die", "Revive", "Shoot" })
        {
            // Speed becomes a Float, the names starting with "Is" become Bools, and Hit, Die,
            // Revive and Shoot become Triggers.
            AnimatorControllerParameterType type = name == "Speed" ? AnimatorControllerParameterType.Float
                : name.StartsWith("Is") ? AnimatorControllerParameterType.Bool : AnimatorControllerParameterType.Trigger;
            parameters.Add(new AnimatorControllerParameter { name = name, type = type });
        }

        visual.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController("Player Controller", parameters);
        player.AddComponent<Rigidbody>();
        player.AddComponent<CapsuleCollider>().center = Vector3.up;
        player.AddComponent<PlayerInputReader>();
        player.AddComponent<PlayerHealth>();
        player.AddComponent<PlayerStealthAbility>();
        // Points at the Visual child, which holds the Animator.
        Engine.Set(player.AddComponent<PlayerMovement>(), "visualRoot", visual.transform);

        GameObject arrow = Engine.CreatePrefab("Arrow");
        // Gravity is off, so the arrow keeps flying along the velocity it is given.
        arrow.AddComponent<Rigidbody>().useGravity = false;
        arrow.AddComponent<SphereCollider>().radius = 0.1f;
        arrow.AddComponent<ArrowProjectile>();
        PlayerCrossbowShooter shooter = player.AddComponent<PlayerCrossbowShooter>();
        Engine.Set(shooter, "stats", ScriptableObject.CreateInstance<CrossbowStats>());
        Engine.Set(shooter, "arrowPrefabs", new[] { arrow });
        player.AddComponent<PlayerAnimator>();
        player.AddComponent<PlayerStoryLock>();
        return player;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        // Passing false keeps the child's local transform, so it sits at the parent's origin.
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    /// <summary>
    /// Where the player sees a world point: the stand-in's camera is a perspective one on a
    /// 1920x1080 screen, pixels from the bottom-left.
    /// </summary>
    private static Vector2 ScreenPoint(Camera camera, Vector3 world)
    {
        // Moves the point into camera space by undoing the camera's position and rotation.
        Vector3 local = Quaternion.Inverse(camera.transform.rotation) * (world - camera.transform.position);
        float tanHalf = (float)Math.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
        // A point on the camera's forward axis has local x = y = 0 and maps to (960, 540), the
        // screen centre; a point with local.y equal to local.z times tanHalf maps to y = 1080, the
        // top edge; x is also divided by the 16:9 aspect.
        return new Vector2((local.x / (local.z * tanHalf * 1920f / 1080f) + 1f) * 960f, (local.y / (local.z * tanHalf) + 1f) * 540f);
    }

    private static string Scene() => SceneManager.GetActiveScene().name;

    /// <summary>
    /// Each line is prefixed with the engine time, five wide with two decimals, for example "[
    /// 1.50s]".
    /// </summary>
    private static void Print(string line) => Console.WriteLine($"[{Time.time,5:0.00}s] {line}");

    private static int Fail(string why)
    {
        Print("FAILED: " + why);
        // Returned so Main can hand it back directly as the exit code.
        return 1;
    }
}
