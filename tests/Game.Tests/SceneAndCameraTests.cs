/*
 * Tests scene transitions through a trigger zone, player placement at spawn points, the top-down
 * follow camera and camera shake. Scenes registers builders for Hub, LoadingScene and Level with
 * the engine, then loads Hub. The builders create each scene's objects when it loads, and the Hub
 * builder stores its prompt text in a field the tests read. SceneTransitionData is cleared before
 * each transition test because it is accessed statically, not per scene.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

public class SceneAndCameraTests : TestWorld
{
    private static readonly Vector3 Zone = new Vector3(0f, 0f, 6f);

    /// The hub with the player at the origin and a transition zone ahead; the level with its own
    /// player, a spawn point "Gate", the spawn resolver and the follow camera.
    private TextMeshProUGUI prompt;

    /// <summary>
    /// requireButtonPress chooses between entering and pressing E. An empty loadingScene sends the
    /// trigger straight to Level.
    /// </summary>
    private void Scenes(bool requireButtonPress, string loadingScene)
    {
        Engine.AddScene("Hub", () =>
        {
            Player();
            GameObject zone = new GameObject("To Level");
            zone.SetActive(false);
            zone.transform.position = Zone;
            zone.AddComponent<SphereCollider>().radius = 1.5f;
            SceneTransitionTrigger trigger = zone.AddComponent<SceneTransitionTrigger>();
            InspectorReset(trigger);
            Engine.Set(trigger, "targetSceneName", "Level");
            Engine.Set(trigger, "targetSpawnPointId", "Gate");
            Engine.Set(trigger, "loadingSceneName", loadingScene);
            Engine.Set(trigger, "requireButtonPress", requireButtonPress);
            // The field is reassigned every time Hub is built, so it always refers to the current
            // Hub's prompt.
            Engine.Set(trigger, "promptText", prompt = new GameObject("Prompt").AddComponent<TextMeshProUGUI>());
            zone.SetActive(true);
        });
        Engine.AddScene("LoadingScene", () => MenuTests.LoadingScene(out _, out _));
        Engine.AddScene("Level", () =>
        {
            Player();
            // The "Other" point is there so the resolver has to choose by id rather than take the
            // first spawn point it finds.
            GameObject other = new GameObject("Other Spawn");
            Engine.Set(other.AddComponent<SceneSpawnPoint>(), "spawnPointId", "Other");
            GameObject gate = new GameObject("Gate Spawn");
            gate.transform.SetPositionAndRotation(new Vector3(20f, 0f, -4f), Quaternion.Euler(0f, 90f, 0f));
            Engine.Set(gate.AddComponent<SceneSpawnPoint>(), "spawnPointId", "Gate");
            new GameObject("Spawn Resolver").AddComponent<PlayerSpawnResolver>();
            MainCamera().gameObject.AddComponent<TopDownCameraFollow>();
        });
        SceneManager.LoadScene("Hub");
        // LoadScene completes on the following frame, so one Step is needed before the hub objects
        // exist.
        Engine.Step();
    }

    private static GameObject ScenePlayer() => GameObject.FindGameObjectWithTag("Player");

    [Fact]
    public void WalkingIntoTheZoneLoadsTheLevelThroughTheLoadingSceneAndPlacesThePlayerAtItsSpawnPoint()
    {
        SceneTransitionData.Clear();
        Scenes(false, "LoadingScene");
        // The player is placed 1.5 units short of the zone centre, at the edge of its 1.5 radius.
        ScenePlayer().transform.position = Zone + new Vector3(0f, 0f, -1.5f);
        Engine.Step();
        Engine.Run(1f);
        // One second in, the trigger has gone to the loading scene first rather than straight to
        // Level.
        Assert.Equal("LoadingScene", SceneManager.GetActiveScene().name);

        // The loading scene gets up to 240 frames to switch to Level. The loop stops on the first
        // frame Level is active.
        for (int frame = 0; frame < 240 && SceneManager.GetActiveScene().name != "Level"; frame++)
        {
            Engine.Step();
        }

        // Checked on the level's first frame, before the follow's smoothing could bring the camera.
        Assert.Equal("Level", SceneManager.GetActiveScene().name);
        Transform player = ScenePlayer().transform;
        // The player takes both the position and the rotation of the "Gate" spawn point.
        Assert.True(player.position == new Vector3(20f, 0f, -4f));
        Assert.True(player.rotation == Quaternion.Euler(0f, 90f, 0f));
        // The follow camera sits exactly at the player plus (0, 12, -8) on its first frame, so it
        // snaps rather than glides in.
        Assert.True(Camera.main.transform.position == player.position + new Vector3(0f, 12f, -8f));
        // The stored spawn target is consumed once the player has been placed.
        Assert.False(SceneTransitionData.HasTargetSpawnPoint);
    }

    [Fact]
    public void WithButtonPressThePromptShowsInsideHidesOnLeavingAndOnlyEInsideLoads()
    {
        SceneTransitionData.Clear();
        Scenes(true, "");
        Transform player = ScenePlayer().transform;

        player.position = Zone;
        Engine.Run(0.5f);
        // Standing inside the zone shows the prompt along with its fixed text.
        Assert.True(prompt.gameObject.activeSelf);
        Assert.Equal("Press E / Triangle", prompt.text);

        // Leaving hides the prompt at once, and pressing E outside the zone keeps the hub loaded.
        player.position = Vector3.zero;
        Engine.Step();
        Assert.False(prompt.gameObject.activeSelf);
        Keyboard.current.eKey.Press();
        Engine.Step();
        Keyboard.current.eKey.Release();
        Engine.Run(1f);
        Assert.Equal("Hub", SceneManager.GetActiveScene().name);

        player.position = Zone;
        Engine.Step();
        // Back inside the zone, E loads Level directly because no loading scene was given, and the
        // player lands at "Gate".
        Keyboard.current.eKey.Press();
        Engine.Step();
        Engine.Run(1f);
        Assert.Equal("Level", SceneManager.GetActiveScene().name);
        Assert.True(ScenePlayer().transform.position == new Vector3(20f, 0f, -4f));
    }

    [Fact]
    public void CameraClosesInOnThePlayerPlusOffsetWithFixedRotation()
    {
        GameObject player = new GameObject("Player") { tag = "Player" };
        Camera camera = MainCamera();
        // The camera starts at identity rotation to show that the follow sets its own rotation.
        camera.transform.rotation = Quaternion.identity;
        camera.gameObject.AddComponent<TopDownCameraFollow>();

        // Walking at 6.7 units a second, the camera lags by less than a unit behind.
        for (int frame = 0; frame < 60; frame++)
        {
            player.transform.position += new Vector3(0.1f, 0f, 0.05f);
            Engine.Step();
            Assert.InRange(Vector3.Distance(camera.transform.position, player.transform.position + new Vector3(0f, 12f, -8f)), 0f, 1f);
        }

        Engine.Run(1f);
        // After a second standing still, the camera has closed the gap exactly. Its rotation is
        // pinned at a 55 degree pitch whatever it started with.
        Assert.True(camera.transform.position == player.transform.position + new Vector3(0f, 12f, -8f));
        Assert.True(camera.transform.rotation == Quaternion.Euler(55f, 0f, 0f));
    }

    [Fact]
    public void ShakeStaysWithinItsMagnitudeAndLeavesTheCameraExactlyAtRestEvenWhenRestarted()
    {
        Camera camera = MainCamera();
        Vector3 rest = camera.transform.position;
        CameraShakeController shake = new GameObject("Shake").AddComponent<CameraShakeController>();
        Engine.Step();

        // The second argument is the magnitude, so no frame may move the camera more than 0.18
        // from rest.
        shake.Shake(0.22f, 0.18f);
        float largest = 0f;
        for (int frame = 0; frame < 30; frame++)
        {
            // Restarting mid-shake at frame 6 must not take the shaken position as a new rest
            // point.
            if (frame == 6)
            {
                shake.Shake(0.22f, 0.18f);
            }

            // Distance is measured before each Step, so frame 0 records the camera before the
            // shake has moved it.
            largest = Mathf.Max(largest, Vector3.Distance(camera.transform.position, rest));
            Assert.True(largest <= 0.18f);
            Engine.Step();
        }

        Assert.True(largest > 0f);
        // Exact equality after the shake shows the camera returns to the stored rest position, not
        // to an approximate one.
        Assert.True(camera.transform.position == rest);
    }
}
