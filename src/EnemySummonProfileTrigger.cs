/*
 * Passes summon requests and clear calls to an EnemySummoner, using the Inspector profile id or
 * one given per call. Every method does nothing when no summoner is set, and the summoner's
 * success result is dropped.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class EnemySummonProfileTrigger : MonoBehaviour
{
    [SerializeField] private string profileId = "default";
    [SerializeField] private EnemySummoner summoner;

    private void Reset()
    {
        summoner = GetComponent<EnemySummoner>();
    }

    public void RequestConfiguredProfile()
    {
        if (summoner != null)
        {
            summoner.RequestProfile(profileId);
        }
    }

    /// <summary>
    /// The boss argument is ignored; this overload runs the same configured request.
    /// </summary>
    public void RequestConfiguredProfile(ConsequenceBossAI bossAI)
    {
        RequestConfiguredProfile();
    }

    public void RequestProfile(string overrideProfileId)
    {
        if (summoner != null)
        {
            summoner.RequestProfile(overrideProfileId);
        }
    }

    public void ClearAllSummons()
    {
        summoner?.ClearAllSummons();
    }
}
