/*
 * Builds a whole consequence encounter in the constructor and plays it through the encounter
 * controller's states. The scene holds a player with a dialogue runner, a two-enemy wave, an
 * allied NPC with a potion-drink sequence, an inactive boss, a boss bar, a hidden prompt and a
 * host whose controller, transformation sequence and wave trigger are wired by Engine.Set. An
 * activation zone starts the encounter when the player walks into it. Every state the controller
 * reports through onStateChanged is appended to states, so a test can check the full order of
 * states. The static helpers build characters and prompts and step the engine until a condition
 * holds, with a frame cap.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using Xunit;
using State = ConsequenceEncounterState;

public class ConsequenceEncounterTests : TestWorld
{
    private readonly GameObject player;
    private readonly GameObject npc;
    private readonly GameObject boss;
    /// <summary>
    /// The two enemies of the first battle. Killing both is what ends the fight alongside the NPC.
    /// </summary>
    private readonly HealthComponent[] wave = new HealthComponent[2];
    private readonly ConsequenceEncounterController encounter;
    private readonly TMP_Text prompt;
    /// <summary>
    /// Every state raised by the controller after the listener is attached, in order, with repeats
    /// kept.
    /// </summary>
    private readonly List<State> states = new List<State>();

    /// <summary>
    /// A character root as the scene holds it, left inactive for its caller to finish: body,
    /// agent, health of its side, its AI with the inspector's defaults, animator on "Visual".
    /// </summary>
    public static GameObject Character<T>(string name, Vector3 position, CombatFaction faction, params string[] triggers)
        where T : EnemyHybridAI
    {
        GameObject root = new GameObject(name);
        root.SetActive(false);
        root.transform.position = position;
        GameObject visual = new GameObject("Visual");
        visual.transform.SetParent(root.transform, false);
        // Each trigger name becomes a Trigger parameter of the animator controller on the Visual
        // child. For example, "Knockdown" and "DrinkPotion" give the ally two triggers.
        visual.AddComponent<Animator>().runtimeAnimatorController =
            Controller(triggers.Select(trigger => (trigger, AnimatorControllerParameterType.Trigger)).ToArray());
        root.AddComponent<CapsuleCollider>().radius = 0.5f;
        root.AddComponent<NavMeshAgent>();
        Engine.Set(root.AddComponent<HealthComponent>(), "faction", faction);
        InspectorReset(root.AddComponent<T>());
        return root;
    }

    public static TMP_Text Prompt()
    {
        // The prompt starts hidden. Tests read activeSelf to see when the encounter shows it.
        TMP_Text text = new GameObject("Prompt").AddComponent<TextMeshProUGUI>();
        text.gameObject.SetActive(false);
        return text;
    }

    /// <summary>Holds W toward the aim point until the condition holds.</summary>
    internal static void WalkUntil(System.Func<bool> done)
    {
        // The mouse stays at this screen point while W is held, so the player walks toward it
        // until done returns true.
        Mouse.current.position.Set(new Vector2(960f, 1000f));
        Keyboard.current.wKey.Press();
        Until(done);
        Keyboard.current.wKey.Release();
        Engine.Step();
    }

    internal static void Until(System.Func<bool> done)
    {
        // Gives up after 600 steps and then asserts the condition, so a state that is never
        // reached fails the test instead of hanging it.
        for (int i = 0; i < 600 && !done(); i++)
        {
            Engine.Step();
        }

        Assert.True(done());
    }

    public ConsequenceEncounterTests()
    {
        MainCamera();
        player = Player(new Vector3(0f, 0f, -4f));
        DialogueRunner runner = DialogueTests.Runner(player);
        // The wave stands at (30, 0, 30) and (31, 0, 30) and is active from the start.
        for (int i = 0; i < wave.Length; i++)
        {
            GameObject enemy = Character<EnemyHybridAI>("Enemy", new Vector3(30f + i, 0f, 30f), CombatFaction.Enemy);
            enemy.SetActive(true);
            wave[i] = enemy.GetComponent<HealthComponent>();
        }

        // The drink sequence is added while the NPC is still inactive, and the NPC is switched on
        // only afterwards.
        npc = Character<AlliedNpcAI>("Rowan", new Vector3(0.5f, 0f, 2.5f), CombatFaction.Player, "Knockdown", "DrinkPotion");
        PotionDrinkSequenceController drink = PotionTests.AddDrinkSequence(npc, npc.GetComponentInChildren<Animator>(true));
        npc.SetActive(true);
        // The boss is never activated here and is set to wait for an outside combat start. It
        // becomes active and fights only through the transformation.
        boss = Character<ConsequenceBossAI>("Consequence", new Vector3(9f, 0.2f, 9f), CombatFaction.Enemy, "Attack");
        Engine.Set(boss.GetComponent<ConsequenceBossAI>(), "waitForExternalCombatStart", true);
        BossEncounterPresentation bossBar = new GameObject("Boss Bar").AddComponent<BossEncounterPresentation>();
        prompt = Prompt();

        // The host stays inactive while every reference is set, so its controller, transformation
        // sequence and wave trigger are switched on only with all fields filled.
        GameObject host = new GameObject("Consequence Encounter");
        host.SetActive(false);
        encounter = host.AddComponent<ConsequenceEncounterController>();
        NpcTransformationSequence transformation = host.AddComponent<NpcTransformationSequence>();
        Engine.Set(encounter, "dialogueRunner", runner);
        Engine.Set(encounter, "introDialogue", DialogueTests.Dialogue("Rowan", "Stay close."));
        Engine.Set(encounter, "afterBattleDialogue", DialogueTests.Dialogue("Rowan", "I am hurt."));
        Engine.Set(encounter, "warningDialogue", DialogueTests.Dialogue("Rowan", "Run."));
        Engine.Set(encounter, "potionInventory", new GameObject("Inventory").AddComponent<StoryPotionInventory>());
        Engine.Set(encounter, "npcDrinkSequence", drink);
        Engine.Set(encounter, "transformationSequence", transformation);
        Engine.Set(encounter, "interactionCenter", npc.transform);
        // The prompt appears only within 3 units of the NPC's transform.
        Engine.Set(encounter, "interactionRadius", 3f);
        Engine.Set(encounter, "interactionPromptText", prompt);
        Engine.Set(transformation, "encounterController", encounter);
        Engine.Set(transformation, "allyRoot", npc);
        Engine.Set(transformation, "enemyRoot", boss);
        Engine.Set(transformation, "bossPresentation", bossBar);
        Engine.Set(transformation, "cameraShake", new GameObject("Shake").AddComponent<CameraShakeController>());
        EnemyWaveCompletionTrigger waveTrigger = host.AddComponent<EnemyWaveCompletionTrigger>();
        Engine.Set(waveTrigger, "encounterController", encounter);
        Engine.Set(waveTrigger, "enemies", new List<HealthComponent>(wave));
        host.SetActive(true);
        Engine.Get<ConsequenceEncounterStateEvent>(encounter, "onStateChanged").AddListener(states.Add);

        // The zone is a trigger sphere. It is activated after its controller is set, then one step
        // runs before any test starts.
        GameObject zone = new GameObject("Encounter Zone");
        zone.SetActive(false);
        zone.AddComponent<SphereCollider>().isTrigger = true;
        Engine.Set(zone.AddComponent<EncounterActivationTrigger>(), "encounterController", encounter);
        zone.SetActive(true);
        Engine.Step();
    }

    [Fact]
    public void EncounterRunsFromTheZoneThroughPotionAndTransformationToTheBossDeath()
    {
        // Walking into the zone leaves Inactive. Two seconds later the intro has passed and the
        // player and NPC fight the wave together.
        WalkUntil(() => encounter.State != State.Inactive);
        Engine.Run(2f);
        Assert.Equal(State.FightingTogether, encounter.State);
        // 999 damage kills each wave enemy. Within two seconds the after-battle dialogue has run
        // and the encounter waits for the potion.
        foreach (HealthComponent enemy in wave)
        {
            enemy.TakeDamage(999);
        }

        Engine.Run(2f);
        Assert.Equal(State.WaitingForPotion, encounter.State);
        // The prompt stays hidden until the player walks within the 3-unit radius of the NPC, and
        // then shows its expected text.
        Assert.False(prompt.gameObject.activeSelf);
        WalkUntil(() => prompt.gameObject.activeSelf);
        Assert.Equal("Нажмите [E]", prompt.text);

        // A single E press passes through GivingPotion into DrinkingPotion and starts the NPC
        // drinking.
        DialogueTests.PressE();
        Assert.Equal(State.DrinkingPotion, encounter.State);
        Assert.True(npc.GetComponent<PotionDrinkSequenceController>().IsDrinking);
        // Reports the drink animation as finished by hand. Within two seconds the warning dialogue
        // has passed, the transformation has begun and the ally AI is switched off.
        npc.GetComponent<CharacterAnimationEventRelay>().NotifyAnimationFinished();
        Engine.Run(2f);
        Assert.Equal(State.Transforming, encounter.State);
        Assert.False(npc.GetComponent<AlliedNpcAI>().enabled);
        // The NPC disappears first while the boss is still hidden. Then the boss appears.
        Until(() => !npc.activeSelf);
        Assert.False(boss.activeSelf);
        Until(() => boss.activeSelf);
        Vector3 revealed = boss.transform.position;
        // The boss takes the NPC's x and z (0.5, 2.5) but keeps its own height 0.2, giving (0.5,
        // 0.2, 2.5).
        Assert.Equal(new Vector3(0.5f, 0.2f, 2.5f), revealed);
        // The state stays Transforming, and the boss stays still, until some TMP_Text shows the
        // boss name "Consequence".
        Until(() => Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.None).Any(text => text.text == "Consequence"));
        Assert.Equal(State.Transforming, encounter.State);
        Assert.Equal(revealed, boss.transform.position);
        // Only in FightingConsequence does the boss move away from where it was revealed.
        Until(() => encounter.State == State.FightingConsequence);
        Engine.Run(0.5f);
        Assert.NotEqual(revealed, boss.transform.position);

        // Killing the boss completes the encounter. The list checks all twelve states, each
        // recorded once, in this order.
        boss.GetComponent<HealthComponent>().TakeDamage(9999);
        Assert.Equal(new[]
        {
            State.Activating, State.IntroDialogue, State.FightingTogether, State.AfterBattleDialogue,
            State.WaitingForPotion, State.GivingPotion, State.DrinkingPotion, State.WarningDialogue,
            State.ReadyForTransformation, State.Transforming, State.FightingConsequence, State.Completed,
        }, states);
    }

    [Fact]
    public void TransformationOnTheAllyItselfHidesItAndStillRevealsTheBoss()
    {
        // A second ally carries both the transformation and a MeshRenderer on its Visual child.
        // The transformation gets its inspector defaults and only an enemy root.
        GameObject eliara = Character<AlliedNpcAI>("Eliara", new Vector3(2f, 0f, 2f), CombatFaction.Player, "Knockdown");
        MeshRenderer look = eliara.transform.GetChild(0).gameObject.AddComponent<MeshRenderer>();
        NpcTransformationSequence transformation = eliara.AddComponent<NpcTransformationSequence>();
        InspectorReset(transformation);
        Engine.Set(transformation, "enemyRoot", boss);
        eliara.SetActive(true);

        // Started directly on the ally, the transformation hides the ally's renderer. It reveals
        // the boss at the ally's x and z (2, 2) with the boss's height 0.2.
        transformation.BeginTransformation();
        Until(() => boss.activeSelf);
        Assert.False(look.enabled);
        Assert.Equal(new Vector3(2f, 0.2f, 2f), boss.transform.position);
        // The boss takes up the fight and hits Rowan.
        HealthComponent rowan = npc.GetComponent<HealthComponent>();
        // Within four seconds the boss must have hurt the NPC, which belongs to the player's side.
        Engine.Run(4f);
        Assert.True(rowan.CurrentHealth < rowan.MaxHealth);
    }

    [Fact]
    public void PlayerDeathDuringTheIntroInterruptsAndStopsTheDialogue()
    {
        // The player dies while the intro dialogue runs. Within three seconds the encounter is
        // Interrupted, the dialogue runner has stopped and the player's story lock is released.
        WalkUntil(() => encounter.State == State.IntroDialogue);
        player.GetComponent<PlayerHealth>().TakeDamage(9999);
        Engine.Run(3f);

        Assert.Equal(State.Interrupted, encounter.State);
        Assert.False(Object.FindFirstObjectByType<DialogueRunner>().IsRunning);
        Assert.False(player.GetComponent<PlayerStoryLock>().IsLocked);
    }
}
