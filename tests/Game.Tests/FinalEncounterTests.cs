/*
 * Assembles the final story scene by hand and then follows the encounter controller's State
 * through each stage. The scene holds the player, the potion drink sequence, the shadow boss, fog,
 * an arena blocker, an ending panel, a dialogue runner and the trigger zone that starts it all.
 * The constructor wires every reference before activating the encounter host and the zone. xUnit
 * builds a new instance of the class for each test, so each test starts one frame after a freshly
 * built scene. The first test plays the whole story from the zone to the menu scene change, and
 * the second kills the player early to check the interrupted path.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using State = FinalShadowEncounterState;

public class FinalEncounterTests : TestWorld
{
    private readonly Camera camera;
    private readonly GameObject player;
    private readonly GameObject shadow;
    private readonly GameObject fog;
    private readonly GameObject blocker;
    private readonly GameObject endingPanel;
    private readonly TMP_Text prompt;
    private readonly FinalShadowEncounterController encounter;

    public FinalEncounterTests()
    {
        // Both scenes are registered empty because the ending only has to reach them; the test
        // checks the active scene's name and the requested target.
        Engine.AddScene("LoadingScene", () => { });
        Engine.AddScene("MainMenu", () => { });
        camera = MainCamera();
        camera.gameObject.AddComponent<CameraShakeController>();
        player = Player(new Vector3(0f, 0f, -4f));
        Animator playerAnimator = player.GetComponentInChildren<Animator>();
        // A renderer is added beside the player's Animator so the ending can be seen hiding the
        // player through GetComponentInChildren<Renderer>().
        playerAnimator.gameObject.AddComponent<SkinnedMeshRenderer>();
        PotionDrinkSequenceController drink = PotionTests.AddDrinkSequence(player, playerAnimator);
        shadow = ConsequenceEncounterTests.Character<PlayerShadowBossAI>("Player Shadow", Vector3.zero, CombatFaction.Enemy, "Introduction");
        // The Shadow Copy prefab has its own collider, health and boss AI. The battle sequence
        // spawns it at the ending, and the test later finds it as the one PlayerShadowBossAI that
        // is not on the shadow.
        GameObject shadowCopy = Engine.CreatePrefab("Shadow Copy");
        shadowCopy.AddComponent<CapsuleCollider>();
        shadowCopy.AddComponent<HealthComponent>();
        shadowCopy.AddComponent<PlayerShadowBossAI>();
        Transform spawnPoint = new GameObject("Shadow Spawn").transform;
        // The fog and shadow are moved to this spawn point once the potion is drunk. The fog keeps
        // its 1.5 height and takes x 3, z 6.
        spawnPoint.position = new Vector3(3f, 0f, 6f);
        fog = new GameObject("Fog");
        fog.transform.position = new Vector3(0f, 1.5f, 0f);
        new GameObject("Fog Particles").AddComponent<ParticleSystem>().transform.SetParent(fog.transform, false);
        blocker = new GameObject("Arena Blocker");
        // The blocker starts inactive. Both the controller and the trigger hold it, and entering
        // the zone switches it on.
        blocker.SetActive(false);
        endingPanel = new GameObject("Ending Panel");
        new GameObject("Ending Text").AddComponent<TextMeshProUGUI>().transform.SetParent(endingPanel.transform, false);
        new GameObject("Boss Bar").AddComponent<BossEncounterPresentation>();
        prompt = ConsequenceEncounterTests.Prompt();

        // The host stays inactive while the controller and battle sequence on it get their
        // references, so both start with them set.
        GameObject host = new GameObject("Final Encounter");
        host.SetActive(false);
        encounter = host.AddComponent<FinalShadowEncounterController>();
        Engine.Set(encounter, "dialogueRunner", DialogueTests.Runner(player));
        Engine.Set(encounter, "unknownVoiceDialogue", DialogueTests.Dialogue("Unknown Voice", "Drink it."));
        Engine.Set(encounter, "potionInventory", new GameObject("Inventory").AddComponent<StoryPotionInventory>());
        Engine.Set(encounter, "playerDrinkSequence", drink);
        Engine.Set(encounter, "finalPotionPromptText", prompt);
        Engine.Set(encounter, "arenaBlockers", new[] { blocker });
        Engine.Set(encounter, "fogObject", fog);
        Engine.Set(encounter, "playerShadowObject", shadow);
        FinalShadowBattleSequence battle = host.AddComponent<FinalShadowBattleSequence>();
        Engine.Set(battle, "playerShadowRoot", shadow);
        Engine.Set(battle, "shadowSpawnPoint", spawnPoint);
        Engine.Set(battle, "endingPanel", endingPanel);
        Engine.Set(battle, "endingText", endingPanel.GetComponentInChildren<TMP_Text>());
        Engine.Set(battle, "finalShadowVisualPrefab", shadowCopy);
        host.SetActive(true);

        GameObject zone = new GameObject("Final Zone");
        zone.SetActive(false);
        // The trigger sphere sits at the origin, so the player, four units back, must be walked in
        // before anything starts.
        zone.AddComponent<SphereCollider>().isTrigger = true;
        FinalEncounterTrigger trigger = zone.AddComponent<FinalEncounterTrigger>();
        Engine.Set(trigger, "finalEncounterController", encounter);
        Engine.Set(trigger, "arenaBlockersToEnable", new[] { blocker });
        zone.SetActive(true);
        Engine.Step();
    }

    [Fact]
    public void FinalEncounterRunsFromTheZoneToTheShadowsDeathAndBackToTheMenu()
    {
        PlayerStoryLock storyLock = player.GetComponent<PlayerStoryLock>();
        ConsequenceEncounterTests.WalkUntil(() => encounter.State != State.Idle);
        Assert.True(blocker.activeSelf);
        Assert.True(storyLock.IsLocked);
        ConsequenceEncounterTests.Until(() => prompt.gameObject.activeSelf);
        Assert.Equal(State.UnknownVoiceDialogue, encounter.State);
        Assert.Equal("Нажмите [E]", prompt.text);

        // E ends the voice's single-line dialogue and the encounter moves to the drink.
        // NotifyAnimationFinished then does what the drink animation's end event would, and that
        // moves the story on.
        DialogueTests.PressE();
        Assert.Equal(State.PlayerDrinkingPotion, encounter.State);
        player.GetComponent<CharacterAnimationEventRelay>().NotifyAnimationFinished();
        ConsequenceEncounterTests.Until(() => fog.activeSelf);
        Assert.Equal(State.FinalBattlePending, encounter.State);
        Assert.Equal(new Vector3(3f, 1.5f, 6f), fog.transform.position);
        Assert.True(shadow.activeSelf);
        Assert.Equal(new Vector3(3f, 0f, 6f), shadow.transform.position);
        Vector3 cameraHome = camera.transform.position;
        // The camera leaving its position shows the shake, and a text reading Player's Shadow
        // shows the boss presentation. The player stays locked until the battle starts.
        ConsequenceEncounterTests.Until(() => camera.transform.position != cameraHome);
        Assert.Contains(Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.None), text => text.text == "Player's Shadow");
        Assert.True(storyLock.IsLocked);
        ConsequenceEncounterTests.Until(() => encounter.State == State.FinalBattleStarted);
        Assert.False(storyLock.IsLocked);

        // Time is slowed here so the final assert can show that the ending restores timeScale to
        // 1.
        Time.timeScale = 0.2f;
        // The kill moves the state to EndingRequested in the same frame, with no step in between.
        shadow.GetComponent<HealthComponent>().TakeDamage(9999);
        Assert.Equal(State.EndingRequested, encounter.State);
        ConsequenceEncounterTests.Until(() => endingPanel.activeSelf);
        Assert.Equal("The cycle begins again.", endingPanel.GetComponentInChildren<TMP_Text>().text);
        Assert.False(player.GetComponentInChildren<Renderer>().enabled);
        // Single throws unless exactly one other PlayerShadowBossAI exists: the spawned copy,
        // which is disabled and placed on the player whose renderer is hidden.
        PlayerShadowBossAI copy = Object.FindObjectsByType<PlayerShadowBossAI>(FindObjectsSortMode.None).Single(ai => ai.gameObject != shadow);
        Assert.False(copy.enabled);
        Assert.Equal(player.transform.position, copy.transform.position);
        ConsequenceEncounterTests.Until(() => encounter.State == State.Completed);
        // The fade overlay is fully opaque at completion, before the loading scene opens with
        // MainMenu as its target.
        Assert.Equal(1f, Object.FindFirstObjectByType<SceneFadeController>().GetComponentInChildren<Image>().color.a);
        ConsequenceEncounterTests.Until(() => SceneManager.GetActiveScene().name == "LoadingScene");
        Assert.Equal("MainMenu", SceneTransitionData.TargetSceneName);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void PlayerDeathBeforeTheBattleInterruptsAndReleasesTheLock()
    {
        // Player death during the voice dialogue interrupts the encounter at once and releases the
        // story lock.
        ConsequenceEncounterTests.WalkUntil(() => encounter.State == State.UnknownVoiceDialogue);
        player.GetComponent<PlayerHealth>().TakeDamage(9999);

        Assert.Equal(State.Interrupted, encounter.State);
        Assert.False(player.GetComponent<PlayerStoryLock>().IsLocked);
    }
}
