/*
 * One line of a dialogue, stored in a DialogueData asset's lines array, with optional overrides
 * for speaker, portrait and voice clip.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class DialogueLine
{
    [SerializeField]
    private string speakerOverride;

    [TextArea(2, 6)]
    [SerializeField]
    private string text;

    [SerializeField]
    private Sprite portraitOverride;

    [SerializeField]
    private AudioClip voiceClipOverride;

    /// <summary>
    /// When false, the runner uses the dialogue's waitForInput and autoAdvanceDelay and ignores
    /// this line's own values.
    /// </summary>
    [SerializeField]
    private bool overrideTiming;

    [SerializeField]
    private bool waitForInput = true;

    [Min(0f)]
    [SerializeField]
    private float autoAdvanceDelay = 2f;

    public string SpeakerOverride => speakerOverride;
    public string Text => text;
    public Sprite PortraitOverride => portraitOverride;
    public AudioClip VoiceClipOverride => voiceClipOverride;
    public bool OverrideTiming => overrideTiming;
    public bool WaitForInput => waitForInput;
    public float AutoAdvanceDelay => autoAdvanceDelay;
}
