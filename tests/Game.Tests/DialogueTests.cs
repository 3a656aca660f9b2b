/*
 * Builds dialogue assets and a dialogue runner by hand, then checks frame by frame how a started
 * dialogue types out, advances on E, locks and releases the player, and fades its panel. The
 * Dialogue, Runner and PressE helpers are also used by the final encounter tests to stage story
 * scenes. Each test drives time through Engine.Step and Engine.Run, so every asserted value
 * depends on how many frames or seconds have passed since TryStartDialogue.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Xunit;

public class DialogueTests : TestWorld
{
    /// <summary>A DialogueData asset as the editor saves it.</summary>
    public static DialogueData Dialogue(string speaker, params string[] texts)
    {
        // Each text becomes one DialogueLine. The summary is the speaker plus " says nothing.",
        // which the second test expects to see when no texts are given.
        DialogueData data = ScriptableObject.CreateInstance<DialogueData>();
        Engine.Set(data, "dialogueId", speaker);
        Engine.Set(data, "speakerName", speaker);
        Engine.Set(data, "summary", speaker + " says nothing.");
        DialogueLine[] lines = new DialogueLine[texts.Length];
        for (int i = 0; i < texts.Length; i++)
        {
            lines[i] = new DialogueLine();
            Engine.Set(lines[i], "text", texts[i]);
        }

        Engine.Set(data, "lines", lines);
        return data;
    }

    /// <summary>The scene's dialogue object: a runner and a UI that builds its own panel.</summary>
    public static DialogueRunner Runner(GameObject player)
    {
        GameObject host = new GameObject("Dialogue");
        // The host stays inactive while its components are added and wired, so the runner's two
        // references are in place before its startup runs on SetActive(true).
        host.SetActive(false);
        host.AddComponent<DialogueUI>();
        DialogueRunner runner = host.AddComponent<DialogueRunner>();
        // The runner reads E presses through the player's input reader and locks the player
        // through its story lock, as the first test's IsLocked checks show.
        Engine.Set(runner, "inputReader", player.GetComponent<PlayerInputReader>());
        Engine.Set(runner, "playerStoryLock", player.GetComponent<PlayerStoryLock>());
        host.SetActive(true);
        return runner;
    }

    internal static void PressE()
    {
        // Press and release each get their own frame, making one complete press that the next
        // PressE can repeat.
        Keyboard.current.eKey.Press();
        Engine.Step();
        Keyboard.current.eKey.Release();
        Engine.Step();
    }

    [Fact]
    public void LinesTypeOutCompleteOnEAdvanceAndReleaseThePlayer()
    {
        GameObject player = Player();
        PlayerStoryLock storyLock = player.GetComponent<PlayerStoryLock>();
        DialogueRunner runner = Runner(player);
        DialogueUI ui = runner.GetComponent<DialogueUI>();
        CanvasGroup group = Engine.Get<CanvasGroup>(ui, "rootCanvasGroup");
        TMP_Text speaker = Engine.Get<TMP_Text>(ui, "speakerNameText");
        TMP_Text body = Engine.Get<TMP_Text>(ui, "dialogueText");
        Engine.Step();
        int completions = 0;

        // A second TryStartDialogue while one is running returns false and leaves the first
        // dialogue showing, as the speaker and body checks confirm.
        Assert.True(runner.TryStartDialogue(Dialogue("Rowan", "First line of the tale.", "Second line."), () => completions++));
        Assert.False(runner.TryStartDialogue(Dialogue("Other", "x")));
        Engine.Step();
        Engine.Step();
        Assert.True(storyLock.IsLocked);
        // Two frames in, the panel is mid fade-in, with alpha neither 0 nor 1.
        Assert.InRange(group.alpha, 0.01f, 0.99f);
        Assert.Equal("Rowan", speaker.text);
        Assert.Equal("First line of the tale.", body.text);
        // Typing reveals characters through maxVisibleCharacters. The first line has 23
        // characters, so a count from 1 to 22 means typing has begun but not finished, and a later
        // frame must show more.
        int shown = body.maxVisibleCharacters;
        Engine.Step();
        Assert.InRange(shown, 1, 22);
        Assert.True(body.maxVisibleCharacters > shown);

        // E during typing completes the current line at once rather than advancing:
        // maxVisibleCharacters jumps to int.MaxValue and the same text stays.
        PressE();
        Assert.False(ui.IsTyping);
        Assert.Equal(int.MaxValue, body.maxVisibleCharacters);
        // After 0.5 s the fade-in is done and the first line is still shown. The second line then
        // appears within 0.2 s more without another E, so a completed line moves on by itself
        // after a pause.
        Engine.Run(0.5f);
        Assert.Equal(1f, group.alpha);
        Assert.Equal("First line of the tale.", body.text);
        Engine.Run(0.2f);
        Assert.Equal("Second line.", body.text);
        Assert.True(ui.IsTyping);

        // 0.4 s is enough to type the 12-character second line. The next E ends the dialogue and
        // unlocks the player, and after a 0.3 s fade-out the alpha is 0 and the callback has run
        // once.
        Engine.Run(0.4f);
        Assert.False(ui.IsTyping);
        PressE();
        Assert.False(runner.IsRunning);
        Assert.False(storyLock.IsLocked);
        Engine.Run(0.3f);
        Assert.Equal(0f, group.alpha);
        Assert.Equal(1, completions);
    }

    [Fact]
    public void StopDropsTheCallbackAndEmptyDialogueShowsItsSummaryOnce()
    {
        GameObject player = Player();
        DialogueRunner runner = Runner(player);
        TMP_Text body = Engine.Get<TMP_Text>(runner.GetComponent<DialogueUI>(), "dialogueText");
        int completions = 0, interruptions = 0;
        // The interrupted event is reached by its field name on the runner.
        Engine.Get<UnityEvent>(runner, "onDialogueInterrupted").AddListener(() => interruptions++);

        runner.TryStartDialogue(Dialogue("Rowan", "Never finished."), () => completions++);
        Engine.Step();
        // StopDialogue fires the interrupted event and releases the player but never calls the
        // completion callback, even after two seconds in which any fade or auto-advance could run.
        runner.StopDialogue();
        Engine.Run(2f);
        Assert.Equal((0, 1), (completions, interruptions));
        Assert.False(player.GetComponent<PlayerStoryLock>().IsLocked);

        // A dialogue with no lines shows its summary and ends by itself within two seconds.
        // Completions rising from 0 to 1 also shows the stopped dialogue's callback was dropped
        // for good.
        Assert.True(runner.TryStartDialogue(Dialogue("Voice"), () => completions++));
        Engine.Step();
        Assert.Equal("Voice says nothing.", body.text);
        Engine.Run(2f);
        Assert.Equal(1, completions);
        Assert.False(runner.IsRunning);
    }
}
