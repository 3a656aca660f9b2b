/*
 * Runs the final encounter as one coroutine. The coroutine moves a FinalShadowEncounterState
 * through activation, the unknown-voice dialogue, an optional wait for the interact key, consuming
 * and drinking the final potion, the shadow spawn under fog, and finally a pending battle. The
 * later steps are public methods, and each one advances the state only from the state just before
 * it, so callers must use StartFinalBattle, MarkFinalBossDefeated and RequestEnding in that order.
 * The player lock taken at activation is tracked by lockApplied, so it is popped at most once,
 * whether by the release after spawn, an interruption, completion or OnDisable. When the encounter
 * is started through ActivateFromTrigger, the player's death interrupts it unless the battle has
 * already started.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

/// <summary>
/// Orchestrates the final unknown-voice encounter: dialogue, final potion,
/// shadow spawn with fog, and preparation of the final battle boundary.
/// </summary>
[DisallowMultipleComponent]
public sealed class FinalShadowEncounterController : MonoBehaviour
{
    [Header("Dialogue")]
    [SerializeField] private DialogueRunner dialogueRunner;
    [SerializeField] private DialogueData unknownVoiceDialogue;

    [Header("Player Potion")]
    [SerializeField] private StoryPotionInventory potionInventory;
    [SerializeField] private PotionDrinkSequenceController playerDrinkSequence;
    [SerializeField] private PlayerInputReader playerInputReader;
    [SerializeField] private PlayerStoryLock playerStoryLock;
    [SerializeField] private ParticleSystem positivePotionEffect;

    /// <summary>
    /// When true, the routine shows the prompt after the dialogue and waits for interact before
    /// consuming the potion. When false, it moves straight on to the potion.
    /// </summary>
    [SerializeField] private bool waitForInputBeforeFinalPotion = true;
    [Header("Final Potion Prompt")]
    [SerializeField] private GameObject finalPotionPromptRoot;
    [SerializeField] private TMP_Text finalPotionPromptText;
    [SerializeField] private string finalPotionPromptMessage = "Нажмите [E]";

    [Header("Arena")]
    [SerializeField] private GameObject[] arenaBlockers;
    [SerializeField] private GameObject fogObject;
    /// <summary>
    /// FormerlySerializedAs lets values stored under the name alignFogToPlayerPosition load into
    /// this field.
    /// </summary>
    [FormerlySerializedAs("alignFogToPlayerPosition")]
    [SerializeField] private bool alignFogToShadowSpawnPosition = true;

    [Header("Shadow Placeholder")]
    [SerializeField] private GameObject playerShadowObject;
    [SerializeField] private Animator playerShadowAnimator;
    [SerializeField] private FinalShadowBattleSequence finalShadowSequence;
    /// <summary>
    /// When true, Awake and InterruptEncounter leave the shadow object as it is. The routine
    /// activates it directly only when no FinalShadowBattleSequence can be found.
    /// </summary>
    [SerializeField] private bool activateShadowPlaceholder;
    /// <summary>
    /// Both delays use WaitForSecondsRealtime, so they run in real seconds and ignore
    /// Time.timeScale.
    /// </summary>
    [SerializeField] private float delayAfterPotion = 0.75f;
    [SerializeField] private float fogDelay = 1.25f;
    [SerializeField] private bool releasePlayerAfterSpawnRequest = true;
    [SerializeField] private bool playIntroductionTrigger = true;

    [Header("Events")]
    [SerializeField] private FinalShadowEncounterStateEvent onStateChanged;
    [SerializeField] private UnityEvent onFinalEncounterActivated;
    [SerializeField] private UnityEvent onUnknownVoiceDialogueFinished;
    [SerializeField] private UnityEvent onPlayerPotionDrinkStarted;
    [SerializeField] private UnityEvent onPlayerPotionConsumed;
    [SerializeField] private UnityEvent onShadowSpawnRequested;
    [SerializeField] private UnityEvent onFinalBattleStarted;
    [SerializeField] private UnityEvent onFinalBossDefeated;
    [SerializeField] private UnityEvent onEndingRequested;
    [SerializeField] private UnityEvent onEncounterInterrupted;

    /// <summary>
    /// Kept so InterruptEncounter can stop the routine mid-way. The routine clears it when it
    /// finishes.
    /// </summary>
    private Coroutine activeRoutine;
    private PlayerHealth activePlayerHealth;
    /// <summary>
    /// True while this component holds one level of the PlayerStoryLock, so each push is matched by
    /// exactly one pop.
    /// </summary>
    private bool lockApplied;

    /// <summary>
    /// ActivateEncounter runs only while this is Idle, and no method here sets Idle again, so the
    /// encounter can start at most once per component.
    /// </summary>
    public FinalShadowEncounterState State { get; private set; }

    /// <summary>
    /// Editor defaults: takes the first scene object of each type, and the battle sequence from
    /// this same GameObject.
    /// </summary>
    private void Reset()
    {
        dialogueRunner = FindFirstObjectByType<DialogueRunner>();
        potionInventory = FindFirstObjectByType<StoryPotionInventory>();
        playerInputReader = FindFirstObjectByType<PlayerInputReader>();
        playerStoryLock = FindFirstObjectByType<PlayerStoryLock>();
        playerDrinkSequence = FindFirstObjectByType<PotionDrinkSequenceController>();
        finalShadowSequence = GetComponent<FinalShadowBattleSequence>();
    }

    private void Awake()
    {
        if (finalShadowSequence == null)
        {
            finalShadowSequence = GetComponent<FinalShadowBattleSequence>();
        }
        if (fogObject != null)
        {
            fogObject.SetActive(false);
        }
        // The shadow starts hidden unless the placeholder flag is set.
        if (playerShadowObject != null && !activateShadowPlaceholder)
        {
            playerShadowObject.SetActive(false);
        }
    }

    /// <summary>
    /// Resolves the lock, input and health references from the player first, so the trigger path
    /// also gets the death subscription.
    /// </summary>
    public void ActivateFromTrigger(GameObject playerObject)
    {
        ResolvePlayer(playerObject);
        ActivateEncounter();
    }

    [ContextMenu("Final Shadow Encounter/Activate")]
    public void ActivateEncounter()
    {
        if (State != FinalShadowEncounterState.Idle)
        {
            return;
        }
        activeRoutine = StartCoroutine(FinalEncounterRoutine());
    }

    [ContextMenu("Final Shadow Encounter/Start Final Battle")]
    public void StartFinalBattle()
    {
        // Only valid once the routine has reached FinalBattlePending, which means the spawn has
        // been requested.
        if (State != FinalShadowEncounterState.FinalBattlePending)
        {
            return;
        }
        SetState(FinalShadowEncounterState.FinalBattleStarted);
        onFinalBattleStarted?.Invoke();
    }

    [ContextMenu("Final Shadow Encounter/Mark Final Boss Defeated")]
    public void MarkFinalBossDefeated()
    {
        // Valid only after StartFinalBattle.
        if (State != FinalShadowEncounterState.FinalBattleStarted)
        {
            return;
        }
        SetState(FinalShadowEncounterState.FinalBossDefeated);
        onFinalBossDefeated?.Invoke();
    }

    [ContextMenu("Final Shadow Encounter/Request Ending")]
    public void RequestEnding()
    {
        // Valid only after MarkFinalBossDefeated.
        if (State != FinalShadowEncounterState.FinalBossDefeated)
        {
            return;
        }
        SetState(FinalShadowEncounterState.EndingRequested);
        onEndingRequested?.Invoke();
    }

    /// <summary>
    /// Accepted from any state except Completed, including Interrupted. The lock is released before
    /// the state change, so state listeners see the player already unlocked.
    /// </summary>
    public void MarkEncounterCompleted()
    {
        if (State == FinalShadowEncounterState.Completed)
        {
            return;
        }
        ReleasePlayerLockIfNeeded();
        SetState(FinalShadowEncounterState.Completed);
        UnsubscribePlayerDeath();
    }

    [ContextMenu("Final Shadow Encounter/Interrupt")]
    public void InterruptEncounter()
    {
        if (State == FinalShadowEncounterState.Completed ||
            State == FinalShadowEncounterState.Interrupted)
        {
            return;
        }

        // The coroutine is stopped before anything else changes, so none of its later steps can
        // run after the interruption.
        if (activeRoutine != null)
        {
            StopCoroutine(activeRoutine);
            activeRoutine = null;
        }

        dialogueRunner?.StopDialogue();
        playerDrinkSequence?.InterruptDrink();
        // Once the battle has started or the boss is defeated, the shadow stays visible. Before
        // that, it is hidden unless the placeholder flag keeps it.
        if (State != FinalShadowEncounterState.FinalBattleStarted &&
            State != FinalShadowEncounterState.FinalBossDefeated &&
            playerShadowObject != null &&
            !activateShadowPlaceholder)
        {
            playerShadowObject.SetActive(false);
        }
        if (fogObject != null)
        {
            fogObject.SetActive(false);
        }
        HideFinalPotionPrompt();
        ReleasePlayerLockIfNeeded();
        SetState(FinalShadowEncounterState.Interrupted);
        onEncounterInterrupted?.Invoke();
        UnsubscribePlayerDeath();
    }

    private System.Collections.IEnumerator FinalEncounterRoutine()
    {
        SetState(FinalShadowEncounterState.Activated);
        SetArenaBlockers(true);
        ApplyPlayerLock();
        onFinalEncounterActivated?.Invoke();

        SetState(FinalShadowEncounterState.UnknownVoiceDialogue);
        yield return RunDialogue(unknownVoiceDialogue);
        onUnknownVoiceDialogueFinished?.Invoke();
        if (waitForInputBeforeFinalPotion)
        {
            yield return WaitForFinalPotionInput();
        }

        // With no inventory assigned, the consume check is skipped. With an inventory whose
        // consume fails, the encounter is interrupted and the routine ends.
        if (potionInventory != null && !potionInventory.TryConsumeFinalPotion())
        {
            InterruptEncounter();
            yield break;
        }

        SetState(FinalShadowEncounterState.PlayerDrinkingPotion);
        onPlayerPotionDrinkStarted?.Invoke();
        if (playerDrinkSequence != null)
        {
            playerDrinkSequence.StartDrinkSequence();
            // Polls once per frame until the drink sequence reports that it has finished.
            while (playerDrinkSequence.IsDrinking)
            {
                yield return null;
            }
        }

        PlayParticleSystem(positivePotionEffect);
        onPlayerPotionConsumed?.Invoke();
        if (delayAfterPotion > 0f)
        {
            yield return new WaitForSecondsRealtime(delayAfterPotion);
        }

        // Looked up again here in case Awake found nothing.
        if (finalShadowSequence == null)
        {
            finalShadowSequence = GetComponent<FinalShadowBattleSequence>();
        }

        SetState(FinalShadowEncounterState.ShadowSpawnRequested);
        if (fogObject != null)
        {
            // The fog is moved to the spawn point before it is activated, so it never shows at its
            // old position.
            AlignFogObjectToShadowSpawn();
            fogObject.SetActive(true);
            PlayFogParticles(fogObject);
        }
        onShadowSpawnRequested?.Invoke();
        finalShadowSequence?.BeginShadowSpawn();
        // The placeholder is used only as a fallback when no battle sequence exists.
        if (activateShadowPlaceholder && finalShadowSequence == null)
        {
            ActivateShadowPlaceholder();
        }

        // The routine's last state. The encounter stays here until something calls
        // StartFinalBattle.
        SetState(FinalShadowEncounterState.FinalBattlePending);
        if (releasePlayerAfterSpawnRequest)
        {
            ReleasePlayerLockIfNeeded();
        }

        // The fog stays visible for fogDelay real seconds, for example 1.25, and is then hidden.
        // The battle state is left unchanged.
        if (fogDelay > 0f)
        {
            yield return new WaitForSecondsRealtime(fogDelay);
        }
        if (fogObject != null)
        {
            fogObject.SetActive(false);
        }
        activeRoutine = null;
    }

    private System.Collections.IEnumerator WaitForFinalPotionInput()
    {
        ShowFinalPotionPrompt();
        // Skips one frame before checking input, so a press in the frame the prompt appeared does
        // not count.
        yield return null;

        while (!WasInteractPressed())
        {
            yield return null;
        }

        HideFinalPotionPrompt();
    }

    private bool WasInteractPressed()
    {
        if (playerInputReader != null && playerInputReader.InteractPressed)
        {
            return true;
        }

        // Falls back to the keyboard's E key through the Input System. wasPressedThisFrame is true
        // only in the frame of the press, and a missing keyboard counts as not pressed.
        return UnityEngine.InputSystem.Keyboard.current != null
               && UnityEngine.InputSystem.Keyboard.current.eKey.wasPressedThisFrame;
    }

    private void ShowFinalPotionPrompt()
    {
        GameObject promptObject = ResolveFinalPotionPromptObject();
        if (promptObject != null)
        {
            promptObject.SetActive(true);
        }
        if (finalPotionPromptText != null)
        {
            finalPotionPromptText.text = finalPotionPromptMessage;
        }
    }

    private void HideFinalPotionPrompt()
    {
        GameObject promptObject = ResolveFinalPotionPromptObject();
        if (promptObject != null)
        {
            promptObject.SetActive(false);
        }
    }

    /// <summary>
    /// Prefers the prompt root. If no root is set, it uses the text's own GameObject, and it
    /// returns null when neither is set.
    /// </summary>
    private GameObject ResolveFinalPotionPromptObject()
    {
        if (finalPotionPromptRoot != null)
        {
            return finalPotionPromptRoot;
        }
        return finalPotionPromptText != null ? finalPotionPromptText.gameObject : null;
    }

    private static void PlayParticleSystem(ParticleSystem particleSystem)
    {
        if (particleSystem == null)
        {
            return;
        }
        // The object is activated first so that Play takes effect. Play(true) also starts child
        // systems.
        particleSystem.gameObject.SetActive(true);
        particleSystem.Play(true);
    }

    private static void PlayFogParticles(GameObject fogRoot)
    {
        if (fogRoot == null)
        {
            return;
        }

        // Passing true includes inactive children, so fog systems that start disabled are found
        // and activated.
        ParticleSystem[] systems = fogRoot.GetComponentsInChildren<ParticleSystem>(true);
        foreach (ParticleSystem system in systems)
        {
            PlayParticleSystem(system);
        }
    }

    private void AlignFogObjectToShadowSpawn()
    {
        if (!alignFogToShadowSpawnPosition || fogObject == null)
        {
            return;
        }

        // The spawn point comes from the battle sequence if there is one, otherwise from the
        // shadow object. With neither, the fog is not moved.
        Vector3 source;
        if (finalShadowSequence != null)
        {
            source = finalShadowSequence.GetShadowSpawnPosition();
        }
        else if (playerShadowObject != null)
        {
            source = playerShadowObject.transform.position;
        }
        else
        {
            return;
        }

        Transform fogTransform = fogObject.transform;
        Vector3 fogPosition = fogTransform.position;
        // Only X and Z are copied, so the fog keeps its height. For example, a spawn at (4, 0, -2)
        // with fog at y 1.5 moves the fog to (4, 1.5, -2).
        fogTransform.position = new Vector3(source.x, fogPosition.y, source.z);
    }

    private void ActivateShadowPlaceholder()
    {
        if (playerShadowObject != null)
        {
            playerShadowObject.SetActive(true);
        }

        if (!playIntroductionTrigger || playerShadowAnimator == null)
        {
            return;
        }

        // The trigger is set only if the controller defines an "Introduction" parameter of type
        // Trigger.
        foreach (AnimatorControllerParameter parameter in playerShadowAnimator.parameters)
        {
            if (parameter.name == "Introduction" && parameter.type == AnimatorControllerParameterType.Trigger)
            {
                playerShadowAnimator.SetTrigger("Introduction");
                return;
            }
        }
    }

    private System.Collections.IEnumerator RunDialogue(DialogueData dialogueData)
    {
        if (dialogueData == null || dialogueRunner == null)
        {
            yield break;
        }

        bool completed = false;
        // If the runner refuses to start the dialogue, the routine continues at once.
        if (!dialogueRunner.TryStartDialogue(dialogueData, () => completed = true))
        {
            yield break;
        }

        // Ends when the completion callback fires or the runner stops on its own, whichever comes
        // first.
        while (!completed && dialogueRunner.IsRunning)
        {
            yield return null;
        }
    }

    private void ApplyPlayerLock()
    {
        if (playerStoryLock == null || lockApplied)
        {
            return;
        }
        playerStoryLock.PushLock();
        lockApplied = true;
    }

    private void ReleasePlayerLockIfNeeded()
    {
        if (!lockApplied)
        {
            return;
        }
        // The flag is cleared even when no lock component is assigned, so a later ApplyPlayerLock
        // can push again.
        playerStoryLock?.PopLock();
        lockApplied = false;
    }

    private void SetArenaBlockers(bool active)
    {
        if (arenaBlockers == null)
        {
            return;
        }
        foreach (GameObject blocker in arenaBlockers)
        {
            if (blocker != null)
            {
                blocker.SetActive(active);
            }
        }
    }

    private void SetState(FinalShadowEncounterState newState)
    {
        // Assigning the same state again does nothing, so onStateChanged fires only on a real
        // change.
        if (State == newState)
        {
            return;
        }
        State = newState;
        onStateChanged?.Invoke(State);
    }

    private void ResolvePlayer(GameObject playerObject)
    {
        if (playerObject == null)
        {
            return;
        }
        // Fills only references left empty, searching up from the player object.
        if (playerStoryLock == null)
        {
            playerStoryLock = playerObject.GetComponentInParent<PlayerStoryLock>();
        }
        if (playerInputReader == null)
        {
            playerInputReader = playerObject.GetComponentInParent<PlayerInputReader>();
        }

        PlayerHealth health = playerObject.GetComponentInParent<PlayerHealth>();
        // The same health object is not subscribed again, so HandlePlayerDeath cannot be attached
        // twice.
        if (health == null || health == activePlayerHealth)
        {
            return;
        }

        UnsubscribePlayerDeath();
        activePlayerHealth = health;
        activePlayerHealth.OnDeath += HandlePlayerDeath;
    }

    private void HandlePlayerDeath()
    {
        // A death after the battle has started is left to the battle logic. A death in any earlier
        // state interrupts the encounter.
        if (State != FinalShadowEncounterState.FinalBattleStarted &&
            State != FinalShadowEncounterState.FinalBossDefeated &&
            State != FinalShadowEncounterState.EndingRequested)
        {
            InterruptEncounter();
        }
    }

    private void UnsubscribePlayerDeath()
    {
        if (activePlayerHealth == null)
        {
            return;
        }
        activePlayerHealth.OnDeath -= HandlePlayerDeath;
        activePlayerHealth = null;
    }

    /// <summary>
    /// Drops the death subscription and the lock without changing State.
    /// </summary>
    private void OnDisable()
    {
        UnsubscribePlayerDeath();
        ReleasePlayerLockIfNeeded();
    }
}
