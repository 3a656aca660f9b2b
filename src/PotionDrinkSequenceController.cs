/*
 * Runs a potion-drinking sequence on a character: it starts an animator parameter, shows the
 * potion bottle, hides the held weapon, and later restores both. StartDrinkSequence begins a
 * sequence, which ends either through CompleteDrink, reached from the relay's AnimationFinished
 * event or from a fail-safe timer, or through InterruptDrink, which also runs when the component
 * is disabled. IsDrinking guards both exits so only the first one takes effect, and lockApplied
 * and drinkBoolApplied record which side effects were made so exactly those are undone. Animation
 * events forwarded by the relay show, hide or play effects on the potion while it is drunk.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Plays the story potion drinking sequence. Call StartDrinkSequence to begin it.
/// </summary>
[DisallowMultipleComponent]
public sealed class PotionDrinkSequenceController : MonoBehaviour
{
    [SerializeField] private Animator animator;
    [SerializeField] private CharacterAnimationEventRelay animationEventRelay;
    [SerializeField] private PlayerStoryLock playerStoryLock;
    [SerializeField] private GameObject potionBottleObject;
    [SerializeField] private GameObject heldWeaponObject;
    [SerializeField] private ParticleSystem potionEffect;

    [SerializeField] private string drinkTrigger = "DrinkPotion";
    [SerializeField] private bool lockPlayerDuringDrink = false;
    [SerializeField] private bool hidePotionOnAwake = true;
    [SerializeField] private bool showPotionDuringEntireDrink = true;
    [SerializeField] private bool hideWeaponDuringDrink = true;
    [SerializeField] private bool completeOnNotifyAnimationFinished = true;
    /// <summary>
    /// Min keeps the inspector value at 0.1 s or more; the timer ends the drink even if no
    /// AnimationFinished event arrives.
    /// </summary>
    [SerializeField, Min(0.1f)] private float failSafeDuration = 3.5f;

    [Header("Events")]
    [SerializeField] private UnityEvent onDrinkStarted;
    [SerializeField] private UnityEvent onPotionShown;
    [SerializeField] private UnityEvent onPotionHidden;
    [SerializeField] private UnityEvent onPotionEffectRequested;
    [SerializeField] private UnityEvent onPotionConsumed;
    [SerializeField] private UnityEvent onDrinkInterrupted;

    public bool IsDrinking { get; private set; }

    private Coroutine failSafeRoutine;
    private bool lockApplied;
    /// <summary>
    /// Set only when the drink parameter turns out to be a bool, which unlike a trigger has to be
    /// reset by hand.
    /// </summary>
    private bool drinkBoolApplied;

    private void Reset()
    {
        ResolveReferences();
    }

    private void Awake()
    {
        ResolveReferences();

        if (hidePotionOnAwake && potionBottleObject != null)
        {
            potionBottleObject.SetActive(false);
        }
    }

    private void OnEnable()
    {
        ResolveReferences();
        SubscribeRelay();
    }

    private void OnDisable()
    {
        UnsubscribeRelay();
        InterruptDrink();
    }

    [ContextMenu("Story Potion/Start Drink Sequence")]
    public bool StartDrinkSequence()
    {
        // A second call during a drink is refused and returns false, leaving the running sequence
        // and its timer untouched.
        if (IsDrinking)
            return false;

        // References are resolved again in case they were added after OnEnable.
        ResolveReferences();
        IsDrinking = true;

        if (lockPlayerDuringDrink && playerStoryLock != null)
        {
            playerStoryLock.PushLock();
            lockApplied = true;
        }

        // When showPotionDuringEntireDrink is false, the bottle stays hidden until the relay's
        // PotionShown event.
        if (showPotionDuringEntireDrink)
            SetPotionVisible(true);

        SetWeaponVisible(false);
        TriggerDrinkAnimation();
        onDrinkStarted?.Invoke();

        // Stops any previous timer before starting a new one, so at most one fail-safe is running.
        if (failSafeRoutine != null)
            StopCoroutine(failSafeRoutine);

        failSafeRoutine = StartCoroutine(FailSafeCompleteRoutine());
        return true;
    }

    public void InterruptDrink()
    {
        if (!IsDrinking)
            return;

        IsDrinking = false;
        StopFailSafe();
        ReleaseLockIfNeeded();
        ReleaseDrinkBoolIfNeeded();
        SetPotionVisible(false);
        SetWeaponVisible(true);
        onDrinkInterrupted?.Invoke();
    }

    private void TriggerDrinkAnimation()
    {
        if (animator == null || string.IsNullOrWhiteSpace(drinkTrigger))
            return;

        // The parameter is looked up by name so the same field works for a trigger or a bool; a
        // name that matches no parameter, or a float or int parameter, sets nothing.
        AnimatorControllerParameter[] parameters = animator.parameters;
        foreach (AnimatorControllerParameter parameter in parameters)
        {
            if (parameter.name != drinkTrigger)
                continue;

            if (parameter.type == AnimatorControllerParameterType.Trigger)
            {
                // Resetting first clears a trigger still pending from before, then sets it fresh.
                animator.ResetTrigger(drinkTrigger);
                animator.SetTrigger(drinkTrigger);
            }
            else if (parameter.type == AnimatorControllerParameterType.Bool)
            {
                // A bool parameter is set to true here and back to false when the drink ends.
                animator.SetBool(drinkTrigger, true);
                drinkBoolApplied = true;
            }

            return;
        }
    }

    private System.Collections.IEnumerator FailSafeCompleteRoutine()
    {
        yield return new WaitForSeconds(failSafeDuration);
        CompleteDrink();
    }

    private void CompleteDrink()
    {
        // Whichever of the relay event or the fail-safe arrives second finds IsDrinking false and
        // does nothing.
        if (!IsDrinking)
            return;

        IsDrinking = false;
        StopFailSafe();
        ReleaseLockIfNeeded();
        ReleaseDrinkBoolIfNeeded();
        SetPotionVisible(false);
        SetWeaponVisible(true);
        onPotionConsumed?.Invoke();
    }

    private void HandleShowPotion()
    {
        // Show events outside a drink are ignored, while HandleHidePotion hides the bottle at any
        // time.
        if (!IsDrinking)
            return;

        SetPotionVisible(true);
        onPotionShown?.Invoke();
    }

    private void HandleHidePotion()
    {
        SetPotionVisible(false);
        onPotionHidden?.Invoke();
    }

    private void HandlePotionEffect()
    {
        if (potionEffect != null)
            potionEffect.Play(true);

        onPotionEffectRequested?.Invoke();
    }

    private void HandleAnimationFinished()
    {
        if (completeOnNotifyAnimationFinished)
            CompleteDrink();
    }

    private void SetPotionVisible(bool visible)
    {
        if (potionBottleObject != null)
            potionBottleObject.SetActive(visible);
    }

    private void SetWeaponVisible(bool visible)
    {
        // With hideWeaponDuringDrink off, the weapon is never touched, neither when hiding nor
        // when restoring.
        if (!hideWeaponDuringDrink || heldWeaponObject == null)
            return;

        heldWeaponObject.SetActive(visible);
    }

    private void StopFailSafe()
    {
        if (failSafeRoutine == null)
            return;

        StopCoroutine(failSafeRoutine);
        failSafeRoutine = null;
    }

    private void ReleaseLockIfNeeded()
    {
        if (!lockApplied)
            return;

        // lockApplied pairs this PopLock with the single PushLock made in StartDrinkSequence.
        playerStoryLock?.PopLock();
        lockApplied = false;
    }

    private void ReleaseDrinkBoolIfNeeded()
    {
        if (!drinkBoolApplied)
            return;

        animator.SetBool(drinkTrigger, false);
        drinkBoolApplied = false;
    }

    private void SubscribeRelay()
    {
        if (animationEventRelay == null)
            return;

        animationEventRelay.PotionShown += HandleShowPotion;
        animationEventRelay.PotionHidden += HandleHidePotion;
        animationEventRelay.PotionEffectRequested += HandlePotionEffect;
        animationEventRelay.AnimationFinished += HandleAnimationFinished;
    }

    private void UnsubscribeRelay()
    {
        if (animationEventRelay == null)
            return;

        animationEventRelay.PotionShown -= HandleShowPotion;
        animationEventRelay.PotionHidden -= HandleHidePotion;
        animationEventRelay.PotionEffectRequested -= HandlePotionEffect;
        animationEventRelay.AnimationFinished -= HandleAnimationFinished;
    }

    private void ResolveReferences()
    {
        // The animator may be on a child object; the relay and the lock are looked for only on
        // this same object.
        if (animator == null)
            animator = GetComponentInChildren<Animator>();

        if (animationEventRelay == null)
            animationEventRelay = GetComponent<CharacterAnimationEventRelay>();

        if (playerStoryLock == null)
            playerStoryLock = GetComponent<PlayerStoryLock>();
    }
}
