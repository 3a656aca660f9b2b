/*
 * Spawns groups of enemies by named profile. RequestProfile looks up a profile and checks its use
 * count, live-summon cap and cooldown, then starts a coroutine. The coroutine records the use and
 * instantiates each entry's prefab a random number of times at NavMesh points near a spawn point
 * or around this object. Each spawned enemy gets a SummonedEnemyRuntime with the shared player
 * target and spawn-style settings and joins liveSummons, which is pruned of destroyed or dead
 * entries whenever it is counted. Use counts and ready times persist per profile id; ClearSummons
 * does not reset them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

[System.Serializable]
public sealed class EnemySummonEntry
{
    [SerializeField] private GameObject prefab;
    /// <summary>
    /// Both bounds are inclusive; a max below min is treated as min.
    /// </summary>
    [SerializeField] private int minCount = 1;
    [SerializeField] private int maxCount = 1;
    [SerializeField] private EnemySpawnStyle spawnStyle;

    public GameObject Prefab => prefab;
    public int MinCount => minCount;
    public int MaxCount => maxCount;
    public EnemySpawnStyle SpawnStyle => spawnStyle;
}

[System.Serializable]
public sealed class EnemySummonProfile
{
    [SerializeField] private string profileId = "default";
    [SerializeField] private EnemySummonEntry[] entries;
    [SerializeField] private Transform[] spawnPoints;
    /// <summary>
    /// Zero or less means unlimited uses.
    /// </summary>
    [SerializeField] private int maxUses = 1;
    /// <summary>
    /// Measured from when the use is recorded, which is at the start of spawning, not its end.
    /// </summary>
    [SerializeField] private float cooldown = 4f;
    [SerializeField] private int maxAliveSummons = 6;
    /// <summary>
    /// The ring radii place spawns around this object when no spawn points are set. They also place
    /// every retry, even when spawn points exist.
    /// </summary>
    [SerializeField] private float minSpawnRadius = 2f;
    [SerializeField] private float spawnRadius = 3f;
    [SerializeField] private float minDistanceFromPlayer = 2f;
    [SerializeField] private float navMeshSampleDistance = 4f;
    [SerializeField] private float delayBetweenSpawns = 0.2f;
    [SerializeField] private ParticleSystem spawnVfx;
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip spawnAudio;

    public string ProfileId => profileId;
    public EnemySummonEntry[] Entries => entries;
    public Transform[] SpawnPoints => spawnPoints;
    public int MaxUses => maxUses;
    public float Cooldown => cooldown;
    public int MaxAliveSummons => maxAliveSummons;
    public float MinSpawnRadius => minSpawnRadius;
    public float SpawnRadius => spawnRadius;
    public float MinDistanceFromPlayer => minDistanceFromPlayer;
    public float NavMeshSampleDistance => navMeshSampleDistance;
    public float DelayBetweenSpawns => delayBetweenSpawns;
    public ParticleSystem SpawnVfx => spawnVfx;
    public AudioSource AudioSource => audioSource;
    public AudioClip SpawnAudio => spawnAudio;
}

[DisallowMultipleComponent]
public sealed class EnemySummoner : MonoBehaviour
{
    [SerializeField] private string defaultProfileId = "default";
    [SerializeField] private EnemySummonProfile[] profiles;
    [SerializeField] private Transform playerTarget;
    [SerializeField] private bool destroySummonsOnClear = true;
    [SerializeField] private float summonActivationDelay = 0.9f;
    [SerializeField] private float skeletonRiseDepth = 1.5f;
    [SerializeField] private float slimeStartScaleMultiplier = 0.25f;
    [SerializeField] private float beholderStartScaleMultiplier = 0.8f;

    /// <summary>
    /// Keys compare ordinally; a null profile id is stored under the empty string, because a
    /// Dictionary rejects null keys.
    /// </summary>
    private readonly Dictionary<string, int> profileUses = new Dictionary<string, int>(System.StringComparer.Ordinal);
    private readonly Dictionary<string, float> nextReadyTimes = new Dictionary<string, float>(System.StringComparer.Ordinal);
    private readonly List<SummonedEnemyRuntime> liveSummons = new List<SummonedEnemyRuntime>();

    private void Awake()
    {
        // Falls back to the first PlayerMovement in the scene; with no player, the
        // minimum-distance check is skipped.
        if (playerTarget == null)
        {
            PlayerMovement player = FindFirstObjectByType<PlayerMovement>();
            if (player != null)
            {
                playerTarget = player.transform;
            }
        }
    }

    [ContextMenu("Enemy Summoner/Request Default Profile")]
    public void RequestDefaultProfile()
    {
        RequestProfile(defaultProfileId);
    }

    /// <summary>
    /// True means only that the spawn coroutine started, not that any enemy spawned.
    /// </summary>
    public bool RequestProfile(string profileId)
    {
        EnemySummonProfile profile = GetProfile(profileId);
        if (profile == null || !CanUseProfile(profile))
        {
            return false;
        }

        StartCoroutine(SpawnProfileRoutine(profile));
        return true;
    }

    [ContextMenu("Enemy Summoner/Clear All Summons")]
    public void ClearAllSummons()
    {
        ClearSummons(destroySummonsOnClear);
    }

    public void ClearSummons(bool destroySummons)
    {
        for (int i = liveSummons.Count - 1; i >= 0; i--)
        {
            SummonedEnemyRuntime runtime = liveSummons[i];
            if (runtime == null)
            {
                liveSummons.RemoveAt(i);
                continue;
            }

            // Each summon is stopped before any destroy. The list is cleared even when nothing is
            // destroyed, so those enemies no longer count against the caps.
            runtime.StopSummon();

            if (destroySummons)
            {
                Destroy(runtime.gameObject);
            }
        }

        liveSummons.Clear();
    }

    private IEnumerator SpawnProfileRoutine(EnemySummonProfile profile)
    {
        // The use is recorded before the entries are checked, so a profile with no entries still
        // spends a use and starts its cooldown.
        RecordProfileUse(profile);

        if (profile.Entries == null)
        {
            yield break;
        }

        foreach (EnemySummonEntry entry in profile.Entries)
        {
            if (entry == null || entry.Prefab == null)
            {
                continue;
            }

            // The cap is rechecked per entry because earlier entries added summons. With a cap of
            // 6 and 4 alive, an entry spawns at most 2; this count is not rechecked within the
            // entry.
            int remaining = Mathf.Max(0, profile.MaxAliveSummons - CountLiveSummons());
            if (remaining <= 0)
            {
                yield break;
            }

            int minCount = Mathf.Max(0, entry.MinCount);
            int maxCount = Mathf.Max(minCount, entry.MaxCount);
            // The integer Random.Range excludes its max, hence the +1: min 1 and max 3 give 1 to 3
            // before the cap applies.
            int count = Mathf.Min(remaining, Random.Range(minCount, maxCount + 1));

            for (int i = 0; i < count; i++)
            {
                // A failed position skips that spawn with no delay and no further retry, so fewer
                // enemies than the rolled count may appear.
                if (!TryResolveSpawnPosition(profile, out Vector3 spawnPosition))
                {
                    continue;
                }

                SpawnSingle(entry, profile, spawnPosition);

                if (profile.DelayBetweenSpawns > 0f)
                {
                    // WaitForSeconds uses scaled time, so spawning stalls while Time.timeScale is
                    // 0.
                    yield return new WaitForSeconds(profile.DelayBetweenSpawns);
                }
            }
        }
    }

    private void SpawnSingle(EnemySummonEntry entry, EnemySummonProfile profile, Vector3 spawnPosition)
    {
        GameObject spawned = Instantiate(entry.Prefab, spawnPosition, Quaternion.identity);

        // A runtime already on the prefab is reused; otherwise one is added.
        SummonedEnemyRuntime runtime = spawned.GetComponent<SummonedEnemyRuntime>();
        if (runtime == null)
        {
            runtime = spawned.AddComponent<SummonedEnemyRuntime>();
        }

        runtime.Initialize(this, playerTarget, summonActivationDelay, entry.SpawnStyle, skeletonRiseDepth, slimeStartScaleMultiplier, beholderStartScaleMultiplier);
        liveSummons.Add(runtime);

        if (profile.SpawnVfx != null)
        {
            Instantiate(profile.SpawnVfx, spawnPosition, Quaternion.identity);
        }

        if (profile.AudioSource != null && profile.SpawnAudio != null)
        {
            profile.AudioSource.PlayOneShot(profile.SpawnAudio);
        }
    }

    private bool TryResolveSpawnPosition(EnemySummonProfile profile, out Vector3 spawnPosition)
    {
        // This is the out value when every attempt fails.
        spawnPosition = transform.position;

        Vector3 center = transform.position;
        if (profile.SpawnPoints != null && profile.SpawnPoints.Length > 0)
        {
            Transform chosen = profile.SpawnPoints[Random.Range(0, profile.SpawnPoints.Length)];
            // A null spawn point leaves the centre at this object's position.
            if (chosen != null)
            {
                center = chosen.position;
            }
        }
        else
        {
            float minRadius = Mathf.Max(0f, profile.MinSpawnRadius);
            // max is kept at least 0.1 above min so the range is never empty. Min 2 and radius 3
            // give distances of 2 to 3; min 2 and radius 1 give 2 to 2.1.
            float maxRadius = Mathf.Max(minRadius + 0.1f, profile.SpawnRadius);
            Vector2 direction = Random.insideUnitCircle;
            // A near-zero vector cannot be normalized reliably, so a new one is drawn.
            direction = direction.sqrMagnitude > 0.0001f ? direction.normalized : Random.insideUnitCircle.normalized;
            float distance = Random.Range(minRadius, maxRadius);
            center += new Vector3(direction.x, 0f, direction.y) * distance;
        }

        // Up to 8 attempts; each needs a NavMesh point within the sample distance (at least 0.5)
        // that is at least MinDistanceFromPlayer from the player.
        for (int attempt = 0; attempt < 8; attempt++)
        {
            if (NavMesh.SamplePosition(center, out NavMeshHit hit, Mathf.Max(0.5f, profile.NavMeshSampleDistance), NavMesh.AllAreas))
            {
                if (playerTarget == null || Vector3.Distance(hit.position, playerTarget.position) >= profile.MinDistanceFromPlayer)
                {
                    spawnPosition = hit.position;
                    return true;
                }
            }

            Vector2 retryDirection = Random.insideUnitCircle;
            retryDirection = retryDirection.sqrMagnitude > 0.0001f ? retryDirection.normalized : Vector2.right;
            float retryDistance = Random.Range(Mathf.Max(0f, profile.MinSpawnRadius), Mathf.Max(profile.MinSpawnRadius + 0.1f, profile.SpawnRadius));
            // Retries always circle this object, even when the first centre came from a spawn
            // point.
            center = transform.position + new Vector3(retryDirection.x, 0f, retryDirection.y) * retryDistance;
        }

        return false;
    }

    private EnemySummonProfile GetProfile(string profileId)
    {
        if (profiles == null)
        {
            return null;
        }

        for (int i = 0; i < profiles.Length; i++)
        {
            EnemySummonProfile profile = profiles[i];
            if (profile != null && string.Equals(profile.ProfileId, profileId, System.StringComparison.Ordinal))
            {
                return profile;
            }
        }

        return null;
    }

    private bool CanUseProfile(EnemySummonProfile profile)
    {
        if (profile == null)
        {
            return false;
        }

        int uses = GetProfileUses(profile.ProfileId);
        // With MaxUses 1, a second request finds uses 1 ≥ 1 and is refused.
        if (profile.MaxUses > 0 && uses >= profile.MaxUses)
        {
            return false;
        }

        // A MaxAliveSummons of 0 or less makes the profile unusable.
        if (CountLiveSummons() >= profile.MaxAliveSummons)
        {
            return false;
        }

        // A profile that has never been used has a ready time of 0, so it is ready at once.
        return Time.time >= GetNextReadyTime(profile.ProfileId);
    }

    private void RecordProfileUse(EnemySummonProfile profile)
    {
        string key = profile.ProfileId ?? string.Empty;
        profileUses[key] = GetProfileUses(key) + 1;
        nextReadyTimes[key] = Time.time + Mathf.Max(0f, profile.Cooldown);
    }

    private int GetProfileUses(string profileId)
    {
        return profileUses.TryGetValue(profileId ?? string.Empty, out int uses) ? uses : 0;
    }

    private float GetNextReadyTime(string profileId)
    {
        return nextReadyTimes.TryGetValue(profileId ?? string.Empty, out float readyTime) ? readyTime : 0f;
    }

    private int CountLiveSummons()
    {
        CleanupDeadSummons();
        return liveSummons.Count;
    }

    private void CleanupDeadSummons()
    {
        for (int i = liveSummons.Count - 1; i >= 0; i--)
        {
            // Unity's == null check also catches destroyed components; entries whose IsAlive is
            // false are dropped too.
            if (liveSummons[i] == null || !liveSummons[i].IsAlive)
            {
                liveSummons.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Only prunes the list. The given runtime is removed only if it is already destroyed or not
    /// alive.
    /// </summary>
    internal void NotifySummonReleased(SummonedEnemyRuntime runtime)
    {
        if (runtime == null)
        {
            return;
        }

        CleanupDeadSummons();
    }
}
