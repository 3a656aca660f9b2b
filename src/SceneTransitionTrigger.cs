/*
 * Starts a scene change when the player enters its trigger collider, or, when a button press is
 * required, shows a prompt and waits for the interact input. On loading it records the target
 * scene and spawn id in SceneTransitionData. It then fades out and loads either the loading scene,
 * which finishes the journey, or the target scene directly. The interact action is built in code
 * from two binding paths and follows the component's enable, disable and destroy calls.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(Collider))]
public class SceneTransitionTrigger : MonoBehaviour
{
    [Header("Target")]
    [SerializeField] private string targetSceneName;
    [SerializeField] private string targetSpawnPointId;

    [Header("Loading")]
    [SerializeField] private bool useLoadingScene = true;
    [SerializeField] private string loadingSceneName = "LoadingScene";
    [SerializeField] private float fadeOutDuration = 0.5f;
    [SerializeField] private float fadeInDuration = 0.5f;

    [Header("Filter")]
    [SerializeField] private string playerTag = "Player";

    [Header("Interaction")]
    [SerializeField] private bool requireButtonPress;
    [SerializeField] private string keyboardInteractBinding = "<Keyboard>/e";
    [SerializeField] private string gamepadInteractBinding = "<Gamepad>/buttonNorth";
    [SerializeField]
    private TMP_Text promptText;
    [SerializeField]
    private string promptMessage = "Press E / Triangle";

    [Header("Prompt Highlight")]
    [SerializeField]
    private Color promptBaseColor = Color.white;
    [SerializeField]
    private Color promptHighlightColor = new Color(1f, 0.86f, 0.25f);
    [SerializeField]
    private float promptPulseSpeed = 4f;

    private bool isLoading;
    private bool playerInTrigger;
    private InputAction interactAction;

    private void Reset()
    {
        // Runs when the component is added or reset in the editor, marking the collider as a
        // trigger so enter and exit events fire.
        Collider triggerCollider = GetComponent<Collider>();
        if (triggerCollider != null)
        {
            triggerCollider.isTrigger = true;
        }
    }

    private void Awake()
    {
        // Awake runs before OnEnable, so the action exists by the time OnEnable enables it.
        CreateInteractAction();
        HidePrompt();
    }

    private void OnEnable()
    {
        interactAction?.Enable();
    }

    private void OnDisable()
    {
        interactAction?.Disable();
    }

    private void OnDestroy()
    {
        interactAction?.Dispose();
        interactAction = null;
    }

    private void Update()
    {
        UpdatePromptHighlight();

        // The highlight updates every frame, but input is read only while the player is inside, a
        // press is required and no load has started.
        if (!requireButtonPress || !playerInTrigger || isLoading)
        {
            return;
        }

        if (interactAction != null && interactAction.WasPressedThisFrame())
        {
            LoadTargetScene();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (isLoading || !IsPlayer(other))
        {
            return;
        }

        playerInTrigger = true;

        if (requireButtonPress)
        {
            ShowPrompt();
            return;
        }

        // Without a button requirement, entering is enough to start loading.
        LoadTargetScene();
    }

    private void OnTriggerExit(Collider other)
    {
        if (!IsPlayer(other))
        {
            return;
        }

        playerInTrigger = false;
        HidePrompt();
    }

    public void TryInteractTransition()
    {
        if (!playerInTrigger)
        {
            Debug.LogWarning("SceneTransitionTrigger: Interaction was pressed, but player is not inside the trigger.", this);
            return;
        }

        LoadTargetScene();
    }

    public void SetRequireButtonPress(bool value)
    {
        requireButtonPress = value;

        // Turning the requirement on does not show the prompt for a player already inside; the
        // prompt appears on the next entry.
        if (!requireButtonPress)
        {
            HidePrompt();
        }
    }

    public void LoadTargetScene()
    {
        if (string.IsNullOrWhiteSpace(targetSceneName))
        {
            Debug.LogWarning("SceneTransitionTrigger: Target scene name is not assigned.", this);
            return;
        }

        // Set before the coroutine starts, so later trigger entries and presses in Update are
        // ignored.
        isLoading = true;
        HidePrompt();
        SceneTransitionData.SetTarget(targetSceneName, targetSpawnPointId);

        if (useLoadingScene && !string.IsNullOrWhiteSpace(loadingSceneName))
        {
            StartCoroutine(SceneFadeController.FadeOutAndLoadScene(loadingSceneName, fadeOutDuration, fadeInDuration));
        }
        else
        {
            // The direct path skips the loading scene, so the scene name is cleared here while the
            // spawn id stays for the resolver in the target scene.
            SceneTransitionData.ClearTargetScene();
            StartCoroutine(SceneFadeController.FadeOutAndLoadScene(targetSceneName, fadeOutDuration, fadeInDuration));
        }
    }

    private bool IsPlayer(Collider other)
    {
        if (other == null)
        {
            return false;
        }

        if (!string.IsNullOrWhiteSpace(playerTag) && other.CompareTag(playerTag))
        {
            return true;
        }

        // Also accepts colliders on child objects, by the tag of the hierarchy root or by a
        // PlayerMovement in any parent.
        Transform rootTransform = other.transform.root;
        if (!string.IsNullOrWhiteSpace(playerTag) &&
            rootTransform != null &&
            rootTransform.CompareTag(playerTag))
        {
            return true;
        }

        return other.GetComponentInParent<PlayerMovement>() != null;
    }

    private void ShowPrompt()
    {
        if (promptText == null)
        {
            return;
        }

        promptText.gameObject.SetActive(true);
        promptText.text = promptMessage;
        // Starts at the highlight color; the next Update takes over with the pulse.
        promptText.color = promptHighlightColor;
    }

    private void HidePrompt()
    {
        if (promptText == null)
        {
            return;
        }

        promptText.gameObject.SetActive(false);
    }

    private void UpdatePromptHighlight()
    {
        if (promptText == null || !promptText.gameObject.activeSelf)
        {
            return;
        }

        // Maps the sine from -1..1 to 0..1; at speed 4 one full pulse takes about 1.57 seconds.
        float pulse = (Mathf.Sin(Time.unscaledTime * promptPulseSpeed) + 1f) * 0.5f;
        promptText.color = Color.Lerp(promptBaseColor, promptHighlightColor, pulse);
    }

    private void CreateInteractAction()
    {
        interactAction?.Dispose();

        interactAction = new InputAction(
            "SceneTransitionInteract",
            InputActionType.Button);

        // Blank bindings are skipped, and with both blank the action can never fire.
        if (!string.IsNullOrWhiteSpace(keyboardInteractBinding))
        {
            interactAction.AddBinding(keyboardInteractBinding);
        }

        if (!string.IsNullOrWhiteSpace(gamepadInteractBinding))
        {
            interactAction.AddBinding(gamepadInteractBinding);
        }
    }
}
