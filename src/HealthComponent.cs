/*
 * Tracks integer health for a damageable object and reports changes through events. Damage arrives
 * as DamageInfo or a plain amount; the plain amount is wrapped as a neutral hit. It is ignored
 * while dead, invulnerable or non-positive. Hitting zero calls Die once, and Revive restores full
 * health. OnHealthChanged fires at Awake and after every change, passing current and max health.
 */
using System;
using UnityEngine;

public class HealthComponent : MonoBehaviour, IDamageable
{
    [Header("Health")]
    [SerializeField]
    private int maxHealth = 50;

    [SerializeField]
    private int currentHealth = 50;

    [SerializeField]
    private bool resetHealthOnAwake = true;

    [SerializeField]
    private bool invulnerable;

    [Header("Combat")]
    [SerializeField]
    private CombatFaction faction = CombatFaction.Enemy;

    public event Action<int, int> OnHealthChanged;
    public event Action<DamageInfo> OnDamaged;
    public event Action<DamageInfo> OnDeath;

    public int MaxHealth => maxHealth;
    public int CurrentHealth => currentHealth;
    public CombatFaction Faction => faction;
    public bool IsDead { get; private set; }

    private void Awake()
    {
        // Max health is at least 1, so a fresh object never starts already dead.
        maxHealth = Mathf.Max(1, maxHealth);

        if (resetHealthOnAwake)
        {
            currentHealth = maxHealth;
            IsDead = false;
        }
        else
        {
            // Without the reset, the serialized health is kept but clamped, and a stored zero
            // starts the object dead.
            currentHealth = Mathf.Clamp(currentHealth, 0, maxHealth);
            IsDead = currentHealth <= 0;
        }

        RaiseHealthChanged();
    }

    private void OnValidate()
    {
        maxHealth = Mathf.Max(1, maxHealth);
        currentHealth = Mathf.Clamp(currentHealth, 0, maxHealth);
    }

    public void TakeDamage(int amount)
    {
        // Plain-amount damage carries no source, a Neutral faction, this object's position as the
        // hit point, and no direction.
        TakeDamage(new DamageInfo(amount, null, CombatFaction.Neutral, transform.position, Vector3.zero));
    }

    public void TakeDamage(DamageInfo damageInfo)
    {
        if (IsDead || invulnerable || damageInfo.Amount <= 0)
        {
            return;
        }

        currentHealth = Mathf.Max(0, currentHealth - damageInfo.Amount);
        // Listeners see OnDamaged, then the health update, and OnDeath only after both.
        OnDamaged?.Invoke(damageInfo);
        RaiseHealthChanged();

        if (currentHealth <= 0)
        {
            Die(damageInfo);
        }
    }

    public void Heal(int amount)
    {
        if (IsDead || amount <= 0)
        {
            return;
        }

        currentHealth = Mathf.Min(maxHealth, currentHealth + amount);
        RaiseHealthChanged();
    }

    public void SetInvulnerable(bool value)
    {
        invulnerable = value;
    }

    /// <summary>
    /// Revive restores full health unconditionally; it does not change invulnerability.
    /// </summary>
    public void Revive()
    {
        IsDead = false;
        currentHealth = maxHealth;
        RaiseHealthChanged();
    }

    private void Die(DamageInfo damageInfo)
    {
        // Guards against raising OnDeath twice for the same death.
        if (IsDead)
        {
            return;
        }

        IsDead = true;
        currentHealth = 0;
        RaiseHealthChanged();
        OnDeath?.Invoke(damageInfo);
    }

    private void RaiseHealthChanged()
    {
        OnHealthChanged?.Invoke(currentHealth, maxHealth);
    }
}
