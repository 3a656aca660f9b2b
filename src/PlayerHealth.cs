/*
 * Keeps the player's integer health between 0 and maxHealth and reports every change through
 * events. Damage that reaches zero calls Kill, which stops the Rigidbody and raises OnDeath, while
 * Respawn restores full health and raises OnRespawn.
 */
using System;
using UnityEngine;

public class PlayerHealth : MonoBehaviour, IDamageable
{
    [SerializeField] private int maxHealth = 100;
    [SerializeField] private Rigidbody playerRigidbody;

    public event Action<int, int> OnHealthChanged;
    public event Action<int> OnDamaged;
    public event Action OnDeath;
    public event Action OnRespawn;

    public int MaxHealth => maxHealth;
    public int CurrentHealth { get; private set; }
    public bool IsDead { get; private set; }

    private void Awake()
    {
        if (playerRigidbody == null)
        {
            playerRigidbody = GetComponent<Rigidbody>();
        }

        // Clamped to at least 1 here and in OnValidate, so the player never starts at zero health.
        maxHealth = Mathf.Max(1, maxHealth);
        CurrentHealth = maxHealth;
        RaiseHealthChanged();
    }

    private void OnValidate()
    {
        maxHealth = Mathf.Max(1, maxHealth);
    }

    public void TakeDamage(int amount)
    {
        if (IsDead || amount <= 0)
        {
            return;
        }

        // Example: 30 health taking 50 damage ends at 0, and OnDamaged still reports the requested
        // 50.
        CurrentHealth = Mathf.Max(0, CurrentHealth - amount);
        OnDamaged?.Invoke(amount);
        RaiseHealthChanged();

        if (CurrentHealth <= 0)
        {
            Kill();
        }
    }

    public void Heal(int amount)
    {
        if (IsDead || amount <= 0)
        {
            return;
        }

        CurrentHealth = Mathf.Min(maxHealth, CurrentHealth + amount);
        RaiseHealthChanged();
    }

    public void Kill()
    {
        // Repeat calls do nothing, so OnDeath fires once per life.
        if (IsDead)
        {
            return;
        }

        IsDead = true;
        CurrentHealth = 0;
        StopRigidbodyForDeath();
        RaiseHealthChanged();
        OnDeath?.Invoke();
    }

    public void Respawn()
    {
        // Not guarded by IsDead, so calling this on a living player still refills health and
        // raises OnRespawn.
        IsDead = false;
        CurrentHealth = maxHealth;
        RaiseHealthChanged();
        OnRespawn?.Invoke();
    }

    private void RaiseHealthChanged()
    {
        OnHealthChanged?.Invoke(CurrentHealth, maxHealth);
    }

    private void StopRigidbodyForDeath()
    {
        if (playerRigidbody == null)
        {
            return;
        }

        playerRigidbody.linearVelocity = Vector3.zero;
        playerRigidbody.angularVelocity = Vector3.zero;
    }
}
