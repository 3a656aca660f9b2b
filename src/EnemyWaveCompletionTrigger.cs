/*
 * Watches a fixed list of enemy health components and, once none of them is still alive, tells the
 * encounter controller that the joint battle is completed, at most once. A death event from any
 * listed enemy and each enabling of this component rerun the same check, so a wave that is already
 * cleared when the component is enabled completes at once.
 */
using System.Collections.Generic;
using UnityEngine;

[DisallowMultipleComponent]
public sealed class EnemyWaveCompletionTrigger : MonoBehaviour
{
    [SerializeField]
    private ConsequenceEncounterController encounterController;

    [SerializeField]
    private List<HealthComponent> enemies = new List<HealthComponent>();

    [SerializeField]
    private bool completeIfListStartsEmpty;

    /// <summary>
    /// Latches after the first completion so the controller is told only once per component
    /// instance, even if more deaths follow.
    /// </summary>
    private bool completed;

    private void Reset()
    {
        encounterController = FindFirstObjectByType<ConsequenceEncounterController>();
    }

    private void OnEnable()
    {
        SubscribeEnemies();
        CheckCompletion();
    }

    private void OnDisable()
    {
        UnsubscribeEnemies();
    }

    public void CheckCompletion()
    {
        if (completed || encounterController == null)
        {
            return;
        }

        // An empty or missing list completes only when completeIfListStartsEmpty is set; otherwise
        // the check returns without completing.
        if (enemies == null || enemies.Count == 0)
        {
            if (completeIfListStartsEmpty)
            {
                CompleteWave();
            }

            return;
        }

        foreach (HealthComponent enemy in enemies)
        {
            // Null entries count as defeated, so a destroyed enemy does not hold the wave open,
            // while a single living enemy ends the check early.
            if (enemy != null && !enemy.IsDead)
            {
                return;
            }
        }

        CompleteWave();
    }

    private void CompleteWave()
    {
        if (completed)
        {
            return;
        }

        completed = true;
        encounterController.MarkJointBattleCompleted();
    }

    private void SubscribeEnemies()
    {
        if (enemies == null)
        {
            return;
        }

        foreach (HealthComponent enemy in enemies)
        {
            if (enemy != null)
            {
                enemy.OnDeath += HandleEnemyDeath;
            }
        }
    }

    private void UnsubscribeEnemies()
    {
        if (enemies == null)
        {
            return;
        }

        foreach (HealthComponent enemy in enemies)
        {
            if (enemy != null)
            {
                enemy.OnDeath -= HandleEnemyDeath;
            }
        }
    }

    private void HandleEnemyDeath(DamageInfo damageInfo)
    {
        CheckCompletion();
    }
}
