/*
 * Plays a DialogueData asset one line at a time in a coroutine, showing each line through the UI,
 * raising events and waiting between lines for interact input, a timer or the end of the
 * typewriter effect. Only one dialogue runs at a time. Its optional completion callback fires only
 * when the dialogue finishes on its own; StopDialogue and OnDisable end it with just the
 * interrupted event. A story lock is pushed for dialogues that block the player and popped once on
 * either path.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public sealed class DialogueDataEvent : UnityEvent<DialogueData>
{
}

[Serializable]
public sealed class DialogueLineEvent : UnityEvent<DialogueLine>
{
}

[DisallowMultipleComponent]
public sealed class DialogueRunner : MonoBehaviour
{
    [SerializeField]
    private PlayerInputReader inputReader;

    [SerializeField]
    private PlayerStoryLock playerStoryLock;

    [SerializeField]
    private DialogueUI dialogueUI;

    [SerializeField]
    private bool logLinesToConsole = true;

    [SerializeField]
    private bool autoAdvanceAfterTypewriter = true;

    [Min(0f)]
    [SerializeField]
    private float autoAdvanceAfterTypewriterDelay = 0.65f;

    [Header("Events")]
    [SerializeField]
    private DialogueDataEvent onDialogueStarted;

    [SerializeField]
    private DialogueLineEvent onLineStarted;

    [SerializeField]
    private UnityEvent onDialogueCompleted;

    [SerializeField]
    private UnityEvent onDialogueInterrupted;

    private Coroutine dialogueRoutine;
    private Action completionCallback;
    /// <summary>
    /// Records that this runner pushed a lock, so it pops only what it pushed.
    /// </summary>
    private bool lockApplied;

    public bool IsRunning => dialogueRoutine != null;
    public DialogueData CurrentDialogue { get; private set; }

    private void Reset()
    {
        inputReader = FindFirstObjectByType<PlayerInputReader>();
        playerStoryLock = FindFirstObjectByType<PlayerStoryLock>();
        dialogueUI = FindFirstObjectByType<DialogueUI>();
    }

    private void Awake()
    {
        if (dialogueUI == null)
        {
            dialogueUI = FindFirstObjectByType<DialogueUI>();
        }
    }

    public bool TryStartDialogue(DialogueData dialogueData, Action onComplete = null)
    {
        // A second dialogue is refused while one runs; the caller gets false and its callback is
        // never stored.
        if (dialogueData == null || IsRunning)
        {
            return false;
        }

        completionCallback = onComplete;
        dialogueRoutine = StartCoroutine(RunDialogue(dialogueData));
        return true;
    }

    public void StopDialogue()
    {
        if (dialogueRoutine == null)
        {
            return;
        }

        StopCoroutine(dialogueRoutine);
        dialogueRoutine = null;
        CurrentDialogue = null;
        ReleaseLockIfNeeded();
        dialogueUI?.HideDialogue();
        // The callback is dropped without being invoked, so callers waiting on it must also watch
        // IsRunning.
        completionCallback = null;
        onDialogueInterrupted?.Invoke();
    }

    private IEnumerator RunDialogue(DialogueData dialogueData)
    {
        CurrentDialogue = dialogueData;

        if (dialogueData.BlockPlayer && playerStoryLock != null)
        {
            playerStoryLock.PushLock();
            lockApplied = true;
        }

        onDialogueStarted?.Invoke(dialogueData);
        dialogueUI?.ShowDialogue(dialogueData);

        var lines = dialogueData.Lines;

        if (lines == null || lines.Length == 0)
        {
            dialogueUI?.ShowSummary(dialogueData);
            yield return WaitForDialogueAdvance(
                dialogueData.WaitForInput,
                dialogueData.AutoAdvanceDelay);
        }
        else
        {
            foreach (var line in lines)
            {
                if (line == null)
                {
                    continue;
                }

                dialogueUI?.ShowLine(line);
                onLineStarted?.Invoke(line);
                LogLine(dialogueData, line);

                var waitForInput = line.OverrideTiming
                    ? line.WaitForInput
                    : dialogueData.WaitForInput;

                var delay = line.OverrideTiming
                    ? line.AutoAdvanceDelay
                    : dialogueData.AutoAdvanceDelay;

                // Dialogue-level AutoAdvance turns every line into a timed one.
                yield return WaitForDialogueAdvance(
                    waitForInput && !dialogueData.AutoAdvance,
                    delay);
            }
        }

        // State is cleared before any callback, so IsRunning is already false and the callback can
        // start another dialogue.
        dialogueRoutine = null;
        CurrentDialogue = null;
        ReleaseLockIfNeeded();
        dialogueUI?.HideDialogue();
        onDialogueCompleted?.Invoke();

        // The callback is copied and the field cleared first, so a dialogue started inside it
        // keeps its own callback.
        var callback = completionCallback;
        completionCallback = null;
        callback?.Invoke();
    }

    private IEnumerator WaitForDialogueAdvance(bool waitForInput, float delay)
    {
        if (!waitForInput)
        {
            // Timed waits use WaitForSeconds and so follow the time scale, unlike the typewriter
            // delay below.
            yield return new WaitForSeconds(Mathf.Max(0f, delay));
            yield break;
        }

        // Skipping a frame keeps the press that advanced the previous line from also ending this
        // one.
        yield return null;

        while (true)
        {
            if (WasInteractPressed())
            {
                if (dialogueUI != null && dialogueUI.IsTyping)
                {
                    dialogueUI.CompleteCurrentLine();
                    // The press that completed the text must not also cut the delay that follows.
                    yield return null;
                }
                else
                {
                    yield break;
                }
            }

            // Once the text has finished typing, the line advances by itself after a short delay
            // even when waiting for input, unless this option is off or no UI is assigned.
            if (autoAdvanceAfterTypewriter &&
                dialogueUI != null &&
                !dialogueUI.IsTyping)
            {
                yield return WaitForAutoAdvanceDelay();
                yield break;
            }

            yield return null;
        }
    }

    private IEnumerator WaitForAutoAdvanceDelay()
    {
        var elapsed = 0f;
        // Counted in unscaled time, so the default 0.65 s passes even when the game is paused; a
        // press ends it early.
        var delay = Mathf.Max(0f, autoAdvanceAfterTypewriterDelay);

        while (elapsed < delay)
        {
            if (WasInteractPressed())
            {
                yield break;
            }

            elapsed += Time.unscaledDeltaTime;
            yield return null;
        }
    }

    private bool WasInteractPressed()
    {
        if (inputReader != null && inputReader.InteractPressed)
        {
            return true;
        }

        // The E key is read straight from the Input System as a fallback to the input reader.
        return UnityEngine.InputSystem.Keyboard.current != null &&
               UnityEngine.InputSystem.Keyboard.current.eKey.wasPressedThisFrame;
    }

    private void LogLine(DialogueData dialogueData, DialogueLine line)
    {
        if (!logLinesToConsole)
        {
            return;
        }

        var speakerName = string.IsNullOrWhiteSpace(line.SpeakerOverride)
            ? dialogueData.SpeakerName
            : line.SpeakerOverride;

        Debug.Log(
            $"Dialogue [{dialogueData.DialogueId}] {speakerName}: {line.Text}",
            this);
    }

    private void ReleaseLockIfNeeded()
    {
        if (!lockApplied)
        {
            return;
        }

        playerStoryLock?.PopLock();
        lockApplied = false;
    }

    private void OnDisable()
    {
        // Disabling ends a running dialogue as an interruption, which releases the lock and hides
        // the UI.
        StopDialogue();
    }
}
