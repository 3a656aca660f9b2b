/*
 * Drives the main menu: it swaps between the main and settings panels, sets the continue button's
 * interactable state from hasSaveData, and starts a new game through a faded scene load. Awake
 * puts the panels into their starting state, and the public methods each perform one menu action.
 * Every panel or button access is null-checked and logs a warning instead of throwing. A new game
 * passes the destination scene and spawn point to SceneTransitionData, then fades either into the
 * loading scene or straight into the destination.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenuController : MonoBehaviour
{
    [Header("Panels")]
    [SerializeField] private GameObject mainMenuPanel;
    [SerializeField] private GameObject settingsPanel;

    [Header("Scenes")]
    [SerializeField] private string startGameSceneName = "GameHub Scene";
    [SerializeField] private string startSpawnPointId;

    [Header("Loading")]
    [SerializeField] private bool useLoadingScene = true;
    [SerializeField] private string loadingSceneName = "LoadingScene";
    [SerializeField] private float fadeOutDuration = 0.5f;
    [SerializeField] private float fadeInDuration = 0.5f;

    [Header("Continue")]
    [SerializeField] private bool hasSaveData = false;
    [SerializeField] private Button continueButton;

    private void Awake()
    {
        SetInitialMenuState();
    }

    public void StartNewGame()
    {
        // Whitespace-only names are rejected as well as empty or null ones.
        if (string.IsNullOrWhiteSpace(startGameSceneName))
        {
            Debug.LogWarning("MainMenuController: Start game scene name is not assigned.");
            return;
        }

        LoadScene(startGameSceneName, startSpawnPointId);
    }

    public void ContinueGame()
    {
        if (!hasSaveData)
        {
            Debug.LogWarning("MainMenuController: Continue Game was pressed, but no save data exists yet.");
            // Re-syncs the button so it becomes non-interactable when there is no save data.
            RefreshContinueButton();
            return;
        }

        Debug.LogWarning("MainMenuController: Save loading is not implemented yet.");
    }

    public void QuitGame()
    {
        Application.Quit();

        // This does not work while clicking Play inside the Unity Editor.
        // After building the game, this will close the application.
    }

    public void OpenSettings()
    {
        SetPanelActive(mainMenuPanel, false, "mainMenuPanel");
        SetPanelActive(settingsPanel, true, "settingsPanel");
    }

    public void CloseSettings()
    {
        SetPanelActive(settingsPanel, false, "settingsPanel");
        SetPanelActive(mainMenuPanel, true, "mainMenuPanel");
    }

    public void RefreshContinueButton()
    {
        if (continueButton == null)
        {
            Debug.LogWarning("MainMenuController: Continue button is not assigned.");
            return;
        }

        continueButton.interactable = hasSaveData;
    }

    private void SetInitialMenuState()
    {
        SetPanelActive(mainMenuPanel, true, "mainMenuPanel");
        SetPanelActive(settingsPanel, false, "settingsPanel");
        RefreshContinueButton();
    }

    /// <summary>
    /// fieldName is used only in the warning, so a missing reference is reported by its inspector
    /// field name.
    /// </summary>
    private void SetPanelActive(GameObject panel, bool isActive, string fieldName)
    {
        if (panel == null)
        {
            Debug.LogWarning($"MainMenuController: {fieldName} is not assigned.");
            return;
        }

        panel.SetActive(isActive);
    }

    private void LoadScene(string sceneName, string spawnPointId = "")
    {
        // The destination is handed to SceneTransitionData first; in the loading-scene branch only
        // loadingSceneName reaches the fade, so this call is the only place the destination is
        // passed on there.
        SceneTransitionData.SetTarget(sceneName, spawnPointId);

        // A blank loadingSceneName counts as no loading scene even when useLoadingScene is true.
        if (useLoadingScene && !string.IsNullOrWhiteSpace(loadingSceneName))
        {
            StartCoroutine(
                SceneFadeController.FadeOutAndLoadScene(
                    loadingSceneName,
                    fadeOutDuration,
                    fadeInDuration
                )
            );

            return;
        }

        // Fallback: if no loading scene is assigned,
        // just load the destination directly.
        SceneTransitionData.ClearTargetScene();

        StartCoroutine(
            SceneFadeController.FadeOutAndLoadScene(
                sceneName,
                fadeOutDuration,
                fadeInDuration
            )
        );
    }
}
