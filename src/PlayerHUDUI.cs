/*
 * Keeps health and stealth-energy bars and their text labels in step with the player's
 * PlayerHealth and PlayerStealthAbility components. References left empty are looked up in the
 * scene, the handlers are subscribed to the change events while the HUD is enabled, and each
 * update turns the values into a 0..1 fill and a formatted label. Every slider, fill image and
 * text field is optional: a bar can use a Slider, an Image fill or both, and a label can be
 * TextMeshPro, legacy Text or both.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PlayerHUDUI : MonoBehaviour
{
    [Header("Player")]
    [SerializeField] private PlayerHealth playerHealth;
    [SerializeField] private PlayerStealthAbility stealthAbility;

    [Header("Health")]
    [SerializeField] private Slider healthSlider;
    [SerializeField] private Image healthFillImage;
    [SerializeField] private TMP_Text healthText;
    [SerializeField] private Text legacyHealthText;

    [Header("Ability")]
    [SerializeField] private Slider abilitySlider;
    [SerializeField] private Image abilityFillImage;
    [SerializeField] private TMP_Text abilityText;
    [SerializeField] private Text legacyAbilityText;

    [Header("Formatting")]
    [SerializeField] private bool showNumericText = true;
    [SerializeField] private string healthFormat = "{0}/{1}";
    [SerializeField] private string abilityFormat = "{0}/{1}";

    private void Reset()
    {
        ResolvePlayerReferences();
    }

    private void Awake()
    {
        ResolvePlayerReferences();
        ConfigureSlider(healthSlider);
        ConfigureSlider(abilitySlider);
    }

    private void OnEnable()
    {
        // Resolving again on each enable picks up player objects that were missing at Awake, and
        // the immediate Update calls show current values instead of waiting for the next change
        // event.
        ResolvePlayerReferences();

        if (playerHealth != null)
        {
            playerHealth.OnHealthChanged += UpdateHealth;
            UpdateHealth(playerHealth.CurrentHealth, playerHealth.MaxHealth);
        }

        if (stealthAbility != null)
        {
            stealthAbility.OnStealthEnergyChanged += UpdateAbility;
            UpdateAbility(stealthAbility.CurrentStealthEnergy, stealthAbility.MaxStealthEnergy);
        }
    }

    private void OnDisable()
    {
        // Unsubscribing here pairs with the subscription in OnEnable, so re-enabling does not add
        // the same handler twice.
        if (playerHealth != null)
        {
            playerHealth.OnHealthChanged -= UpdateHealth;
        }

        if (stealthAbility != null)
        {
            stealthAbility.OnStealthEnergyChanged -= UpdateAbility;
        }
    }

    public void Refresh()
    {
        if (playerHealth != null)
        {
            UpdateHealth(playerHealth.CurrentHealth, playerHealth.MaxHealth);
        }

        if (stealthAbility != null)
        {
            UpdateAbility(stealthAbility.CurrentStealthEnergy, stealthAbility.MaxStealthEnergy);
        }
    }

    private void UpdateHealth(int current, int max)
    {
        // For example 75/100 gives 0.75; a max of 0 or less gives 0 rather than dividing by zero.
        // Values outside 0..1 are clamped later in SetBarValue.
        float normalized = max > 0 ? (float)current / max : 0f;

        SetBarValue(healthSlider, healthFillImage, normalized);

        if (showNumericText)
        {
            SetText(healthText, legacyHealthText, string.Format(healthFormat, current, max));
        }
    }

    private void UpdateAbility(float current, float max)
    {
        float normalized = max > 0f ? current / max : 0f;

        SetBarValue(abilitySlider, abilityFillImage, normalized);

        if (showNumericText)
        {
            // Rounding up shows a partly filled point as whole: 2.3 of 10 displays as "3/10" while
            // the bar shows 0.23.
            int displayCurrent = Mathf.CeilToInt(current);
            int displayMax = Mathf.CeilToInt(max);

            SetText(abilityText, legacyAbilityText, string.Format(abilityFormat, displayCurrent, displayMax));
        }
    }

    private void ResolvePlayerReferences()
    {
        if (playerHealth == null)
        {
            playerHealth = FindFirstObjectByType<PlayerHealth>();
        }

        if (stealthAbility == null)
        {
            stealthAbility = FindFirstObjectByType<PlayerStealthAbility>();
        }
    }

    private static void ConfigureSlider(Slider slider)
    {
        if (slider == null)
        {
            return;
        }

        // The sliders are display-only: fixed to the 0..1 range of the normalized values and not
        // draggable by the player.
        slider.minValue = 0f;
        slider.maxValue = 1f;
        slider.wholeNumbers = false;
        slider.interactable = false;
    }

    private static void SetBarValue(Slider slider, Image fillImage, float normalized)
    {
        float clamped = Mathf.Clamp01(normalized);

        if (slider != null)
        {
            slider.value = clamped;
        }

        if (fillImage != null)
        {
            fillImage.fillAmount = clamped;
        }
    }

    private static void SetText(TMP_Text tmpText, Text legacyText, string value)
    {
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
