/*
 * Drives the player's Animator from movement, health and stealth state, writing only parameters
 * that the controller declares. Awake fills in missing references from this object (the Animator
 * from its children) and caches the controller's parameter hashes, and every setter checks that
 * set, so a controller without, for example, IsInvisible receives no writes for it. Update mirrors
 * continuous state each frame, while PlayerHealth events fire the one-shot Hit, Die and Revive
 * triggers. Update and the death handler share the deathAnimationTriggered flag, so Die fires once
 * per death until a respawn clears the flag.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerAnimator : MonoBehaviour
{
    /// <summary>
    /// Holds the name hashes of the controller's parameters. It is filled only in Awake, so a
    /// controller assigned later is not re-read.
    /// </summary>
    private readonly HashSet<int> parameterHashes = new HashSet<int>();

    private static readonly int SpeedHash = Animator.StringToHash("Speed");
    private static readonly int IsMovingHash = Animator.StringToHash("IsMoving");
    private static readonly int IsDeadHash = Animator.StringToHash("IsDead");
    private static readonly int IsInvisibleHash = Animator.StringToHash("IsInvisible");
    private static readonly int HitHash = Animator.StringToHash("Hit");
    private static readonly int DieHash = Animator.StringToHash("Die");
    private static readonly int ReviveHash = Animator.StringToHash("Revive");

    [SerializeField] private Animator animator;
    [SerializeField] private PlayerInputReader inputReader;
    [SerializeField] private PlayerHealth playerHealth;
    [SerializeField] private PlayerMovement playerMovement;
    [SerializeField] private PlayerStealthAbility stealthAbility;

    /// <summary>
    /// Set when Die is attempted and cleared on respawn, so the trigger is not fired again on every
    /// frame while dead.
    /// </summary>
    private bool deathAnimationTriggered;

    private void Awake()
    {
        if (animator == null) animator = GetComponentInChildren<Animator>();
        // With root motion off, clips never move the transform themselves.
        if (animator != null) animator.applyRootMotion = false;
        if (inputReader == null) inputReader = GetComponent<PlayerInputReader>();
        if (playerHealth == null) playerHealth = GetComponent<PlayerHealth>();
        if (playerMovement == null) playerMovement = GetComponent<PlayerMovement>();
        if (stealthAbility == null) stealthAbility = GetComponent<PlayerStealthAbility>();

        // Runs after the Animator lookup. With no Animator the set stays empty and every setter
        // writes nothing.
        CacheAnimatorParameters();
    }

    private void OnEnable()
    {
        // These subscriptions pair with the ones removed in OnDisable. Without playerHealth no
        // events arrive and isDead in Update is always false, so the death path is never taken.
        if (playerHealth != null)
        {
            playerHealth.OnDamaged += HandlePlayerDamaged;
            playerHealth.OnDeath += HandlePlayerDeath;
            playerHealth.OnRespawn += HandlePlayerRespawn;
        }
    }

    private void OnDisable()
    {
        if (playerHealth != null)
        {
            playerHealth.OnDamaged -= HandlePlayerDamaged;
            playerHealth.OnDeath -= HandlePlayerDeath;
            playerHealth.OnRespawn -= HandlePlayerRespawn;
        }
    }

    private void Update()
    {
        if (animator == null) return;

        // The movement component takes priority. Without it, speed falls back to the input
        // magnitude (half tilt gives 0.5), and moving means a speed above 0.01.
        float speed = playerMovement != null ? playerMovement.CurrentSpeed : GetInputSpeed();
        bool isMoving = playerMovement != null ? playerMovement.IsMoving : speed > 0.01f;
        bool isDead = playerHealth != null && playerHealth.IsDead;
        // Stealth is read from the stealth ability, falling back to the movement component's
        // IsInvisible flag.
        bool stealthActive = stealthAbility != null
            ? stealthAbility.IsStealthActive
            : playerMovement != null && playerMovement.IsInvisible;

        // While dead, the parameters are forced to a still, visible state and Die is attempted.
        // The early return keeps the live values below from overwriting them.
        if (isDead)
        {
            SetFloatIfExists(SpeedHash, 0f);
            SetBoolIfExists(IsMovingHash, false);
            SetBoolIfExists(IsInvisibleHash, false);
            SetBoolIfExists(IsDeadHash, true);
            TriggerDeathAnimationIfNeeded();
            return;
        }

        SetFloatIfExists(SpeedHash, speed);
        SetBoolIfExists(IsMovingHash, isMoving);
        // isDead is always false at this point, so this also clears IsDead on the first frame
        // after a respawn.
        SetBoolIfExists(IsDeadHash, isDead);
        SetBoolIfExists(IsInvisibleHash, stealthActive);
    }

    private void CacheAnimatorParameters()
    {
        parameterHashes.Clear();
        if (animator == null) return;

        AnimatorControllerParameter[] parameters = animator.parameters;
        for (int i = 0; i < parameters.Length; i++)
        {
            parameterHashes.Add(parameters[i].nameHash);
        }
    }

    private float GetInputSpeed()
    {
        return inputReader != null ? inputReader.MoveInput.magnitude : 0f;
    }

    private void SetFloatIfExists(int parameterHash, float value)
    {
        if (parameterHashes.Contains(parameterHash)) animator.SetFloat(parameterHash, value);
    }

    private void SetBoolIfExists(int parameterHash, bool value)
    {
        if (parameterHashes.Contains(parameterHash)) animator.SetBool(parameterHash, value);
    }

    private void SetTriggerIfExists(int parameterHash)
    {
        if (!parameterHashes.Contains(parameterHash)) return;
        animator.ResetTrigger(parameterHash);
        animator.SetTrigger(parameterHash);
    }

    /// <summary>
    /// The flag is set even when the controller has no Die parameter, so later frames stop trying.
    /// </summary>
    private void TriggerDeathAnimationIfNeeded()
    {
        if (deathAnimationTriggered) return;
        deathAnimationTriggered = true;
        SetTriggerIfExists(DieHash);
    }

    private void HandlePlayerDamaged(int amount)
    {
        // Hit is skipped when health already reports dead, so it does not compete with Die.
        if (animator == null || (playerHealth != null && playerHealth.IsDead)) return;
        SetTriggerIfExists(HitHash);
    }

    private void HandlePlayerDeath()
    {
        if (animator == null) return;

        // Makes the same writes as Update's dead branch, but immediately on the event. The shared
        // flag keeps Die from firing a second time on the next frame.
        SetFloatIfExists(SpeedHash, 0f);
        SetBoolIfExists(IsMovingHash, false);
        SetBoolIfExists(IsInvisibleHash, false);
        SetBoolIfExists(IsDeadHash, true);
        TriggerDeathAnimationIfNeeded();
    }

    private void HandlePlayerRespawn()
    {
        // Clearing the flag lets the next death fire Die again, and IsDead is cleared before
        // Revive is set.
        deathAnimationTriggered = false;
        SetBoolIfExists(IsDeadHash, false);
        SetTriggerIfExists(ReviveHash);
    }
}
