using UnityEngine;

/// <summary>
/// A companion that fights beside the player: same movement and attacks as an enemy, but it hunts
/// the Enemy faction and its hits and projectiles belong to the player's side.
/// </summary>
public class AlliedNpcAI : EnemyHybridAI
{
    protected override CombatFaction Faction => CombatFaction.Player;

    /// <summary>
    /// Companions stay by their post and wait instead of wandering, and notice enemies a little
    /// farther than a plain enemy notices the player.
    /// </summary>
    protected override void Reset()
    {
        base.Reset();
        canPatrol = false;
        canReposition = false;
        detectRadius = 10f;
        leashRadius = 16f;
        stoppingDistance = 1.3f;
        attackRangeBuffer = 0.5f;
        closeCombatAcquireBuffer = 0.25f;
        attackParameter = "Attack";
        attackCloseParameter = "Attack";
        attackMediumParameter = "HeavyAttack";
    }

    /// <summary>
    /// The nearest living enemy in reach, never the player; its own health is skipped in case it
    /// was left on the Enemy faction.
    /// </summary>
    protected override Transform FindTargetCandidate()
    {
        Transform nearest = null;
        float nearestDistance = detectRadius;
        foreach (HealthComponent candidate in FindObjectsByType<HealthComponent>(FindObjectsSortMode.None))
        {
            if (candidate == null || candidate.IsDead || candidate.Faction != CombatFaction.Enemy || candidate.transform.IsChildOf(transform))
            {
                continue;
            }

            float distance = Vector3.Distance(transform.position, candidate.transform.position);
            if (distance <= nearestDistance)
            {
                nearest = candidate.transform;
                nearestDistance = distance;
            }
        }

        return nearest;
    }
}
