/*
 * Counts nested story lock requests. Every push applies the player lock again, and a pop lifts it
 * only when the count returns to zero. Locking locks movement, and rotation when lockRotation is
 * set; it also disables shooting and stealth input and zeroes the rigidbody's velocity. Unlocking
 * re-enables all of these, but it does not restore velocity.
 */
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Single authority for story-driven player locks.
/// Tracks lock depth so nested story events do not unlock each other.
/// </summary>
[DisallowMultipleComponent]
public sealed class PlayerStoryLock : MonoBehaviour
{
    [SerializeField] private PlayerMovement movement;
    [SerializeField] private PlayerCrossbowShooter crossbowShooter;
    [SerializeField] private PlayerStealthAbility stealthAbility;
    [SerializeField] private Rigidbody playerRigidbody;
    /// <summary>
    /// Rotation is locked only when the movement lock is applied and this flag is true.
    /// </summary>
    [SerializeField] private bool lockRotation = true;

    /// <summary>
    /// The number of outstanding pushes. It is never negative.
    /// </summary>
    private int lockDepth;

    public bool IsLocked
    {
        get { return lockDepth > 0; }
    }

    public bool IsInteractionLocked
    {
        get { return IsLocked; }
    }

    private void Reset()
    {
        ResolveReferences();
    }

    private void Awake()
    {
        ResolveReferences();
    }

    public void PushLock()
    {
        lockDepth++;
        ApplyLock(true);
    }

    public void PopLock()
    {
        // Extra pops are clamped at zero. For example, two pushes followed by one pop leave the
        // depth at 1, so the player stays locked.
        lockDepth = Mathf.Max(0, lockDepth - 1);
        if (lockDepth == 0)
        {
            ApplyLock(false);
        }
    }

    public void ClearLocks()
    {
        lockDepth = 0;
        ApplyLock(false);
    }

    /// <summary>
    /// Asymmetric: true adds a single level, while false clears every level regardless of depth.
    /// </summary>
    public void SetStoryLocked(bool locked)
    {
        if (locked)
        {
            PushLock();
        }
        else
        {
            ClearLocks();
        }
    }

    private void ApplyLock(bool locked)
    {
        // References are resolved again on each call, so components added after Awake are still
        // picked up.
        ResolveReferences();
        movement?.SetMovementLocked(locked, locked && lockRotation);
        if (locked)
        {
            crossbowShooter?.DisableShooting();
            stealthAbility?.SetInputLocked(true);
            // Velocity is zeroed only when locking, so the player stops in place.
            StopRigidbody();
        }
        else
        {
            crossbowShooter?.EnableShooting();
            stealthAbility?.SetInputLocked(false);
        }
    }

    private void StopRigidbody()
    {
        if (playerRigidbody == null)
        {
            return;
        }

        playerRigidbody.linearVelocity = Vector3.zero;
        playerRigidbody.angularVelocity = Vector3.zero;
    }

    private void ResolveReferences()
    {
        if (movement == null)
        {
            movement = GetComponent<PlayerMovement>();
        }
        if (crossbowShooter == null)
        {
            crossbowShooter = GetComponent<PlayerCrossbowShooter>();
        }
        if (stealthAbility == null)
        {
            stealthAbility = GetComponent<PlayerStealthAbility>();
        }
        if (playerRigidbody == null)
        {
            playerRigidbody = GetComponent<Rigidbody>();
        }
    }
}
