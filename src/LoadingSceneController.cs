/*
 * Runs in the loading scene. It takes the pending target scene name, loads that scene in the
 * background and holds activation until the load reaches its ready point and a minimum display
 * time has passed. The slider shows the slower of the two. A fade-out then covers the switch and a
 * fade-in is queued for the arriving scene, while Update cycles dots after the loading text.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingSceneController : MonoBehaviour
{
    [SerializeField]
    private Slider progressSlider;
    [SerializeField]
    private float minimumLoadingTime = 2.5f;
    [SerializeField]
    private float fadeOutDuration = 0.5f;
    [SerializeField]
    private float nextSceneFadeInDuration = 0.5f;
    [Header("Loading Text")]
    [SerializeField]
    private TMP_Text loadingText;
    [SerializeField]
    private string loadingTextBase = "Loading";
    [SerializeField]
    private float dotsInterval = 0.35f;
    [SerializeField]
    private int maxDots = 3;
    private float dotsTimer;
    private int dotsCount;

    private void Awake()
    {
        RefreshLoadingText();
    }

    private void Update()
    {
        AnimateLoadingDots();
    }

    private IEnumerator Start()
    {
        if (!SceneTransitionData.HasTargetScene)
        {
            Debug.LogWarning("LoadingSceneController: No target scene was set before opening the loading scene.", this);
            yield break;
        }

        string sceneName = SceneTransitionData.TargetSceneName;
        // Clears the name once read, so a later visit to the loading scene without a new target
        // logs a warning instead of reloading this scene.
        SceneTransitionData.ClearTargetScene();

        AsyncOperation loadOperation = SceneManager.LoadSceneAsync(sceneName);
        if (loadOperation == null)
        {
            Debug.LogWarning($"LoadingSceneController: Failed to start loading scene '{sceneName}'.", this);
            yield break;
        }

        // While activation is held back, Unity stops reported progress at 0.9, so that value marks
        // a finished load here.
        loadOperation.allowSceneActivation = false;

        float elapsedTime = 0f;
        while (loadOperation.progress < 0.9f || elapsedTime < minimumLoadingTime)
        {
            elapsedTime += Time.deltaTime;

            float loadProgress = Mathf.Clamp01(loadOperation.progress / 0.9f);
            float displayProgress = minimumLoadingTime > 0f
                ? Mathf.Clamp01(elapsedTime / minimumLoadingTime)
                : 1f;

            // Shows the lesser of load and time progress; with a 2.5 s minimum, after 1 s with a
            // finished load the bar reads 0.4.
            SetProgress(Mathf.Min(loadProgress, displayProgress));
            yield return null;
        }

        SetProgress(1f);
        yield return SceneFadeController.FadeOut(fadeOutDuration);
        SceneFadeController.PrepareFadeInOnNextSceneLoad(nextSceneFadeInDuration);
        // Activation comes last, after the screen is black and the fade-in is armed.
        loadOperation.allowSceneActivation = true;
    }

    private void SetProgress(float value)
    {
        if (progressSlider != null)
        {
            progressSlider.value = Mathf.Clamp01(value);
        }
    }

    private void AnimateLoadingDots()
    {
        if (loadingText == null || dotsInterval <= 0f)
        {
            return;
        }

        dotsTimer += Time.deltaTime;

        // Loops so a long frame can advance several dots; with maxDots 3 the count runs 0, 1, 2, 3
        // and wraps to 0.
        while (dotsTimer >= dotsInterval)
        {
            dotsTimer -= dotsInterval;
            dotsCount++;
            if (dotsCount > maxDots)
            {
                dotsCount = 0;
            }

            RefreshLoadingText();
        }
    }

    private void RefreshLoadingText()
    {
        if (loadingText == null)
        {
            return;
        }

        int visibleDots = Mathf.Clamp(dotsCount, 0, Mathf.Max(0, maxDots));
        loadingText.text = loadingTextBase + new string('.', visibleDots);
    }
}
