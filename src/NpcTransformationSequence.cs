/*
 * Turns an ally NPC into the boss after a battle. BeginTransformation starts a coroutine that
 * disables the ally's AI, plays its pain trigger, fog and camera shake, hides the ally, reveals
 * the enemy root in the ally's place, shows the boss presentation and then allows combat.
 * References left empty are filled from this object and the enemy root, both on enable and when
 * the transformation begins. While the component is enabled, the boss health's OnDeath hides the
 * presentation and marks the encounter completed.
 */
using UnityEngine;
using TMPro;
using Object = UnityEngine.Object;

/// <summary>
/// Isolated after-battle NPC transformation.
/// </summary>
[DisallowMultipleComponent]
public sealed class NpcTransformationSequence : MonoBehaviour
{
    [Header("Encounter")]
    [SerializeField] private ConsequenceEncounterController encounterController;

    [Header("Roots")]
    [SerializeField] private GameObject allyRoot;
    [SerializeField] private GameObject enemyRoot;

    [Header("NPC")]
    [SerializeField] private EnemyAIBase allyAi;
    [SerializeField] private Animator allyAnimator;

    [Header("Boss")]
    [SerializeField] private ConsequenceBossAI bossAi;
    [SerializeField] private HealthComponent bossHealth;

    [Header("Effects")]
    [SerializeField] private ParticleSystem transformationFog;
    [SerializeField] private bool alignEnemyToAllyPosition = true;
    [SerializeField] private BossEncounterPresentation bossPresentation;
    [SerializeField] private CameraShakeController cameraShake;
    [SerializeField] private string allyPainTrigger = "Knockdown";
    [SerializeField] private float allyPainLeadTime = 0.45f;
    [SerializeField] private float hideAllyDelay = 0.45f;
    [SerializeField] private float enemyRevealDelay = 2f;
    [SerializeField] private string bossDisplayName = "Consequence";
    [SerializeField] private float bossPresentationDelay = 0.2f;
    [SerializeField] private float bossAggroDelay = 1.1f;
    [SerializeField] private bool alignFogToAllyPosition = true;

    /// <summary>
    /// A one-shot guard. Nothing here resets it, so a second BeginTransformation only logs a
    /// warning.
    /// </summary>
    private bool transformationStarted;

    /// <summary>
    /// By default the ally is this object, along with its own AI and its first Animator, including
    /// inactive children.
    /// </summary>
    private void Reset()
    {
        encounterController = GetComponent<ConsequenceEncounterController>();
        allyRoot = gameObject;
        allyAi = GetComponent<EnemyAIBase>();
        allyAnimator = GetComponentInChildren<Animator>(true);
    }

    private void OnEnable()
    {
        ResolveReferences();
        if (bossHealth != null)
        {
            bossHealth.OnDeath += HandleBossDeath;
        }
    }

    private void OnDisable()
    {
        if (bossHealth != null)
        {
            bossHealth.OnDeath -= HandleBossDeath;
        }
    }

    public void BeginTransformation()
    {
        if (transformationStarted)
        {
            Debug.LogWarning("NPC transformation was already started.", this);
            return;
        }

        ResolveReferences();
        // Without an enemy root, the guard flag stays false, so the call can be retried after one
        // is assigned.
        if (enemyRoot == null)
        {
            Debug.LogError("Cannot transform NPC because Enemy Root is not assigned.", this);
            return;
        }

        transformationStarted = true;
        StartCoroutine(TransformationRoutine());
    }

    private void ResolveReferences()
    {
        if (encounterController == null)
        {
            encounterController = GetComponent<ConsequenceEncounterController>();
        }
        if (allyRoot == null)
        {
            allyRoot = gameObject;
        }
        if (allyAi == null && allyRoot != null)
        {
            allyAi = allyRoot.GetComponent<EnemyAIBase>();
        }
        if (allyAnimator == null && allyRoot != null)
        {
            allyAnimator = allyRoot.GetComponentInChildren<Animator>(true);
        }
        if (bossAi == null && enemyRoot != null)
        {
            bossAi = enemyRoot.GetComponent<ConsequenceBossAI>();
        }
        if (bossHealth == null && enemyRoot != null)
        {
            bossHealth = enemyRoot.GetComponent<HealthComponent>();
        }
    }

    /// <summary>
    /// The waits use scaled WaitForSeconds, so the sequence pauses while Time.timeScale is zero.
    /// </summary>
    private System.Collections.IEnumerator TransformationRoutine()
    {
        DisableAllyAi();
        TriggerIfPresent(allyAnimator, allyPainTrigger);
        if (allyPainLeadTime > 0f)
        {
            yield return new WaitForSeconds(allyPainLeadTime);
        }

        if (transformationFog != null)
        {
            AlignTransformationFog();
            transformationFog.Play(true);
        }
        if (cameraShake != null)
        {
            cameraShake.Shake();
        }

        if (hideAllyDelay > 0f)
        {
            yield return new WaitForSeconds(hideAllyDelay);
        }
        // Colliders are turned off before the ally is hidden, so nothing can still hit it during
        // the reveal.
        DisableAllyColliders();
        if (allyRoot == gameObject)
        {
            // This object runs the routine and listens for the boss's death, so it stays active
            // and only its renderers are hidden.
            foreach (Renderer renderer in allyRoot.GetComponentsInChildren<Renderer>(true))
            {
                renderer.enabled = false;
            }
        }
        else if (allyRoot != null)
        {
            allyRoot.SetActive(false);
        }

        if (enemyRevealDelay > 0f)
        {
            yield return new WaitForSeconds(enemyRevealDelay);
        }
        // The enemy is placed before it is activated, so it appears at the ally's spot.
        AlignEnemyRoot();
        if (enemyRoot != null)
        {
            enemyRoot.SetActive(true);
        }
        if (bossPresentationDelay > 0f)
        {
            yield return new WaitForSeconds(bossPresentationDelay);
        }
        if (bossPresentation != null)
        {
            bossPresentation.ShowBoss(bossDisplayName, bossHealth);
        }

        // Mathf.Max treats a negative delay as zero.
        yield return new WaitForSeconds(Mathf.Max(0f, bossAggroDelay));
        // Combat is allowed first, and then the encounter is told the battle has begun.
        bossAi?.AllowCombat();
        encounterController?.MarkConsequenceBattleStarted();
    }

    private void DisableAllyAi()
    {
        if (allyAi != null)
        {
            allyAi.enabled = false;
        }
    }

    private void DisableAllyColliders()
    {
        if (allyRoot == null)
        {
            return;
        }

        Collider[] colliders = allyRoot.GetComponentsInChildren<Collider>(true);
        foreach (Collider collider in colliders)
        {
            if (collider != null)
            {
                collider.enabled = false;
            }
        }
    }

    private void AlignTransformationFog()
    {
        if (!alignFogToAllyPosition || transformationFog == null || allyRoot == null)
        {
            return;
        }

        Transform fogTransform = transformationFog.transform;
        Vector3 fogPosition = fogTransform.position;
        Vector3 allyPosition = allyRoot.transform.position;
        fogTransform.position = new Vector3(
            allyPosition.x,
            fogPosition.y,
            allyPosition.z);
    }

    private void AlignEnemyRoot()
    {
        // Copies the ally's X, Z and rotation but keeps the enemy's height. For example, an ally
        // at (3, 0, 5) and an enemy at y 2 give (3, 2, 5).
        if (!alignEnemyToAllyPosition || enemyRoot == null || allyRoot == null)
        {
            return;
        }

        Transform enemyTransform = enemyRoot.transform;
        Vector3 enemyPosition = enemyTransform.position;
        Vector3 allyPosition = allyRoot.transform.position;
        enemyTransform.position = new Vector3(
            allyPosition.x,
            enemyPosition.y,
            allyPosition.z);
        enemyTransform.rotation = allyRoot.transform.rotation;
    }

    private void HandleBossDeath(DamageInfo damageInfo)
    {
        bossPresentation?.HideBoss();
        encounterController?.MarkEncounterCompleted();
    }

    /// <summary>
    /// Sets the trigger only when the Animator has a Trigger parameter with that name. A null
    /// Animator or a blank name is ignored.
    /// </summary>
    private static void TriggerIfPresent(Animator animator, string triggerName)
    {
        if (animator == null || string.IsNullOrWhiteSpace(triggerName))
        {
            return;
        }

        foreach (AnimatorControllerParameter parameter in animator.parameters)
        {
            if (parameter.type == AnimatorControllerParameterType.Trigger && parameter.name == triggerName)
            {
                animator.SetTrigger(triggerName);
                return;
            }
        }
    }
}
