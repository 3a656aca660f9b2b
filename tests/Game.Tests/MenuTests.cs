/*
 * Checks the menu-side UI: the main menu's panels and buttons, the hover image toggle, the
 * breathing logo, and the loading scene that fades into its target. Scenes are registered with
 * builders that create their objects when loaded. Scene changes pass through the static
 * SceneTransitionData, which the main menu fills and the loading scene reads. OverlayAlpha gives
 * the alpha of the fade controller's image, or 0 when there is none, and the tests sample it in
 * the frame before a scene switch to show the fade had finished first.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests : TestWorld
{
    internal static float OverlayAlpha() => Object.FindFirstObjectByType<SceneFadeController>()?.GetComponentInChildren<Image>().color.a ?? 0f;

    [Fact]
    public void MainMenuSwapsPanelsWarnsOnContinueQuitsAndStartsThroughTheFadeAndLoadingScene()
    {
        // SceneTransitionData is static, so it is cleared to keep an earlier test's target from
        // leaking in.
        SceneTransitionData.Clear();
        GameObject main = null, settings = null;
        Button continueButton = null, newGame = null, openSettings = null, closeSettings = null, cont = null, quit = null;
        MainMenuController menu = null;
        Engine.AddScene("Main Menu", () =>
        {
            GameObject canvas = new GameObject("Canvas");
            main = new GameObject("Main Panel");
            settings = new GameObject("Settings Panel");
            continueButton = new GameObject("Continue").AddComponent<Button>();
            menu = canvas.AddComponent<MainMenuController>();
            Engine.Set(menu, "mainMenuPanel", main);
            Engine.Set(menu, "settingsPanel", settings);
            Engine.Set(menu, "continueButton", continueButton);
            // HubStart is the spawn point id that a new game writes into SceneTransitionData
            // beside the scene name.
            Engine.Set(menu, "startSpawnPointId", "HubStart");
            // The buttons' On Click lists, as the scene file holds them.
            (newGame = new GameObject("New").AddComponent<Button>()).onClick.AddListener(menu.StartNewGame);
            (openSettings = new GameObject("Open").AddComponent<Button>()).onClick.AddListener(menu.OpenSettings);
            (closeSettings = new GameObject("Close").AddComponent<Button>()).onClick.AddListener(menu.CloseSettings);
            (cont = continueButton).onClick.AddListener(menu.ContinueGame);
            (quit = new GameObject("Quit").AddComponent<Button>()).onClick.AddListener(menu.QuitGame);
        });
        Engine.AddScene("LoadingScene", () => { });
        // LoadScene takes effect on the next frame, so one step builds the menu before its fields
        // are read.
        SceneManager.LoadScene("Main Menu");
        Engine.Step();

        Assert.True(main.activeSelf);
        Assert.False(settings.activeSelf);
        // With no save data, the Continue button starts non-interactable. Invoking onClick
        // directly still calls ContinueGame, which then warns.
        Assert.False(continueButton.interactable);
        openSettings.onClick.Invoke();
        Assert.False(main.activeSelf);
        Assert.True(settings.activeSelf);
        closeSettings.onClick.Invoke();
        Assert.True(main.activeSelf);
        Assert.False(settings.activeSelf);
        cont.onClick.Invoke();
        Assert.Contains("Warning: MainMenuController: Continue Game was pressed, but no save data exists yet.", Logs);
        quit.onClick.Invoke();
        Assert.True(Engine.QuitRequested);

        // A whitespace-only scene name counts as unassigned: StartNewGame warns and sets no
        // target.
        Engine.Set(menu, "startGameSceneName", " ");
        newGame.onClick.Invoke();
        Assert.Contains("Warning: MainMenuController: Start game scene name is not assigned.", Logs);
        Assert.False(SceneTransitionData.HasTargetScene);

        Engine.Set(menu, "startGameSceneName", "GameHub Scene");
        newGame.onClick.Invoke();
        Assert.Equal("GameHub Scene", SceneTransitionData.TargetSceneName);
        Assert.Equal("HubStart", SceneTransitionData.TargetSpawnPointId);
        float alphaBeforeLoad = 0f;
        // Steps up to 60 frames while the menu is still active and keeps the overlay alpha from
        // the last frame before the switch, which must be fully opaque.
        for (int frame = 0; frame < 60 && SceneManager.GetActiveScene().name == "Main Menu"; frame++)
        {
            alphaBeforeLoad = OverlayAlpha();
            Engine.Step();
        }

        Assert.Equal(1f, alphaBeforeLoad);
        Assert.Equal("LoadingScene", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void HoverImageIsHiddenAfterAwakeShownOnEnterAndHiddenOnExit()
    {
        GameObject button = new GameObject("Button");
        button.SetActive(false);
        Image image = new GameObject("Hover Image").AddComponent<Image>();
        ButtonHoverImageToggle toggle = button.AddComponent<ButtonHoverImageToggle>();
        Engine.Set(toggle, "targetImage", image);
        button.SetActive(true);

        Assert.False(image.enabled);
        toggle.OnPointerEnter(new PointerEventData(null));
        Assert.True(image.enabled);
        toggle.OnPointerExit(new PointerEventData(null));
        Assert.False(image.enabled);

        // Its own Image is the button's raycast target: it stays enabled and only turns clear.
        GameObject plain = new GameObject("Plain Button");
        Image own = plain.AddComponent<Image>();
        ButtonHoverImageToggle ownToggle = plain.AddComponent<ButtonHoverImageToggle>();
        // With no target assigned, the toggle works on the button's own Image, which starts at
        // canvas alpha 0.
        Assert.True(own.enabled);
        Assert.Equal(0f, own.canvasRenderer.GetAlpha());
        ownToggle.OnPointerEnter(new PointerEventData(null));
        Assert.Equal(1f, own.canvasRenderer.GetAlpha());

        // A bare toggle has neither a target nor an Image of its own, so it warns instead.
        new GameObject("Bare Button").AddComponent<ButtonHoverImageToggle>();
        Assert.Contains("Warning: ButtonHoverImageToggle: Target image is not assigned.", Logs);
    }

    [Fact]
    public void LogoBreathesBetweenItsStartScaleAndThreeAndAHalfPercentMoreAndIsRestoredOnDisable()
    {
        GameObject logo = new GameObject("Logo");
        logo.SetActive(false);
        RectTransform rect = logo.AddComponent<RectTransform>();
        // A start scale of 2 makes the bounds concrete: 3.5 percent more is 2.07. Over 300 frames
        // the x scale must stay within 2 to 2.07, reach at least 2.06, and come back to within
        // 0.01 of 2.
        rect.localScale = new Vector3(2f, 2f, 2f);
        LogoBreathingAnimation breathing = logo.AddComponent<LogoBreathingAnimation>();
        logo.SetActive(true);

        float min = float.MaxValue, max = float.MinValue;
        for (int frame = 0; frame < 300; frame++)
        {
            Engine.Step();
            min = Mathf.Min(min, rect.localScale.x);
            max = Mathf.Max(max, rect.localScale.x);
            // x and y must scale together on every frame.
            Assert.Equal(rect.localScale.x, rect.localScale.y);
        }

        Assert.InRange(min, 2f, 2.01f);
        Assert.InRange(max, 2.06f, 2.07f + 1e-5f);
        // Disabling the component puts the start scale back exactly.
        breathing.enabled = false;
        Assert.Equal(new Vector3(2f, 2f, 2f), rect.localScale);
    }

    [Fact]
    public void LoadingSceneFillsNoFasterThanTheMinimumTimeCyclesDotsThenFadesIntoTheTarget()
    {
        // The target is set before the loading scene opens, as the main menu does when starting a
        // game.
        SceneTransitionData.SetTarget("Level", "Gate");
        Slider slider = null;
        TextMeshProUGUI text = null;
        Engine.AddScene("LoadingScene", () => LoadingScene(out slider, out text));
        Engine.AddScene("Level", () => { });
        SceneManager.LoadScene("LoadingScene");

        List<string> texts = new List<string> { "Loading" };
        float alphaBeforeLoad = 0f;
        for (int frame = 1; frame < 400; frame++)
        {
            alphaBeforeLoad = OverlayAlpha();
            Engine.Step();
            if (SceneManager.GetActiveScene().name == "Level")
            {
                break;
            }

            // Caps the fill rate: at frame f the slider may show at most f/60/2.5. Counting 1/60 s
            // per frame, a full bar takes at least 150 frames however quickly the load itself
            // finishes.
            Assert.True(slider.value <= frame / 60f / 2.5f + 1e-4f);
            // Each change of text is recorded once, which gives the dot cycle in order.
            if (text.text != texts[texts.Count - 1])
            {
                texts.Add(text.text);
            }
        }

        // After three dots the text returns to plain Loading, so the dots cycle rather than keep
        // growing.
        Assert.Equal(new[] { "Loading", "Loading.", "Loading..", "Loading...", "Loading" }, texts.GetRange(0, 5));
        Assert.Equal(1f, slider.value);
        Assert.Equal(1f, alphaBeforeLoad);
        // 0.6 s after the switch, the overlay has faded out. The target scene is cleared, but the
        // spawn point id Gate is kept.
        Engine.Run(0.6f);
        Assert.Equal(0f, OverlayAlpha());
        Assert.False(SceneTransitionData.HasTargetScene);
        Assert.Equal("Gate", SceneTransitionData.TargetSpawnPointId);
    }

    [Fact]
    public void LoadingSceneWithoutATargetWarnsAndLoadsNothing()
    {
        SceneTransitionData.Clear();
        Engine.AddScene("LoadingScene", () => LoadingScene(out _, out _));
        SceneManager.LoadScene("LoadingScene");
        // Four seconds is past the 2.5 s minimum fill, yet with no target the loading scene stays
        // active.
        Engine.Run(4f);

        Assert.Contains("Warning: LoadingSceneController: No target scene was set before opening the loading scene.", Logs);
        Assert.Equal("LoadingScene", SceneManager.GetActiveScene().name);
    }

    /// The loading scene as its scene file holds it.
    internal static void LoadingScene(out Slider slider, out TextMeshProUGUI text)
    {
        GameObject root = new GameObject("Loading");
        LoadingSceneController loading = root.AddComponent<LoadingSceneController>();
        // The out parameters hand the slider and text back to the test, because the builder runs
        // inside the scene load rather than in the test body.
        Engine.Set(loading, "progressSlider", slider = new GameObject("Progress").AddComponent<Slider>());
        Engine.Set(loading, "loadingText", text = new GameObject("Loading Text").AddComponent<TextMeshProUGUI>());
    }
}
