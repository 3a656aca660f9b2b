/*
 * Relays animation-event calls by name to listeners, so animation clips can trigger gameplay
 * moments such as hitbox windows, projectile or summon spawns, blocking, potion visuals and
 * end-of-animation notifications. Each public method raises a C# event for code subscribers and
 * then an optional inspector-wired UnityEvent for scene setup. Both are null-checked, so an
 * unhooked event does nothing. The methods take no arguments, which keeps them callable from
 * animation events without any parameter setup.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Events;

public class CharacterAnimationEventRelay : MonoBehaviour
{
    [Header("Optional UnityEvent hooks")]
    [SerializeField]
    private UnityEvent onEnableAttackHitbox;

    [SerializeField]
    private UnityEvent onDisableAttackHitbox;

    [SerializeField]
    private UnityEvent onSpawnProjectile;

    [SerializeField]
    private UnityEvent onSpawnChargedProjectile;

    [SerializeField]
    private UnityEvent onSpawnSummons;

    [SerializeField]
    private UnityEvent onEnableBlock;

    [SerializeField]
    private UnityEvent onDisableBlock;

    [SerializeField]
    private UnityEvent onShowPotion;

    [SerializeField]
    private UnityEvent onHidePotion;

    [SerializeField]
    private UnityEvent onPlayPotionEffect;

    [SerializeField]
    private UnityEvent onNotifyAnimationFinished;

    [SerializeField]
    private UnityEvent onDisableCombat;

    [SerializeField]
    private UnityEvent onDeathAnimationFinished;

    /// <summary>
    /// These events are for code subscribers; the serialized UnityEvents above serve the same
    /// moments for inspector wiring.
    /// </summary>
    public event Action AttackHitboxEnabled;
    public event Action AttackHitboxDisabled;
    public event Action ProjectileSpawnRequested;
    public event Action ChargedProjectileSpawnRequested;
    public event Action SummonsSpawnRequested;
    public event Action BlockEnabled;
    public event Action BlockDisabled;
    public event Action PotionShown;
    public event Action PotionHidden;
    public event Action PotionEffectRequested;
    public event Action AnimationFinished;
    public event Action CombatDisabled;
    public event Action DeathAnimationFinishedEvent;

    public void EnableAttackHitbox()
    {
        // Code subscribers always run before the inspector hooks for the same moment.
        AttackHitboxEnabled?.Invoke();
        onEnableAttackHitbox?.Invoke();
    }

    public void DisableAttackHitbox()
    {
        AttackHitboxDisabled?.Invoke();
        onDisableAttackHitbox?.Invoke();
    }

    public void SpawnProjectile()
    {
        ProjectileSpawnRequested?.Invoke();
        onSpawnProjectile?.Invoke();
    }

    public void SpawnChargedProjectile()
    {
        ChargedProjectileSpawnRequested?.Invoke();
        onSpawnChargedProjectile?.Invoke();
    }

    public void SpawnSummons()
    {
        SummonsSpawnRequested?.Invoke();
        onSpawnSummons?.Invoke();
    }

    public void EnableBlock()
    {
        BlockEnabled?.Invoke();
        onEnableBlock?.Invoke();
    }

    public void DisableBlock()
    {
        BlockDisabled?.Invoke();
        onDisableBlock?.Invoke();
    }

    public void ShowPotion()
    {
        PotionShown?.Invoke();
        onShowPotion?.Invoke();
    }

    public void HidePotion()
    {
        PotionHidden?.Invoke();
        onHidePotion?.Invoke();
    }

    public void PlayPotionEffect()
    {
        PotionEffectRequested?.Invoke();
        onPlayPotionEffect?.Invoke();
    }

    /// <summary>
    /// A general completion signal that an animation step is done, separate from the death-specific
    /// one below.
    /// </summary>
    public void NotifyAnimationFinished()
    {
        AnimationFinished?.Invoke();
        onNotifyAnimationFinished?.Invoke();
    }

    public void DisableCombat()
    {
        CombatDisabled?.Invoke();
        onDisableCombat?.Invoke();
    }

    public void DeathAnimationFinished()
    {
        // The event name carries a suffix because a C# type cannot declare an event and a method
        // with the same name.
        DeathAnimationFinishedEvent?.Invoke();
        onDeathAnimationFinished?.Invoke();
    }

    /// <summary>
    /// Calls to this logger are compiled in only when DEVELOPMENT_BUILD is defined.
    /// </summary>
    [Conditional("DEVELOPMENT_BUILD")]
    private void LogAnimationEvent(string eventName)
    {
        UnityEngine.Debug.Log($"Animation event '{eventName}' relayed by {name}.", this);
    }
}
