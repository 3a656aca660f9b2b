/*
 * Keeps one persistent full-screen black overlay and fades its alpha for scene transitions. Static
 * methods create the instance on demand, keep it across scene loads and run fades on its
 * coroutines. PrepareFadeInOnNextSceneLoad turns the screen black and records the current scene
 * name. The fade-in then starts on the first sceneLoaded event, or on the first Update that sees a
 * different active scene name, whichever comes first. A new fade stops any running one and starts
 * from the current alpha.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SceneFadeController : MonoBehaviour
{
    /// <summary>
    /// Uses the top 16-bit sorting value so this canvas draws above overlay canvases with any lower
    /// order.
    /// </summary>
    private const int FadeSortingOrder = short.MaxValue;

    [SerializeField]
    private bool fadeInOnAwake;

    [SerializeField]
    private float awakeFadeInDuration = 0.5f;

    private static SceneFadeController instance;
    /// <summary>
    /// Static so the pending fade-in request survives the scene load independently of any instance.
    /// </summary>
    private static bool fadeInOnNextSceneLoad;
    private static float nextSceneFadeInDuration = 0.5f;
    private static string fadeInRequestedFromScene;

    private Image fadeImage;
    private Coroutine fadeRoutine;

    public static IEnumerator FadeOut(float duration)
    {
        SceneFadeController controller = EnsureInstance();
        yield return controller.FadeTo(1f, duration);
    }

    public static IEnumerator FadeIn(float duration)
    {
        SceneFadeController controller = EnsureInstance();
        yield return controller.FadeTo(0f, duration);
    }

    public static IEnumerator FadeOutAndLoadScene(string sceneName, float fadeOutDuration, float fadeInDuration)
    {
        yield return FadeOut(fadeOutDuration);
        PrepareFadeInOnNextSceneLoad(fadeInDuration);
        SceneManager.LoadScene(sceneName);
    }

    public static void PrepareFadeInOnNextSceneLoad(float fadeInDuration)
    {
        SceneFadeController controller = EnsureInstance();
        controller.SetAlpha(1f);
        fadeInOnNextSceneLoad = true;
        nextSceneFadeInDuration = Mathf.Max(0f, fadeInDuration);
        fadeInRequestedFromScene = SceneManager.GetActiveScene().name;
    }

    private static SceneFadeController EnsureInstance()
    {
        if (instance != null)
        {
            return instance;
        }

        GameObject controllerObject = new GameObject("Scene Fade Controller");
        // AddComponent runs Awake at once, which assigns instance, so the next line returns the
        // new controller.
        controllerObject.AddComponent<SceneFadeController>();
        DontDestroyOnLoad(controllerObject);
        return instance;
    }

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            // A second controller, such as one placed in a later scene, removes itself so the
            // persistent one stays the only instance.
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);
        if (fadeImage == null)
        {
            CreateFadeCanvas();
        }

        if (fadeInOnAwake)
        {
            SetAlpha(1f);
            StartCoroutine(FadeIn(awakeFadeInDuration));
        }
    }

    private void OnEnable()
    {
        SceneManager.sceneLoaded += HandleSceneLoaded;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= HandleSceneLoaded;
    }

    private void Update()
    {
        if (!fadeInOnNextSceneLoad)
        {
            return;
        }

        // Backs up the sceneLoaded handler by watching for a change of active scene name.
        if (SceneManager.GetActiveScene().name == fadeInRequestedFromScene)
        {
            return;
        }

        StartPreparedFadeIn();
    }

    private void HandleSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (!fadeInOnNextSceneLoad)
        {
            return;
        }

        StartPreparedFadeIn();
    }

    private void StartPreparedFadeIn()
    {
        // Clearing the flag first means whichever of Update and HandleSceneLoaded runs first
        // starts the fade, and the other skips it.
        fadeInOnNextSceneLoad = false;
        StartCoroutine(FadeIn(nextSceneFadeInDuration));
    }

    private void CreateFadeCanvas()
    {
        Canvas canvas = gameObject.GetComponent<Canvas>();
        if (canvas == null)
        {
            canvas = gameObject.AddComponent<Canvas>();
        }

        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = FadeSortingOrder;

        if (gameObject.GetComponent<GraphicRaycaster>() == null)
        {
            gameObject.AddComponent<GraphicRaycaster>();
        }

        GameObject overlayObject = new GameObject("Fade Overlay");
        overlayObject.transform.SetParent(transform, false);

        RectTransform rectTransform = overlayObject.AddComponent<RectTransform>();
        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = Vector2.one;
        rectTransform.offsetMin = Vector2.zero;
        rectTransform.offsetMax = Vector2.zero;

        fadeImage = overlayObject.AddComponent<Image>();
        fadeImage.color = Color.clear;
        fadeImage.raycastTarget = false;
    }

    private IEnumerator FadeTo(float targetAlpha, float duration)
    {
        if (fadeRoutine != null)
        {
            // Stops a running fade so two routines never write alpha together; the new one starts
            // from wherever the old one left off.
            StopCoroutine(fadeRoutine);
        }

        fadeRoutine = StartCoroutine(FadeRoutine(targetAlpha, duration));
        yield return fadeRoutine;
    }

    private IEnumerator FadeRoutine(float targetAlpha, float duration)
    {
        float startAlpha = fadeImage.color.a;
        float elapsedTime = 0f;
        // Zero or negative durations jump straight to the target alpha.
        duration = Mathf.Max(0f, duration);

        if (duration <= 0f)
        {
            SetAlpha(targetAlpha);
            fadeRoutine = null;
            yield break;
        }

        while (elapsedTime < duration)
        {
            // Unscaled time keeps fades moving while Time.timeScale is 0; fading from 0 to 1 over
            // 0.5 s reaches alpha 0.5 after 0.25 s.
            elapsedTime += Time.unscaledDeltaTime;
            float normalizedTime = Mathf.Clamp01(elapsedTime / duration);
            SetAlpha(Mathf.Lerp(startAlpha, targetAlpha, normalizedTime));
            yield return null;
        }

        SetAlpha(targetAlpha);
        fadeRoutine = null;
    }

    private void SetAlpha(float alpha)
    {
        if (fadeImage == null)
        {
            return;
        }

        Color color = fadeImage.color;
        color.a = Mathf.Clamp01(alpha);
        fadeImage.color = color;
        // The overlay blocks clicks only while its alpha is above 0.01, so a finished fade-in
        // leaves the UI usable.
        fadeImage.raycastTarget = color.a > 0.01f;
    }
}
