/*
 * Drives a story encounter with an NPC as a state machine. Activation plays an intro dialogue and
 * requests a joint battle; outside code then reports the battle done, and an after-battle dialogue
 * leads to waiting until the player, near enough, presses interact to hand over a potion. The NPC
 * then drinks it, a warning dialogue plays and a transformation is requested. Each step runs as a
 * coroutine kept in activeRoutine so an interrupt can stop it, and every state change goes through
 * SetState, which raises onStateChanged and refreshes the prompt. The player's death interrupts an
 * unfinished encounter through a subscription made when the player is resolved.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public sealed class ConsequenceEncounterStateEvent : UnityEvent<ConsequenceEncounterState>
{
}

[DisallowMultipleComponent]
public sealed class ConsequenceEncounterController : MonoBehaviour
{
    [Header("Dialogue")]
    [SerializeField]
    private DialogueRunner dialogueRunner;

    [SerializeField]
    private DialogueData introDialogue;

    [SerializeField]
    private DialogueData afterBattleDialogue;

    [SerializeField]
    private DialogueData warningDialogue;

    [Header("Potion")]
    [SerializeField]
    private StoryPotionInventory potionInventory;

    [SerializeField]
    private PotionDrinkSequenceController npcDrinkSequence;

    [SerializeField]
    private PlayerInputReader playerInputReader;

    [SerializeField]
    private bool requirePlayerInsideForPotion = true;

    [SerializeField]
    private NpcTransformationSequence transformationSequence;

    [SerializeField]
    private bool autoRequestTransformationAfterWarning = true;

    [Header("Interaction Prompt")]
    [SerializeField]
    private Transform interactionCenter;

    [SerializeField]
    [Min(0f)]
    private float interactionRadius = 2f;

    [SerializeField]
    private GameObject interactionPromptRoot;

    [SerializeField]
    private TMP_Text interactionPromptText;

    [SerializeField]
    private string interactionPromptMessage = "Нажмите [E]";

    [SerializeField]
    private Color promptBaseColor = Color.white;

    [SerializeField]
    private Color promptHighlightColor = new Color(1f, 0.86f, 0.25f);

    [SerializeField]
    private float promptPulseSpeed = 4f;

    [Header("Events")]
    [SerializeField]
    private ConsequenceEncounterStateEvent onStateChanged;

    [SerializeField]
    private UnityEvent onJointBattleRequested;

    [SerializeField]
    private UnityEvent onJointBattleCompleted;

    [SerializeField]
    private UnityEvent onPotionDelivered;

    [SerializeField]
    private UnityEvent onTransformationRequested;

    [SerializeField]
    private UnityEvent onEncounterCompleted;

    [SerializeField]
    private UnityEvent onEncounterInterrupted;

    /// <summary>
    /// The step coroutine now running, or null between steps while the encounter waits on outside
    /// calls such as MarkJointBattleCompleted.
    /// </summary>
    private Coroutine activeRoutine;
    private PlayerHealth activePlayerHealth;
    private Transform activePlayerTransform;
    /// <summary>
    /// Set by trigger callbacks; the proximity check reads it only when interactionRadius is zero.
    /// </summary>
    private bool playerInside;
    /// <summary>
    /// Set once a potion is handed over, so later interact presses cannot consume another one.
    /// </summary>
    private bool potionDelivered;

    public ConsequenceEncounterState State { get; private set; }

    public bool PotionDelivered => potionDelivered;

    private void Reset()
    {
        dialogueRunner = FindFirstObjectByType<DialogueRunner>();
        potionInventory = FindFirstObjectByType<StoryPotionInventory>();
        playerInputReader = FindFirstObjectByType<PlayerInputReader>();
        npcDrinkSequence = GetComponent<PotionDrinkSequenceController>();
        transformationSequence = GetComponent<NpcTransformationSequence>();
    }

    private void Awake()
    {
        if (transformationSequence == null)
        {
            transformationSequence = GetComponent<NpcTransformationSequence>();
        }

        HideInteractionPrompt();
    }

    private void Update()
    {
        // The prompt is refreshed every frame so its pulse animates and it follows the player's
        // distance, even in states where input is ignored.
        UpdateInteractionPrompt();

        if (State != ConsequenceEncounterState.WaitingForPotion)
        {
            return;
        }

        if (requirePlayerInsideForPotion && !IsPlayerCloseEnoughForPotion())
        {
            return;
        }

        // InteractPressed is polled once per frame; TryGivePotion repeats the state and duplicate
        // checks itself.
        if (playerInputReader != null && playerInputReader.InteractPressed)
        {
            TryGivePotion();
        }
    }

    public void ActivateFromTrigger(GameObject playerObject)
    {
        playerInside = true;
        ResolvePlayer(playerObject);
        ActivateEncounter();
    }

    public void SetPlayerInside(bool inside, GameObject playerObject)
    {
        playerInside = inside;

        // Leaving changes only the inside flag; the last resolved player transform and death
        // subscription are kept.
        if (inside)
        {
            ResolvePlayer(playerObject);
        }

        UpdateInteractionPrompt();
    }

    [ContextMenu("Story Encounter/Activate")]
    public void ActivateEncounter()
    {
        // Only starts from Inactive, so repeated trigger entries cannot restart a running or
        // finished encounter.
        if (State != ConsequenceEncounterState.Inactive)
        {
            return;
        }

        activeRoutine = StartCoroutine(ActivationRoutine());
    }

    [ContextMenu("Story Encounter/Mark Joint Battle Completed")]
    public void MarkJointBattleCompleted()
    {
        if (State != ConsequenceEncounterState.FightingTogether)
        {
            return;
        }

        onJointBattleCompleted?.Invoke();
        StartManagedRoutine(AfterBattleRoutine());
    }

    [ContextMenu("Story Encounter/Try Give Potion")]
    public bool TryGivePotion()
    {
        if (State != ConsequenceEncounterState.WaitingForPotion || potionDelivered)
        {
            return false;
        }

        // With no inventory assigned, the potion counts as given without consuming anything; a
        // failed consume leaves the state untouched so the player can try again.
        if (potionInventory != null && !potionInventory.TryConsumePotion())
        {
            return false;
        }

        potionDelivered = true;
        HideInteractionPrompt();
        onPotionDelivered?.Invoke();
        StartManagedRoutine(GivePotionRoutine());
        return true;
    }

    [ContextMenu("Story Encounter/Request Transformation")]
    public void RequestTransformation()
    {
        if (State != ConsequenceEncounterState.ReadyForTransformation)
        {
            Debug.LogWarning($"Cannot request transformation while encounter state is {State}.", this);
            return;
        }

        if (transformationSequence == null)
        {
            transformationSequence = GetComponent<NpcTransformationSequence>();
        }

        if (transformationSequence == null)
        {
            Debug.LogError("Cannot transform NPC because NpcTransformationSequence is not assigned.", this);
            return;
        }

        // State becomes Transforming before the event and the sequence call, so callbacks from
        // them see the new state and MarkConsequenceBattleStarted accepts it.
        SetState(ConsequenceEncounterState.Transforming);
        onTransformationRequested?.Invoke();
        transformationSequence.BeginTransformation();
    }

    public void MarkConsequenceBattleStarted()
    {
        // ReadyForTransformation is accepted too, so the consequence battle can start even if the
        // transformation was never requested.
        if (State == ConsequenceEncounterState.Transforming ||
            State == ConsequenceEncounterState.ReadyForTransformation)
        {
            SetState(ConsequenceEncounterState.FightingConsequence);
        }
    }

    public void MarkEncounterCompleted()
    {
        if (State == ConsequenceEncounterState.Completed)
        {
            return;
        }

        SetState(ConsequenceEncounterState.Completed);
        onEncounterCompleted?.Invoke();
        // Completion drops the death subscription, so a later death has no effect on this
        // encounter.
        UnsubscribePlayerDeath();
    }

    [ContextMenu("Story Encounter/Interrupt")]
    public void InterruptEncounter()
    {
        if (State == ConsequenceEncounterState.Completed ||
            State == ConsequenceEncounterState.Interrupted)
        {
            return;
        }

        // The step coroutine is stopped first so it cannot move the state on once Interrupted is
        // set.
        if (activeRoutine != null)
        {
            StopCoroutine(activeRoutine);
            activeRoutine = null;
        }

        // StopDialogue clears the runner's completion callback without calling it; the step
        // routine that waited on it has already been stopped above.
        dialogueRunner?.StopDialogue();
        npcDrinkSequence?.InterruptDrink();
        SetState(ConsequenceEncounterState.Interrupted);
        onEncounterInterrupted?.Invoke();
        UnsubscribePlayerDeath();
    }

    private IEnumerator ActivationRoutine()
    {
        SetState(ConsequenceEncounterState.Activating);
        yield return null;

        SetState(ConsequenceEncounterState.IntroDialogue);
        yield return RunDialogue(introDialogue);

        SetState(ConsequenceEncounterState.FightingTogether);
        // The routine ends here; the encounter then waits in FightingTogether for
        // MarkJointBattleCompleted.
        onJointBattleRequested?.Invoke();
        activeRoutine = null;
    }

    private IEnumerator AfterBattleRoutine()
    {
        SetState(ConsequenceEncounterState.AfterBattleDialogue);
        yield return RunDialogue(afterBattleDialogue);

        SetState(ConsequenceEncounterState.WaitingForPotion);
        activeRoutine = null;
    }

    private IEnumerator GivePotionRoutine()
    {
        SetState(ConsequenceEncounterState.GivingPotion);
        yield return null;

        SetState(ConsequenceEncounterState.DrinkingPotion);
        if (npcDrinkSequence != null)
        {
            npcDrinkSequence.StartDrinkSequence();

            // Polled each frame; without a drink sequence, the warning dialogue follows at once.
            while (npcDrinkSequence.IsDrinking)
            {
                yield return null;
            }
        }

        SetState(ConsequenceEncounterState.WarningDialogue);
        yield return RunDialogue(warningDialogue);

        SetState(ConsequenceEncounterState.ReadyForTransformation);
        // activeRoutine is cleared before the request, so this routine no longer counts as the
        // active step while the transformation starts.
        activeRoutine = null;

        if (autoRequestTransformationAfterWarning)
        {
            RequestTransformation();
        }
    }

    private IEnumerator RunDialogue(DialogueData dialogueData)
    {
        // A missing dialogue or runner skips the step, so the encounter still advances.
        if (dialogueData == null || dialogueRunner == null)
        {
            yield break;
        }

        var completed = false;

        if (!dialogueRunner.TryStartDialogue(
                dialogueData,
                () => completed = true))
        {
            // If the runner refuses, for example because another dialogue is already running, the
            // step is skipped rather than waited on.
            yield break;
        }

        // Also ends when the runner stops without completing, as after StopDialogue, because its
        // callback is then never invoked.
        while (!completed && dialogueRunner.IsRunning)
        {
            yield return null;
        }
    }

    private void StartManagedRoutine(IEnumerator routine)
    {
        if (activeRoutine != null)
        {
            StopCoroutine(activeRoutine);
        }

        activeRoutine = StartCoroutine(routine);
    }

    private void SetState(ConsequenceEncounterState newState)
    {
        if (State == newState)
        {
            return;
        }

        State = newState;
        onStateChanged?.Invoke(State);
        UpdateInteractionPrompt();
    }

    private void UpdateInteractionPrompt()
    {
        // The prompt shows only while the potion is awaited, has not been given yet and, if
        // required, the player is near enough.
        if (State == ConsequenceEncounterState.WaitingForPotion &&
            !potionDelivered &&
            (!requirePlayerInsideForPotion || IsPlayerCloseEnoughForPotion()))
        {
            ShowInteractionPrompt();
            PulseInteractionPrompt();
            return;
        }

        HideInteractionPrompt();
    }

    private void ShowInteractionPrompt()
    {
        var promptObject = ResolvePromptObject();

        if (promptObject != null && !promptObject.activeSelf)
        {
            promptObject.SetActive(true);
        }

        if (interactionPromptText != null)
        {
            interactionPromptText.text = interactionPromptMessage;
        }
    }

    private void HideInteractionPrompt()
    {
        var promptObject = ResolvePromptObject();

        if (promptObject != null && promptObject.activeSelf)
        {
            promptObject.SetActive(false);
        }
    }

    private void PulseInteractionPrompt()
    {
        if (interactionPromptText == null ||
            promptPulseSpeed <= 0f)
        {
            return;
        }

        // The sine is mapped from -1..1 to 0..1; at speed 4 one pulse lasts about 1.57 s of
        // unscaled time, so it keeps running when the time scale is zero.
        var normalizedPulse = (Mathf.Sin(Time.unscaledTime * promptPulseSpeed) + 1f) * 0.5f;
        interactionPromptText.color = Color.Lerp(
            promptBaseColor,
            promptHighlightColor,
            normalizedPulse);
    }

    private GameObject ResolvePromptObject()
    {
        if (interactionPromptRoot != null)
        {
            return interactionPromptRoot;
        }

        // Without a root object the text object itself is toggled; with neither assigned, show and
        // hide do nothing.
        return interactionPromptText != null ? interactionPromptText.gameObject : null;
    }

    private bool IsPlayerCloseEnoughForPotion()
    {
        if (activePlayerTransform == null)
        {
            // When no player has come through a trigger, the first PlayerMovement in the scene
            // stands in for the player.
            var playerMovement = FindFirstObjectByType<PlayerMovement>();

            if (playerMovement != null)
            {
                activePlayerTransform = playerMovement.transform;
            }
        }

        if (activePlayerTransform == null)
        {
            return false;
        }

        var center = interactionCenter != null ? interactionCenter : transform;
        var radius = Mathf.Max(0f, interactionRadius);

        // A radius of zero uses the trigger flag instead of distance; with radius 2, a player 1.5
        // units from the center is close enough and one 2.5 units away is not.
        return radius <= 0f
            ? playerInside
            : Vector3.Distance(center.position, activePlayerTransform.position) <= radius;
    }

    private void ResolvePlayer(GameObject playerObject)
    {
        if (playerObject == null)
        {
            return;
        }

        activePlayerTransform = playerObject.transform;

        if (playerInputReader == null)
        {
            playerInputReader = playerObject.GetComponentInParent<PlayerInputReader>();
        }

        var playerHealth = playerObject.GetComponentInParent<PlayerHealth>();

        // Resolving the same player again keeps the existing subscription, so HandlePlayerDeath is
        // not attached twice.
        if (playerHealth == null || playerHealth == activePlayerHealth)
        {
            return;
        }

        // A different player replaces the old subscription rather than adding a second one.
        UnsubscribePlayerDeath();
        activePlayerHealth = playerHealth;
        activePlayerHealth.OnDeath += HandlePlayerDeath;
    }

    private void HandlePlayerDeath()
    {
        // A death after completion is ignored; InterruptEncounter also ignores an encounter that
        // is already interrupted.
        if (State != ConsequenceEncounterState.Completed)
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

    private void OnDisable()
    {
        UnsubscribePlayerDeath();
    }
}
