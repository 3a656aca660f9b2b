using UnityEngine;

/// <summary>
/// An enemy's sight. Kept apart from the AI so designers choose per enemy how stealth affects it;
/// an enemy without one sees any living player.
/// </summary>
public class EnemyVisibility : MonoBehaviour
{
    [SerializeField] private EnemyStealthCategory stealthCategory = EnemyStealthCategory.Ordinary;

    public EnemyStealthCategory StealthCategory
    {
        get => stealthCategory;
        set => stealthCategory = value;
    }

    public bool CanSee(Transform observer, Transform target, float range)
    {
        if (observer == null || target == null || Vector3.Distance(observer.position, target.position) > range)
        {
            return false;
        }

        return stealthCategory != EnemyStealthCategory.Ordinary || !IsHiddenByStealth(target);
    }

    /// <summary>
    /// The stealth ability decides when the player has one; the movement's legacy invisibility only
    /// without it.
    /// </summary>
    private static bool IsHiddenByStealth(Transform target)
    {
        PlayerStealthAbility stealth = target.GetComponentInParent<PlayerStealthAbility>();
        if (stealth != null)
        {
            return stealth.IsStealthActive;
        }

        PlayerMovement movement = target.GetComponentInParent<PlayerMovement>();
        return movement != null && movement.IsInvisible;
    }
}
