/*
 * Runs the final shadow boss from its entrance to the return to the main menu. BeginShadowSpawn
 * moves and reveals the shadow, holds the player under a story lock through a timed introduction,
 * then enables combat and tells the encounter controller the battle has started. The death event
 * of the shadow's HealthComponent drives the ending: the boss card is hidden, summons are cleared,
 * effects play at the player, the player is replaced by an inert shadow copy, an ending panel is
 * shown, and the scene fades out before the menu loads, directly or through a loading scene.
 * Missing references are filled by lookup in Awake and again at spawn time, and every wait uses
 * unscaled time.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.AI;

[DisallowMultipleComponent]
public sealed class FinalShadowBattleSequence : MonoBehaviour
{
    [Header("Encounter")]
    [SerializeField]
    private FinalShadowEncounterController encounterController;

    [SerializeField]
    private PlayerStoryLock playerStoryLock;

    [SerializeField]
    private PlayerHealth playerHealth;

    [SerializeField]
    private Transform playerTransform;

    [Header("Shadow")]
    [SerializeField]
    private GameObject playerShadowRoot;

    [SerializeField]
    private bool usePlayerPositionIfSpawnPointMissing = true;

    [SerializeField]
    private Transform shadowSpawnPoint;

    [SerializeField]
    private bool alignShadowFogToSpawnPosition = true;

    [SerializeField]
    private PlayerShadowBossAI playerShadowBossAi;

    [SerializeField]
    private HealthComponent playerShadowHealth;

    [SerializeField]
    private EnemySummoner enemySummoner;

    [Header("Presentation")]
    [SerializeField]
    private BossEncounterPresentation bossPresentation;

    [SerializeField]
    private CameraShakeController cameraShake;

    [SerializeField]
    private string bossDisplayName = "Player's Shadow";

    [SerializeField]
    private ParticleSystem shadowSpawnFog;

    [SerializeField]
    private float spawnFogDelay = 1f;

    [SerializeField]
    private float introductionDelay = 0.75f;

    [SerializeField]
    private float aggroDelay = 1f;

    [SerializeField]
    private ParticleSystem playerSecondPotionVfx;

    [SerializeField]
    private ParticleSystem endingFogVfx;

    [Header("Ending")]
    [SerializeField]
    private GameObject endingPanel;

    [SerializeField]
    private TMP_Text endingText;

    [SerializeField]
    private string endingMessage = "The cycle begins again.";

    [SerializeField]
    private float postDefeatDelay = 1.4f;

    [SerializeField]
    private float endingDisplayDuration = 4f;

    [SerializeField]
    private float fadeOutDuration = 1.5f;

    [SerializeField]
    private float fadeInDuration = 0.5f;

    [SerializeField]
    private string mainMenuSceneName = "MainMenu";

    [SerializeField]
    private bool useLoadingScene = true;

    [SerializeField]
    private string loadingSceneName = "LoadingScene";

    [SerializeField]
    private float finalShadowSpawnDelay = 0.65f;

    [SerializeField]
    private float finalPauseBeforeFade = 1.1f;

    [SerializeField]
    private GameObject finalShadowVisualPrefab;

    /// <summary>
    /// These flags make BeginShadowSpawn and the ending sequence each run at most once per
    /// component instance.
    /// </summary>
    private bool spawnStarted;
    private bool endingStarted;
    /// <summary>
    /// Filled on the first call of HidePlayerRenderers and reused afterwards.
    /// </summary>
    private Renderer[] cachedPlayerRenderers;

    private void Reset()
    {
        // Editor-time defaults; at runtime Awake and ResolveReferences repeat these lookups for
        // any field still unassigned.
        encounterController = GetComponent<FinalShadowEncounterController>();
        playerStoryLock = FindFirstObjectByType<PlayerStoryLock>();
        playerHealth = FindFirstObjectByType<PlayerHealth>();
        playerTransform = playerHealth != null ? playerHealth.transform : null;
    }

    private void Awake()
    {
        // Awake runs before OnEnable, so a HealthComponent found here on playerShadowRoot is the
        // one that OnEnable subscribes to.
        ResolveReferences();

        if (playerHealth == null)
        {
            playerHealth = FindFirstObjectByType<PlayerHealth>();
        }

        if (playerTransform == null && playerHealth != null)
        {
            playerTransform = playerHealth.transform;
        }

        if (playerStoryLock == null && playerTransform != null)
        {
            playerStoryLock = playerTransform.GetComponent<PlayerStoryLock>();
        }

        if (playerShadowRoot != null)
        {
            // The shadow stays hidden until ShadowSpawnRoutine moves and activates it.
            playerShadowRoot.SetActive(false);
        }

        if (endingPanel != null)
        {
            endingPanel.SetActive(false);
        }
    }

    private void OnEnable()
    {
        if (playerShadowHealth != null)
        {
            playerShadowHealth.OnDeath += HandleShadowDeath;
        }
    }

    private void OnDisable()
    {
        if (playerShadowHealth != null)
        {
            playerShadowHealth.OnDeath -= HandleShadowDeath;
        }
    }

    public void BeginShadowSpawn()
    {
        // Repeated calls are ignored once a spawn has started, even after the routine has
        // finished.
        if (spawnStarted)
        {
            return;
        }

        // Fills any references still missing at spawn time; fields that are already assigned are
        // left as they are.
        ResolveReferences();
        spawnStarted = true;
        StartCoroutine(ShadowSpawnRoutine());
    }

    private void ResolveReferences()
    {
        // Each lookup runs only for a null field, so inspector assignments take precedence;
        // scene-wide searches take whichever instance FindFirstObjectByType returns.
        if (encounterController == null)
        {
            encounterController = GetComponent<FinalShadowEncounterController>();
        }

        if (playerStoryLock == null)
        {
            playerStoryLock = FindFirstObjectByType<PlayerStoryLock>();
        }

        if (playerHealth == null)
        {
            playerHealth = FindFirstObjectByType<PlayerHealth>();
        }

        if (playerTransform == null && playerHealth != null)
        {
            playerTransform = playerHealth.transform;
        }

        if (playerShadowBossAi == null && playerShadowRoot != null)
        {
            playerShadowBossAi = playerShadowRoot.GetComponent<PlayerShadowBossAI>();
        }

        if (playerShadowHealth == null && playerShadowRoot != null)
        {
            playerShadowHealth = playerShadowRoot.GetComponent<HealthComponent>();
        }

        if (enemySummoner == null)
        {
            enemySummoner = GetComponent<EnemySummoner>();
        }

        if (bossPresentation == null)
        {
            bossPresentation = FindFirstObjectByType<BossEncounterPresentation>();
        }

        if (cameraShake == null)
        {
            cameraShake = FindFirstObjectByType<CameraShakeController>();
        }
    }

    private IEnumerator ShadowSpawnRoutine()
    {
        // Locks the player for the introduction; the matching PopLock comes at the end of this
        // routine, after the last delay.
        playerStoryLock?.PushLock();

        Vector3 shadowSpawnPosition = ResolveShadowSpawnPosition();
        Quaternion shadowSpawnRotation = ResolveShadowSpawnRotation();

        if (playerShadowRoot != null)
        {
            // The pose is set before activation, so the shadow is first shown at the spawn pose.
            playerShadowRoot.transform.SetPositionAndRotation(shadowSpawnPosition, shadowSpawnRotation);
            playerShadowRoot.SetActive(true);
            // Called after SetActive so that an agent on the shadow is active when it is warped.
            SnapShadowToNavMesh();
        }

        // Combat stays off through the fog and the introduction; AllowCombat turns it back on only
        // after the aggro delay.
        playerShadowBossAi?.DisableCombat();

        if (shadowSpawnFog != null)
        {
            AlignShadowSpawnFog(shadowSpawnPosition);
            PlayParticleSystem(shadowSpawnFog);
        }

        // Unscaled waits let the intro proceed even when Time.timeScale is lowered or 0. With the
        // defaults the boss card appears after 1 + 0.75 = 1.75 seconds and combat starts 1 second
        // later.
        if (spawnFogDelay > 0f)
        {
            yield return new WaitForSecondsRealtime(spawnFogDelay);
        }

        if (introductionDelay > 0f)
        {
            yield return new WaitForSecondsRealtime(introductionDelay);
        }

        bossPresentation?.ShowBoss(bossDisplayName, playerShadowHealth);
        cameraShake?.Shake();

        if (aggroDelay > 0f)
        {
            yield return new WaitForSecondsRealtime(aggroDelay);
        }

        playerShadowBossAi?.AllowCombat();
        playerStoryLock?.PopLock();
        // The controller hears of the battle only after the shadow can fight and the player is
        // unlocked.
        encounterController?.StartFinalBattle();
    }

    public Vector3 GetShadowSpawnPosition()
    {
        // Exposes the same fallback chain that the actual spawn uses.
        return ResolveShadowSpawnPosition();
    }

    /// <summary>
    /// Fallback order: the spawn point, then the player's position if allowed, then the shadow
    /// root's current position, then this object's position.
    /// </summary>
    private Vector3 ResolveShadowSpawnPosition()
    {
        if (shadowSpawnPoint != null)
        {
            return shadowSpawnPoint.position;
        }

        if (usePlayerPositionIfSpawnPointMissing && playerTransform != null)
        {
            return playerTransform.position;
        }

        return playerShadowRoot != null ? playerShadowRoot.transform.position : transform.position;
    }

    /// <summary>
    /// Mirrors ResolveShadowSpawnPosition case by case, so position and rotation always come from
    /// the same source.
    /// </summary>
    private Quaternion ResolveShadowSpawnRotation()
    {
        if (shadowSpawnPoint != null)
        {
            return shadowSpawnPoint.rotation;
        }

        if (usePlayerPositionIfSpawnPointMissing && playerTransform != null)
        {
            return playerTransform.rotation;
        }

        return playerShadowRoot != null ? playerShadowRoot.transform.rotation : transform.rotation;
    }

    private void AlignShadowSpawnFog(Vector3 spawnPosition)
    {
        if (!alignShadowFogToSpawnPosition || shadowSpawnFog == null)
        {
            return;
        }

        Transform fogTransform = shadowSpawnFog.transform;
        Vector3 fogPosition = fogTransform.position;
        // Only x and z follow the spawn point and the fog keeps its height: a spawn at (4, 0, 2)
        // with the fog at y 1.5 moves the fog to (4, 1.5, 2).
        fogTransform.position = new Vector3(spawnPosition.x, fogPosition.y, spawnPosition.z);
    }

    private void SnapShadowToNavMesh()
    {
        if (playerShadowRoot == null)
        {
            return;
        }

        // Searches up to 4 units from the shadow for the nearest NavMesh point in any area; if
        // none is found, the shadow keeps its unsnapped position.
        if (!NavMesh.SamplePosition(playerShadowRoot.transform.position, out NavMeshHit hit, 4f, NavMesh.AllAreas))
        {
            Debug.LogWarning("Player Shadow spawn point is not close to NavMesh, so the shadow may not move.", this);
            return;
        }

        playerShadowRoot.transform.position = hit.position;

        NavMeshAgent agent = playerShadowRoot.GetComponent<NavMeshAgent>();
        if (agent != null && agent.enabled)
        {
            // Warp keeps an enabled agent's internal position in step with the transform that was
            // just moved.
            agent.Warp(hit.position);
        }
    }

    private void HandleShadowDeath(DamageInfo damageInfo)
    {
        // If the player has already died, the shadow's death does not start the ending.
        if (playerHealth != null && playerHealth.IsDead)
        {
            return;
        }

        bossPresentation?.HideBoss();
        encounterController?.MarkFinalBossDefeated();

        // endingStarted is set in EndingRoutine's first step, which StartCoroutine runs at once up
        // to the first yield, so a later death event already sees it as true.
        if (!endingStarted)
        {
            StartCoroutine(EndingRoutine());
        }
    }

    private IEnumerator EndingRoutine()
    {
        endingStarted = true;
        // The controller request, the player lock and the summon clearing all happen before the
        // first wait, so they take effect immediately on defeat.
        encounterController?.RequestEnding();
        playerStoryLock?.PushLock();
        enemySummoner?.ClearSummons(true);

        // With the defaults the ending panel appears after 1.4 + 0.65 + 1.1 = 3.15 seconds of
        // unscaled time, and the fade begins 4 seconds later.
        if (postDefeatDelay > 0f)
        {
            yield return new WaitForSecondsRealtime(postDefeatDelay);
        }

        AlignEndingEffectsToPlayer();
        PlayParticleSystem(playerSecondPotionVfx);
        PlayParticleSystem(endingFogVfx);

        if (finalShadowSpawnDelay > 0f)
        {
            yield return new WaitForSecondsRealtime(finalShadowSpawnDelay);
        }

        // The player is hidden in the same step in which the shadow visual is spawned at the
        // player's pose, so the visual takes the player's place.
        HidePlayerRenderers();
        SpawnFinalShadowVisual();

        if (finalPauseBeforeFade > 0f)
        {
            yield return new WaitForSecondsRealtime(finalPauseBeforeFade);
        }

        ShowEndingPanel();

        if (endingDisplayDuration > 0f)
        {
            yield return new WaitForSecondsRealtime(endingDisplayDuration);
        }

        // Waits for the fade to finish before marking the encounter completed and loading the
        // menu.
        yield return SceneFadeController.FadeOut(fadeOutDuration);
        encounterController?.MarkEncounterCompleted();

        yield return LoadMainMenuRoutine();
    }

    private IEnumerator LoadMainMenuRoutine()
    {
        // Time.timeScale is global and carries over into the next scene, so it is reset to normal
        // before loading.
        Time.timeScale = 1f;

        // CanStreamedLevelBeLoaded needs the scene in Build Settings; if the check fails, the
        // routine stops after logging and the current scene stays loaded behind the fade.
        if (string.IsNullOrWhiteSpace(mainMenuSceneName) || !Application.CanStreamedLevelBeLoaded(mainMenuSceneName))
        {
            Debug.LogError($"{nameof(FinalShadowBattleSequence)}: Main menu scene '{mainMenuSceneName}' is not available in Build Settings.", this);
            yield break;
        }

        // The loading scene is used only when it is enabled, named and loadable; otherwise the
        // menu loads directly. Both paths request a fade-in for the next loaded scene.
        if (useLoadingScene && !string.IsNullOrWhiteSpace(loadingSceneName) && Application.CanStreamedLevelBeLoaded(loadingSceneName))
        {
            // Records the menu as the target, with an empty second argument, before the loading
            // scene is loaded.
            SceneTransitionData.SetTarget(mainMenuSceneName, "");
            SceneFadeController.PrepareFadeInOnNextSceneLoad(fadeInDuration);
            UnityEngine.SceneManagement.SceneManager.LoadScene(loadingSceneName);
            yield break;
        }

        SceneFadeController.PrepareFadeInOnNextSceneLoad(fadeInDuration);
        UnityEngine.SceneManagement.SceneManager.LoadScene(mainMenuSceneName);
    }

    private void ShowEndingPanel()
    {
        if (endingPanel == null)
        {
            return;
        }

        endingPanel.SetActive(true);

        if (endingText != null)
        {
            endingText.text = endingMessage;
        }
    }

    private static void PlayParticleSystem(ParticleSystem particleSystem)
    {
        if (particleSystem == null)
        {
            return;
        }

        // The object is activated first because a particle system on an inactive GameObject does
        // not play; Play(true) also starts child systems.
        particleSystem.gameObject.SetActive(true);
        particleSystem.Play(true);
    }

    /// <summary>
    /// Uses the player's position at this moment, after the post-defeat delay.
    /// </summary>
    private void AlignEndingEffectsToPlayer()
    {
        if (playerTransform == null)
        {
            return;
        }

        AlignParticleSystemToPosition(playerSecondPotionVfx, playerTransform.position);
        AlignParticleSystemToPosition(endingFogVfx, playerTransform.position);
    }

    private static void AlignParticleSystemToPosition(ParticleSystem particleSystem, Vector3 targetPosition)
    {
        if (particleSystem == null)
        {
            return;
        }

        Transform particleTransform = particleSystem.transform;
        Vector3 particlePosition = particleTransform.position;
        // As with the spawn fog, only x and z follow the target and the effect keeps its own
        // height.
        particleTransform.position = new Vector3(targetPosition.x, particlePosition.y, targetPosition.z);
    }

    private void SpawnFinalShadowVisual()
    {
        if (finalShadowVisualPrefab == null || playerTransform == null)
        {
            return;
        }

        // The copy starts at the player's pose; its AI, its health and every collider, inactive
        // children included, are switched off so it stays an inert visual.
        GameObject spawnedVisual = Instantiate(finalShadowVisualPrefab, playerTransform.position, playerTransform.rotation);

        EnemyAIBase enemyAi = spawnedVisual.GetComponent<EnemyAIBase>();
        if (enemyAi != null)
        {
            enemyAi.enabled = false;
        }

        HealthComponent health = spawnedVisual.GetComponent<HealthComponent>();
        if (health != null)
        {
            health.enabled = false;
        }

        Collider[] colliders = spawnedVisual.GetComponentsInChildren<Collider>(true);
        foreach (Collider col in colliders)
        {
            if (col != null)
            {
                col.enabled = false;
            }
        }
    }

    private void HidePlayerRenderers()
    {
        if (playerTransform == null)
        {
            return;
        }

        if (cachedPlayerRenderers == null || cachedPlayerRenderers.Length == 0)
        {
            // Inactive child objects are included, so their renderers are disabled as well.
            cachedPlayerRenderers = playerTransform.GetComponentsInChildren<Renderer>(true);
        }

        foreach (Renderer renderer in cachedPlayerRenderers)
        {
            if (renderer != null)
            {
                renderer.enabled = false;
            }
        }
    }
}
