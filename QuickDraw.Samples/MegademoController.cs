/*
 * Runs a demo reel over the scenes listed in sceneNames, loading each additively. NextScene and
 * PreviousScene start a coroutine that slides the scene-name labels across the panel and, halfway
 * through, unloads the current scene and loads its neighbour. When that load completes,
 * PrepareScene resets QDraw settings and connects the new scene's DemoBase and help canvas to the
 * UI. isAnimating is shared by Update and both coroutines: it stops the idle layout from
 * overwriting the slide and drops new requests mid-slide. H cycles how much UI is hidden and V
 * toggles vsync.
 */
using System;
using System.Collections;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace QuickDraw.Samples
{
    internal class MegademoController : MonoBehaviour
    {
        public string[] sceneNames;
        public AnimationCurve textAnimation = AnimationCurve.Linear(0f, 0f, 1f, 1f);

        [Space]
        public UserInputController userInputController;
        public RectTransform parentPanel;
        public RectTransform anchor;
        public Text unityVersionText;
        public Text leftText;
        public Text rightText;
        public Camera helperCamera;
        public RectTransform header;
        public RectTransform footer;

        private bool isAnimating;
        private Canvas helpPanelCanvas;
        private HideMode hideMode;

        private int SceneCount => sceneNames.Length;
        private int currentScene;
        /// <summary>
        /// The setter wraps any index into 0..SceneCount-1: with 4 scenes, 5 becomes 1 and -1
        /// becomes 3.
        /// </summary>
        private int CurrentScene
        {
            get { return currentScene;}
            set
            {
                currentScene = value;
                while (currentScene >= SceneCount)
                {
                    currentScene %= SceneCount;
                }

                while (currentScene < 0)
                {
                    currentScene += SceneCount;
                }
            }
        }

        private void Start()
        {
            unityVersionText.text = Application.unityVersion;
            // Scales pixel size down on screens narrower than 1920 pixels, capped at 1: a 960-wide
            // screen gives 0.5.
            QDraw.PixelSizeMultiplier = Math.Min(1f, Screen.width / 1920f);
            if (sceneNames.Any())
            {
                // Nothing has been loaded by this controller yet, so the unload step is skipped.
                GoToScene(0, unloadCurrentScene: false);
            }
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.V))
            {
                if (QualitySettings.vSyncCount == 0)
                {
                    QualitySettings.vSyncCount = 1;
                }
                else
                {
                    QualitySettings.vSyncCount = 0;
                }
            }

            if (Input.GetKeyDown(KeyCode.H))
            {
                // Each H press steps Nothing to HelpPanel to Everything and back to Nothing.
                switch (hideMode)
                {
                    case HideMode.Nothing:
                        hideMode = HideMode.HelpPanel;
                        break;

                    case HideMode.HelpPanel:
                        hideMode = HideMode.Everything;
                        break;

                    case HideMode.Everything:
                        hideMode = HideMode.Nothing;
                        break;

                    default:
                        throw new ArgumentOutOfRangeException("hideMode");
                }

                ApplyCurrentHideMode();
            }

            // While idle, every frame fits both labels to the panel width, parks the anchor one
            // panel width right and shows only the current name, so layout follows panel resizes.
            if (isAnimating == false)
            {
                float panelWidth = parentPanel.GetComponent<RectTransform>().rect.width;
                var leftTextRt = leftText.GetComponent<RectTransform>();
                var rightTextRt = rightText.GetComponent<RectTransform>();

                leftTextRt.sizeDelta = new Vector2(panelWidth, leftTextRt.sizeDelta.y);
                rightTextRt.sizeDelta = new Vector2(panelWidth, rightTextRt.sizeDelta.y);

                anchor.localPosition = new Vector3(panelWidth, 0, 0);
                leftText.text = GetSceneName(CurrentScene);
                rightText.enabled = false;
            }
        }

        private void ApplyCurrentHideMode()
        {
            // The help canvas shows only in Nothing mode; header and footer hide only in
            // Everything mode.
            if (helpPanelCanvas != null)
            {
                helpPanelCanvas.enabled = hideMode == HideMode.Nothing;
            }

            header.gameObject.SetActive(hideMode != HideMode.Everything);
            footer.gameObject.SetActive(hideMode != HideMode.Everything);
        }

        private IEnumerator AnimateNext()
        {
            // Set before anything else so NextScene, PreviousScene and Update's idle layout all
            // stand aside until the slide ends.
            isAnimating = true;

            rightText.enabled = true;
            leftText.text = GetSceneName(CurrentScene);
            rightText.text = GetSceneName(CurrentScene + 1);

            var panelRt = parentPanel.GetComponent<RectTransform>();
            float panelWidth = panelRt.rect.width;

            var anchorRt = anchor.GetComponent<RectTransform>();

            var time = 0f;
            bool sceneChanged = false;
            // The loop ends once accumulated time passes 1, so the slide takes about one second
            // whatever the frame rate.
            while (time <= 1f)
            {
                // LerpUnclamped lets a curve that overshoots 0..1 move the anchor past either end.
                anchorRt.localPosition = Vector3.LerpUnclamped(new Vector3(panelWidth, 0, 0), Vector3.zero, textAnimation.Evaluate(time));
                time += Time.deltaTime;

                // The scene switch fires once, on the first frame after half a second, while the
                // labels are mid-slide.
                if (sceneChanged == false && time > 0.5f)
                {
                    GoToScene(CurrentScene + 1);
                    sceneChanged = true;
                }

                yield return null;
            }

            isAnimating = false;
        }

        private IEnumerator AnimatePrevious()
        {
            isAnimating = true;

            rightText.enabled = true;
            leftText.text = GetSceneName(CurrentScene - 1);
            rightText.text = GetSceneName(CurrentScene);

            var panelRt = parentPanel.GetComponent<RectTransform>();
            float panelWidth = panelRt.rect.width;

            var anchorRt = anchor.GetComponent<RectTransform>();

            var time = 0f;
            var sceneChanged = false;
            while (time <= 1f)
            {
                // Inverting the curve reverses AnimateNext's motion: with the default linear curve
                // the anchor goes from zero out to panelWidth.
                anchorRt.localPosition = Vector3.LerpUnclamped(new Vector3(panelWidth, 0, 0), Vector3.zero, 1f - textAnimation.Evaluate(time));
                time += Time.deltaTime;

                if (sceneChanged == false && time > 0.5f)
                {
                    GoToScene(CurrentScene - 1);
                    sceneChanged = true;
                }

                yield return null;
            }

            isAnimating = false;
        }

        /// <summary>
        /// Wraps the index the same way as CurrentScene but without storing it, so callers can ask
        /// for the neighbours CurrentScene + 1 and - 1.
        /// </summary>
        private string GetSceneName(int index)
        {
            while (index >= SceneCount)
            {
                index %= SceneCount;
            }

            while (index < 0)
            {
                index += SceneCount;
            }

            return sceneNames[index];
        }

        [UsedImplicitly]
        public void NextScene()
        {
            // A request made while a slide is running is dropped, not queued.
            if (isAnimating)
            {
                return;
            }
            StartCoroutine(AnimateNext());
        }

        [UsedImplicitly]
        public void PreviousScene()
        {
            if (isAnimating)
            {
                return;
            }
            StartCoroutine(AnimatePrevious());
        }

        private void GoToScene(int sceneIndex, bool unloadCurrentScene = true)
        {
            // The unload must read CurrentScene before it is reassigned below, or the wrong scene
            // would be unloaded.
            if (unloadCurrentScene)
            {
                SceneManager.UnloadSceneAsync(GetSceneName(CurrentScene));
            }

            // The helper camera stays on from the start of the load until PrepareScene turns it
            // off.
            helperCamera.enabled = true;

            var asyncLoad = SceneManager.LoadSceneAsync(GetSceneName(sceneIndex), LoadSceneMode.Additive);
            // Updated right after the load starts, so PrepareScene finds the new scene by this
            // index.
            CurrentScene = sceneIndex;

            asyncLoad.completed += operation =>
            {
                PrepareScene();
            };
        }

        private void PrepareScene()
        {
            // Each new scene starts from QDraw's default settings.
            QDraw.ResetAllSettingsToDefault();

            helperCamera.enabled = false;
            var scene = SceneManager.GetSceneByName(GetSceneName(CurrentScene));
            var objs = scene.GetRootGameObjects();

            // Only root objects are searched; if several carry DemoBase or HelpPanel, the last one
            // wins, and if none carries a HelpPanel the previous canvas reference is kept.
            foreach (var obj in objs)
            {
                var demo = obj.GetComponent<DemoBase>();
                if (demo != null)
                {
                    userInputController.demoBase = demo;
                }

                var panel = obj.GetComponent<HelpPanel>();
                if (panel != null)
                {
                    helpPanelCanvas = panel.GetComponent<Canvas>();
                }
            }

            // Applies the current hide mode to the newly found help canvas.
            ApplyCurrentHideMode();
        }

        private enum HideMode
        {
            Nothing,
            HelpPanel,
            Everything
        }
    }
}
