/*
 * Drives an on-screen dialogue box. ShowDialogue opens the panel and fades it in. ShowLine or
 * ShowSummary then reveals text one character at a time, with optional typing sounds;
 * CompleteCurrentLine shows the rest at once and HideDialogue fades the box out. The dialogue
 * passed to ShowDialogue stays in currentDialogue and supplies the fallback speaker, portrait and
 * voice clip for later lines, so ShowDialogue is expected before ShowLine. Typing and fading each
 * run as a single coroutine kept in a field, and a new call stops the old one; both use unscaled
 * time, so they keep running while Time.timeScale is 0.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public sealed class DialogueUI : MonoBehaviour
{
    /// <summary>
    /// Any of these may be left empty. With rootPanel set, EnsureRuntimeUi only adds a missing
    /// CanvasGroup and AudioSource to it. With rootPanel empty, it builds a whole panel and
    /// overwrites these references.
    /// </summary>
    [Header("Optional Existing UI")]
    [SerializeField] private GameObject rootPanel;
    [SerializeField] private CanvasGroup rootCanvasGroup;
    [SerializeField] private TMP_Text speakerNameText;
    [SerializeField] private TMP_Text dialogueText;
    [SerializeField] private Image portraitImage;
    [SerializeField] private AudioSource typingAudioSource;
    [SerializeField] private AudioClip defaultTypingClip;
    [Header("Typewriter")]
    [SerializeField] private float charactersPerSecond = 45f;
    [SerializeField] private bool useDialogueVoiceClip = true;
    [Min(1)]
    [SerializeField] private int playSoundEveryCharacters = 2;
    [Header("Fade")]
    [SerializeField] private bool hideOnAwake = true;
    [SerializeField] private float fadeDuration = 0.18f;
    /// <summary>
    /// Set by ShowDialogue and cleared by HideDialogue; ShowLine and ResolveLineClip fall back to
    /// it for the name, portrait and clip.
    /// </summary>
    private DialogueData currentDialogue;
    private Coroutine fadeRoutine;
    private Coroutine typeRoutine;
    private AudioClip currentLineClip;
    /// <summary>
    /// Kept so CompleteCurrentLine can show the whole text after stopping the typing coroutine.
    /// </summary>
    private string currentFullText = string.Empty;
    /// <summary>
    /// True while TypeText is revealing characters; CompleteCurrentLine and HideDialogue reset it
    /// when they stop the coroutine early.
    /// </summary>
    public bool IsTyping { get; private set; }

    private void Awake()
    {
        // Runs before the alpha is set so that a generated panel already has its CanvasGroup to
        // hide.
        EnsureRuntimeUi();

        if (hideOnAwake)
        {
            SetAlpha(0f);
        }
    }

    public void ShowDialogue(DialogueData dialogueData)
    {
        currentDialogue = dialogueData;
        EnsureRuntimeUi();
        // HideDialogue only fades and never deactivates the panel, so this matters only when the
        // panel was made inactive some other way.
        SetPanelActive(true);

        if (dialogueText != null)
        {
            // Clears the previous conversation's text so it does not show during the fade-in
            // before the first line arrives.
            dialogueText.text = string.Empty;
            dialogueText.maxVisibleCharacters = 0;
        }

        SetSpeaker(dialogueData);
        SetPortrait(dialogueData != null ? dialogueData.Portrait : null);
        FadeTo(1f);
    }

    public void ShowLine(DialogueLine line)
    {
        EnsureRuntimeUi();
        if (line == null)
        {
            return;
        }

        SetSpeaker(line);
        // The line's portrait override wins, then the dialogue's portrait; a null result hides the
        // image.
        SetPortrait(line.PortraitOverride != null ? line.PortraitOverride : currentDialogue?.Portrait);
        currentLineClip = ResolveLineClip(line);

        // Stopping the old typewriter keeps two coroutines from writing to the same text. The
        // field is not cleared here because it is reassigned two lines below.
        if (typeRoutine != null)
        {
            StopCoroutine(typeRoutine);
        }

        currentFullText = line.Text ?? string.Empty;
        typeRoutine = StartCoroutine(TypeText(currentFullText));
    }

    public void ShowSummary(DialogueData dialogueData)
    {
        EnsureRuntimeUi();
        if (dialogueData == null)
        {
            return;
        }

        SetSpeaker(dialogueData);
        SetPortrait(dialogueData.Portrait);
        // Unlike ShowLine, this uses the dialogue's voice clip even when useDialogueVoiceClip is
        // off.
        currentLineClip = dialogueData.VoiceClip != null ? dialogueData.VoiceClip : defaultTypingClip;

        if (typeRoutine != null)
        {
            StopCoroutine(typeRoutine);
        }

        currentFullText = dialogueData.Summary ?? string.Empty;
        typeRoutine = StartCoroutine(TypeText(currentFullText));
    }

    public void HideDialogue()
    {
        // Text already revealed stays on screen while the panel fades out.
        if (typeRoutine != null)
        {
            StopCoroutine(typeRoutine);
            typeRoutine = null;
        }

        IsTyping = false;
        currentDialogue = null;
        FadeTo(0f);
    }

    /// <summary>
    /// Does nothing unless a line is typing; otherwise it stops the typewriter and shows the full
    /// text.
    /// </summary>
    public void CompleteCurrentLine()
    {
        if (!IsTyping)
        {
            return;
        }

        if (typeRoutine != null)
        {
            StopCoroutine(typeRoutine);
            typeRoutine = null;
        }

        if (dialogueText != null)
        {
            dialogueText.text = currentFullText;
            // int.MaxValue removes the reveal limit entirely.
            dialogueText.maxVisibleCharacters = int.MaxValue;
        }

        IsTyping = false;
    }

    private IEnumerator TypeText(string text)
    {
        IsTyping = true;
        if (dialogueText == null)
        {
            IsTyping = false;
            yield break;
        }

        // Assigning the full text while showing none lays out every line break up front, so words
        // do not jump between lines as they appear. ForceMeshUpdate fills textInfo now instead of
        // at the end of the frame.
        dialogueText.text = text;
        dialogueText.maxVisibleCharacters = 0;
        dialogueText.ForceMeshUpdate();

        // characterCount counts rendered characters, so rich-text tags do not add to the reveal.
        int totalCharacters = dialogueText.textInfo.characterCount;
        if (totalCharacters <= 0)
        {
            IsTyping = false;
            yield break;
        }

        // At 45 per second this is about 0.0222 s. At 60 fps (0.0167 s frames) some frames reveal
        // nothing and some reveal one character. At 20 fps (0.05 s) each frame reveals two,
        // leaving about 0.0056 s in timer.
        float secondsPerCharacter = 1f / Mathf.Max(1f, charactersPerSecond);
        float timer = 0f;
        int visibleCharacters = 0;

        while (visibleCharacters < totalCharacters)
        {
            timer += Time.unscaledDeltaTime;
            // On slow frames this reveals several characters, carrying the leftover time forward
            // so the average rate holds; one frame may therefore trigger several sounds.
            while (timer >= secondsPerCharacter && visibleCharacters < totalCharacters)
            {
                timer -= secondsPerCharacter;
                visibleCharacters++;
                dialogueText.maxVisibleCharacters = visibleCharacters;
                PlayTypingSound(visibleCharacters);
            }

            yield return null;
        }

        dialogueText.maxVisibleCharacters = int.MaxValue;
        IsTyping = false;
        typeRoutine = null;
    }

    private void PlayTypingSound(int visibleCharacters)
    {
        if (typingAudioSource == null || currentLineClip == null)
        {
            return;
        }

        // Mathf.Max guards against a zero divisor if the field is set below 1 from code.
        if (visibleCharacters % Mathf.Max(1, playSoundEveryCharacters) != 0)
        {
            return;
        }

        typingAudioSource.PlayOneShot(currentLineClip);
    }

    private AudioClip ResolveLineClip(DialogueLine line)
    {
        // The order is line override, then dialogue clip, then default; with the flag off, only
        // the default clip is used.
        if (useDialogueVoiceClip)
        {
            if (line.VoiceClipOverride != null)
            {
                return line.VoiceClipOverride;
            }

            if (currentDialogue != null && currentDialogue.VoiceClip != null)
            {
                return currentDialogue.VoiceClip;
            }
        }

        return defaultTypingClip;
    }

    private void SetSpeaker(DialogueData dialogueData)
    {
        if (speakerNameText == null)
        {
            return;
        }

        // A null dialogue is treated as having a visible speaker with an empty name.
        bool visibleSpeaker = dialogueData == null || dialogueData.VisibleSpeaker;
        speakerNameText.gameObject.SetActive(visibleSpeaker);
        speakerNameText.text = visibleSpeaker ? (dialogueData?.SpeakerName ?? string.Empty) : string.Empty;
    }

    private void SetSpeaker(DialogueLine line)
    {
        if (speakerNameText == null)
        {
            return;
        }

        // Visibility comes from the current dialogue, not the line. A line's override changes only
        // the name, and a blank or whitespace override falls back to the dialogue's speaker.
        bool visibleSpeaker = currentDialogue == null || currentDialogue.VisibleSpeaker;
        speakerNameText.gameObject.SetActive(visibleSpeaker);

        if (!visibleSpeaker)
        {
            speakerNameText.text = string.Empty;
            return;
        }

        speakerNameText.text = string.IsNullOrWhiteSpace(line.SpeakerOverride)
            ? (currentDialogue?.SpeakerName ?? string.Empty)
            : line.SpeakerOverride;
    }

    private void SetPortrait(Sprite portrait)
    {
        if (portraitImage == null)
        {
            return;
        }

        portraitImage.sprite = portrait;
        portraitImage.gameObject.SetActive(portrait != null);
    }

    private void FadeTo(float targetAlpha)
    {
        // The fade starts from the current alpha, so a fade-out that interrupts a fade-in reverses
        // smoothly from wherever it got to.
        EnsureRuntimeUi();
        if (fadeRoutine != null)
        {
            StopCoroutine(fadeRoutine);
        }

        fadeRoutine = StartCoroutine(FadeCanvasGroup(targetAlpha));
    }

    private IEnumerator FadeCanvasGroup(float targetAlpha)
    {
        // With no CanvasGroup, the start equals the target and SetAlpha does nothing anyway.
        float startAlpha = rootCanvasGroup != null ? rootCanvasGroup.alpha : targetAlpha;
        // The floor keeps elapsed / duration from dividing by zero.
        float duration = Mathf.Max(0.01f, fadeDuration);
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            // elapsed / duration can pass 1 on the last frame; Lerp clamps it, and the line after
            // the loop sets the exact target.
            SetAlpha(Mathf.Lerp(startAlpha, targetAlpha, elapsed / duration));
            yield return null;
        }

        SetAlpha(targetAlpha);
        fadeRoutine = null;
    }

    private void SetAlpha(float alpha)
    {
        if (rootCanvasGroup == null)
        {
            return;
        }

        rootCanvasGroup.alpha = alpha;
        // During a fade-in the panel blocks clicks to whatever is behind it as soon as alpha
        // passes 0.01. Its own controls respond only above 0.95, and at 0 clicks pass through.
        rootCanvasGroup.interactable = alpha > 0.95f;
        rootCanvasGroup.blocksRaycasts = alpha > 0.01f;
    }

    private void SetPanelActive(bool active)
    {
        if (rootPanel != null)
        {
            rootPanel.SetActive(active);
        }
    }

    private void EnsureRuntimeUi()
    {
        // An assigned panel only gets a missing CanvasGroup and AudioSource, reusing existing
        // ones; its texts and image are left as assigned.
        if (rootPanel != null)
        {
            if (rootCanvasGroup == null)
            {
                rootCanvasGroup = rootPanel.GetComponent<CanvasGroup>();
                if (rootCanvasGroup == null)
                {
                    rootCanvasGroup = rootPanel.AddComponent<CanvasGroup>();
                }
            }

            if (typingAudioSource == null)
            {
                typingAudioSource = rootPanel.GetComponent<AudioSource>();
                if (typingAudioSource == null)
                {
                    typingAudioSource = rootPanel.AddComponent<AudioSource>();
                }
            }

            return;
        }

        // Uses whatever Canvas is found first, and creates a screen-space overlay canvas only when
        // none exists.
        Canvas canvas = FindFirstObjectByType<Canvas>();
        if (canvas == null)
        {
            GameObject canvasObject = new GameObject("Dialogue UI Canvas");
            canvas = canvasObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            CanvasScaler scaler = canvasObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            canvasObject.AddComponent<GraphicRaycaster>();
        }

        // The panel is anchored to the bottom centre: 820 by 170 units, raised 34 above the bottom
        // edge.
        rootPanel = new GameObject("Dialogue Panel");
        rootPanel.transform.SetParent(canvas.transform, false);

        RectTransform panelRect = rootPanel.AddComponent<RectTransform>();
        panelRect.anchorMin = new Vector2(0.5f, 0f);
        panelRect.anchorMax = new Vector2(0.5f, 0f);
        panelRect.pivot = new Vector2(0.5f, 0f);
        panelRect.sizeDelta = new Vector2(820f, 170f);
        panelRect.anchoredPosition = new Vector2(0f, 34f);

        Image panelImage = rootPanel.AddComponent<Image>();
        panelImage.color = new Color(0.04f, 0.05f, 0.07f, 0.9f);

        rootCanvasGroup = rootPanel.AddComponent<CanvasGroup>();
        typingAudioSource = rootPanel.AddComponent<AudioSource>();

        // The speaker strip spans from 16 to 48 units below the panel's top edge, inset 28 on each
        // side.
        GameObject speakerObject = CreateTextObject("Speaker Name", rootPanel.transform, out TMP_Text speakerText);
        speakerNameText = speakerText;
        RectTransform speakerRect = speakerObject.GetComponent<RectTransform>();
        speakerRect.anchorMin = new Vector2(0f, 1f);
        speakerRect.anchorMax = new Vector2(1f, 1f);
        speakerRect.pivot = new Vector2(0.5f, 1f);
        speakerRect.offsetMin = new Vector2(28f, -48f);
        speakerRect.offsetMax = new Vector2(-28f, -16f);
        speakerNameText.alignment = TextAlignmentOptions.Left;
        speakerNameText.fontSize = 24f;
        speakerNameText.color = new Color(1f, 0.88f, 0.55f, 1f);

        GameObject dialogueObject = CreateTextObject("Dialogue Text", rootPanel.transform, out TMP_Text bodyText);
        dialogueText = bodyText;
        RectTransform dialogueRect = dialogueObject.GetComponent<RectTransform>();
        dialogueRect.anchorMin = new Vector2(0f, 0f);
        dialogueRect.anchorMax = new Vector2(1f, 1f);
        dialogueRect.offsetMin = new Vector2(28f, 24f);
        // The body fills the rest, with a 24-unit bottom margin and a 58-unit top margin that
        // clears the speaker strip.
        dialogueRect.offsetMax = new Vector2(-28f, -58f);
        dialogueText.alignment = TextAlignmentOptions.TopLeft;
        dialogueText.fontSize = 22f;
        dialogueText.color = Color.white;
        dialogueText.enableWordWrapping = true;
        dialogueText.overflowMode = TextOverflowModes.Ellipsis;
    }

    private static GameObject CreateTextObject(string objectName, Transform parent, out TMP_Text text)
    {
        GameObject textObject = new GameObject(objectName);
        textObject.transform.SetParent(parent, false);
        // Adding RectTransform to a new object replaces its plain Transform, so the caller can set
        // anchors and offsets.
        textObject.AddComponent<RectTransform>();
        text = textObject.AddComponent<TextMeshProUGUI>();
        return textObject;
    }
}
