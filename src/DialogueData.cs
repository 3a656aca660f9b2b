/*
 * Asset describing one dialogue: speaker defaults, a summary, timing defaults and the ordered
 * lines that DialogueRunner plays; the runner also reads blockPlayer to push a player lock while
 * the dialogue runs.
 */
using System;
using UnityEngine;

[CreateAssetMenu(
    fileName = "DialogueData",
    menuName = "Delivery Potion/Story/Dialogue Data")]
public sealed class DialogueData : ScriptableObject
{
    [SerializeField]
    private string dialogueId;

    [SerializeField]
    private string speakerName = "Unknown Voice";

    [TextArea(2, 5)]
    [SerializeField]
    private string summary;

    [SerializeField]
    private Sprite portrait;

    [SerializeField]
    private AudioClip voiceClip;

    [SerializeField]
    private bool visibleSpeaker = true;

    [SerializeField]
    private bool blockPlayer = true;

    /// <summary>
    /// When set, the runner advances every line on its delay and ignores each line's wait flag; the
    /// summary-only path does not check this flag.
    /// </summary>
    [SerializeField]
    private bool autoAdvance;

    [SerializeField]
    private bool waitForInput = true;

    [Min(0f)]
    [SerializeField]
    private float autoAdvanceDelay = 2f;

    /// <summary>
    /// An empty or null array makes the runner show the summary instead.
    /// </summary>
    [SerializeField]
    private DialogueLine[] lines = Array.Empty<DialogueLine>();

    public string DialogueId => dialogueId;
    public string SpeakerName => speakerName;
    public string Summary => summary;
    public Sprite Portrait => portrait;
    public AudioClip VoiceClip => voiceClip;
    public bool VisibleSpeaker => visibleSpeaker;
    public bool BlockPlayer => blockPlayer;
    public bool AutoAdvance => autoAdvance;
    public bool WaitForInput => waitForInput;
    public float AutoAdvanceDelay => autoAdvanceDelay;
    public DialogueLine[] Lines => lines;
}
