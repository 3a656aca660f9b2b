/*
 * Shows a boss name and health bar and keeps them in step with one HealthComponent at a time.
 * ShowBoss subscribes to that component's OnHealthChanged event and pushes its current values at
 * once. HideBoss and OnDisable unsubscribe and hide the panel, so only the last boss shown drives
 * the display. When no root panel is assigned, EnsureRuntimeUi builds a panel, name text, slider
 * and value text under a canvas and stores them in the fields the inspector would otherwise fill.
 * Each widget is optional, and an update writes only to the widgets that are present.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public sealed class BossEncounterPresentation : MonoBehaviour
{
    [Header("Optional Existing UI")]
    [SerializeField] private GameObject rootPanel;
    [SerializeField] private Slider healthSlider;
    [SerializeField] private Image healthFillImage;
    [SerializeField] private TMP_Text bossNameText;
    [SerializeField] private Text legacyBossNameText;
    [SerializeField] private TMP_Text healthValueText;
    [SerializeField] private Text legacyHealthValueText;
    [SerializeField] private string healthFormat = "{0}/{1}";

    /// <summary>
    /// The component whose event is currently subscribed, or null while nothing is shown; HideBoss
    /// needs it to unsubscribe.
    /// </summary>
    private HealthComponent activeHealth;

    private void Awake()
    {
        // Builds the fallback UI before hiding it, so the panel starts inactive whether it came
        // from the scene or was created here.
        EnsureRuntimeUi();
        HideBoss();
    }

    public void ShowBoss(string bossName, HealthComponent health)
    {
        EnsureRuntimeUi();
        // Unsubscribes from any previous boss first, so a second ShowBoss call does not leave the
        // old component updating the bar.
        HideBoss();
        activeHealth = health;

        SetText(bossNameText, legacyBossNameText, bossName);
        if (rootPanel != null)
        {
            rootPanel.SetActive(true);
        }

        if (activeHealth != null)
        {
            activeHealth.OnHealthChanged += HandleHealthChanged;
            // Pushes the current values right away instead of waiting for the next event.
            HandleHealthChanged(activeHealth.CurrentHealth, activeHealth.MaxHealth);
        }
        else
        {
            // With no health component the bar shows empty and the text uses current 0 and max 1,
            // giving "0/1" with the default format.
            HandleHealthChanged(0, 1);
        }
    }

    public void HideBoss()
    {
        if (activeHealth != null)
        {
            activeHealth.OnHealthChanged -= HandleHealthChanged;
            activeHealth = null;
        }

        if (rootPanel != null)
        {
            rootPanel.SetActive(false);
        }
    }

    private void OnDisable()
    {
        HideBoss();
    }

    private void HandleHealthChanged(int current, int max)
    {
        // Divides as floats and guards a max of zero: 250 of 1000 gives 0.25, and max 0 gives 0
        // instead of dividing by zero. Clamp01 then keeps overheal or negative health within 0 to
        // 1.
        float normalized = max > 0 ? (float)current / max : 0f;
        normalized = Mathf.Clamp01(normalized);

        if (healthSlider != null)
        {
            // Forces a 0 to 1 range so the normalized value maps directly, and turns off
            // interaction so the player cannot drag the bar.
            healthSlider.minValue = 0f;
            healthSlider.maxValue = 1f;
            healthSlider.value = normalized;
            healthSlider.interactable = false;
        }

        if (healthFillImage != null)
        {
            healthFillImage.fillAmount = normalized;
        }

        // Formats the raw numbers with the configurable pattern; with the default "{0}/{1}",
        // current 250 and max 1000 become "250/1000".
        string value = string.Format(healthFormat, current, max);
        SetText(healthValueText, legacyHealthValueText, value);
    }

    private void EnsureRuntimeUi()
    {
        // An assigned panel means the UI comes from the scene, so nothing is built; any widget
        // fields left unassigned stay null and are skipped on update.
        if (rootPanel != null)
        {
            return;
        }

        // Reuses the first canvas found and only creates a screen-size-scaled overlay canvas when
        // none exists.
        Canvas canvas = FindFirstObjectByType<Canvas>();
        if (canvas == null)
        {
            GameObject canvasObject = new GameObject("Boss UI Canvas");
            canvas = canvasObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;

            CanvasScaler scaler = canvasObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;

            canvasObject.AddComponent<GraphicRaycaster>();
        }

        rootPanel = new GameObject("Boss Health Panel");
        rootPanel.transform.SetParent(canvas.transform, false);

        RectTransform panelRect = rootPanel.AddComponent<RectTransform>();
        // Anchored and pivoted at top center, the 640 by 96 panel hangs 28 units below the top
        // edge of the canvas.
        panelRect.anchorMin = new Vector2(0.5f, 1f);
        panelRect.anchorMax = new Vector2(0.5f, 1f);
        panelRect.pivot = new Vector2(0.5f, 1f);
        panelRect.sizeDelta = new Vector2(640f, 96f);
        panelRect.anchoredPosition = new Vector2(0f, -28f);

        Image panelImage = rootPanel.AddComponent<Image>();
        panelImage.color = new Color(0.06f, 0.06f, 0.08f, 0.92f);

        GameObject nameObject = CreateTextObject("Boss Name", rootPanel.transform, out TMP_Text createdBossNameText);
        // Generated widgets go into the serialized fields so HandleHealthChanged and SetText find
        // them just like assigned ones.
        bossNameText = createdBossNameText;
        RectTransform nameRect = nameObject.GetComponent<RectTransform>();
        nameRect.anchorMin = new Vector2(0.5f, 1f);
        nameRect.anchorMax = new Vector2(0.5f, 1f);
        nameRect.pivot = new Vector2(0.5f, 1f);
        nameRect.sizeDelta = new Vector2(580f, 30f);
        nameRect.anchoredPosition = new Vector2(0f, -12f);
        bossNameText.alignment = TextAlignmentOptions.Center;
        bossNameText.fontSize = 24f;
        bossNameText.color = Color.white;

        GameObject sliderObject = new GameObject("Boss Health Slider");
        sliderObject.transform.SetParent(rootPanel.transform, false);
        RectTransform sliderRect = sliderObject.AddComponent<RectTransform>();
        sliderRect.anchorMin = new Vector2(0.5f, 0f);
        sliderRect.anchorMax = new Vector2(0.5f, 0f);
        sliderRect.pivot = new Vector2(0.5f, 0f);
        sliderRect.sizeDelta = new Vector2(580f, 24f);
        // Anchored to the bottom at 18 units up with height 24, the slider spans 18 to 42 from the
        // panel bottom; the value text starts at 44, just above it.
        sliderRect.anchoredPosition = new Vector2(0f, 18f);

        Image background = sliderObject.AddComponent<Image>();
        background.color = new Color(0.18f, 0.18f, 0.22f, 1f);

        GameObject fillObject = new GameObject("Fill");
        fillObject.transform.SetParent(sliderObject.transform, false);
        RectTransform fillRect = fillObject.AddComponent<RectTransform>();
        fillRect.anchorMin = new Vector2(0f, 0f);
        fillRect.anchorMax = new Vector2(1f, 1f);
        // Insets the fill 3 units on each side so a strip of the darker background frames it.
        fillRect.offsetMin = new Vector2(3f, 3f);
        fillRect.offsetMax = new Vector2(-3f, -3f);

        Image fillImage = fillObject.AddComponent<Image>();
        fillImage.color = new Color(0.76f, 0.16f, 0.20f, 1f);
        // Filled mode lets fillAmount trim the bar from the right as health falls, alongside the
        // slider driving fillRect.
        fillImage.type = Image.Type.Filled;
        fillImage.fillMethod = Image.FillMethod.Horizontal;
        fillImage.fillOrigin = (int)Image.OriginHorizontal.Left;
        healthFillImage = fillImage;

        Slider slider = sliderObject.AddComponent<Slider>();
        slider.fillRect = fillRect;
        slider.targetGraphic = fillImage;
        healthSlider = slider;

        GameObject valueObject = CreateTextObject("Boss Health Value", rootPanel.transform, out TMP_Text createdHealthValueText);
        healthValueText = createdHealthValueText;
        RectTransform valueRect = valueObject.GetComponent<RectTransform>();
        valueRect.anchorMin = new Vector2(0.5f, 0f);
        valueRect.anchorMax = new Vector2(0.5f, 0f);
        valueRect.pivot = new Vector2(0.5f, 0f);
        valueRect.sizeDelta = new Vector2(580f, 24f);
        valueRect.anchoredPosition = new Vector2(0f, 44f);
        healthValueText.alignment = TextAlignmentOptions.Center;
        healthValueText.fontSize = 18f;
        healthValueText.color = new Color(0.85f, 0.85f, 0.9f, 1f);
    }

    private static GameObject CreateTextObject(string objectName, Transform parent, out TMP_Text text)
    {
        GameObject textObject = new GameObject(objectName);
        textObject.transform.SetParent(parent, false);
        textObject.AddComponent<RectTransform>();

        text = textObject.AddComponent<TextMeshProUGUI>();
        return textObject;
    }

    private static void SetText(TMP_Text tmpText, Text legacyText, string value)
    {
        // Writes to both targets when both are set, so a TextMeshPro label and a legacy Text label
        // can show the same value.
        if (tmpText != null)
        {
            tmpText.text = value;
        }

        if (legacyText != null)
        {
            legacyText.text = value;
        }
    }
}
