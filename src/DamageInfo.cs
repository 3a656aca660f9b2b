/*
 * Immutable record of one hit. The amount is clamped to zero or more and the direction is stored
 * normalized.
 */
using UnityEngine;

public struct DamageInfo
{
    public DamageInfo(int amount, GameObject source, CombatFaction sourceFaction, Vector3 hitPoint, Vector3 hitDirection)
    {
        Amount = Mathf.Max(0, amount);
        Source = source;
        SourceFaction = sourceFaction;
        HitPoint = hitPoint;
        // A squared length at or below 0.0001, meaning a length of 0.01 or less, stores
        // Vector3.zero.
        HitDirection = hitDirection.sqrMagnitude > 0.0001f ? hitDirection.normalized : Vector3.zero;
    }

    public int Amount { get; }
    public GameObject Source { get; }
    public CombatFaction SourceFaction { get; }
    public Vector3 HitPoint { get; }
    public Vector3 HitDirection { get; }
}
