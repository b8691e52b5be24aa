using MireVio.DualMonitorApplication;
using MireVio.ModelViewer;
using MireVio.ModelViewer.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using static MireVio.Player.SceneKit;

namespace MireVio.Player
{
    /// <summary>
    /// The viewer's two scenes: the 2D window and the display window that it launches.
    /// </summary>
    internal static class Scenes
    {
        /// <summary>
        /// Viewer.Start loads only the 2D window; Display reaches the player as the
        /// DualMonitorApplicationManager's scene name.
        /// </summary>
        public const string Window2D = "MireVio2D";
        public const string Display = "MireVioDisplay";

        public static void Register()
        {
            UnityStandIn.Player.RegisterScene(Window2D, Build2D);
            UnityStandIn.Player.RegisterScene(Display, BuildDisplay);
        }

        /// <summary>
        /// The window's IPC link, saying which window this scene is.
        /// </summary>
        static InterProcessCommunicator Ipc(DualMonitorApplicationDisplay display)
        {
            GameObject go = Make("IPC");
            InterProcessCommunicator ipc = go.AddComponent<InterProcessCommunicator>();
            // Both scenes share this helper; only the display value tells them apart.
            go.AddComponent<DualMonitorApplicationBaseIPC>().Set("display", display).Set("ipc", ipc);
            return ipc;
        }

        /// <summary>
        /// The model viewer with its bootstrapper, which registers it before anything asks for it.
        /// </summary>
        static MV_LoadModel Viewer(bool isLkg, InterProcessCommunicator ipc)
        {
            GameObject go = Make("ModelViewer");
            MV_LoadModel mvl = go.AddComponent<MV_LoadModel>();
            // Added before the viewer's fields are set, on the same object, and handed the viewer
            // directly.
            go.AddComponent<ModelViewerBootstrapper>().Set("modelViewer", mvl);
            mvl.Set("isLkg", isLkg).Set("ipc", ipc).Set("modelHolder", Make("ModelHolder", go.transform).transform);
            return mvl;
        }

        /// <summary>
        /// The environment that follows the view: spotlight, reflection probe and the backgrounds.
        /// </summary>
        static MV_Environment Environment(bool isLkg, Transform cameraPivot, Transform camera2D, HologramCamera hologramCamera, MV_OrbitSync orbitSync)
        {
            GameObject go = Make("Environment");
            MV_Environment environment = go.AddComponent<MV_Environment>();
            Light spotLight = Make("Spotlight", go.transform).AddComponent<Light>();
            spotLight.transform.localPosition = new Vector3(0f, 10f, -5f);
            spotLight.intensity = 1f;
            spotLight.range = 30f;
            spotLight.spotAngle = 45f;
            Make("ReflectionProbe", go.transform).AddComponent<ReflectionProbe>();

            GameObject box = Make("BoxBackground", go.transform);
            DynamicBox dynamicBox = box.AddComponent<DynamicBox>();
            // Null in the 2D window, where the box gets no hologram camera.
            dynamicBox.hologramCamera = hologramCamera;
            dynamicBox.borderThickness = 0.05f;
            dynamicBox.backWallDistance = 1f;
            dynamicBox.isLkg = isLkg;
            dynamicBox.environment = environment;
            dynamicBox.Set("boxBGMaterial", new Material("BoxBackground"));
            GameObject curved = Make("CurvedBackground", go.transform, false);
            curved.transform.localScale = new Vector3(1f, 53f, 1f);
            GameObject simple = Make("SimpleBackground", go.transform, false);

            // Fields are named by strings, so the compiler does not catch a renamed field; keep
            // these names in step with MV_Environment.
            environment.Set("cameraPivot", cameraPivot).Set("camera2D", camera2D).Set("hologramCamera", hologramCamera)
                .Set("spotLight", spotLight).Set("orbitSync", orbitSync).Set("simpleBackground", simple)
                .Set("curvedBackground", curved).Set("boxBackground", box).Set("dynamicBox", dynamicBox)
                .Set("hdriSkyboxMaterial", new Material("HDRISkybox"));
            return environment;
        }

        static void Build2D()
        {
            InterProcessCommunicator ipc = Ipc(DualMonitorApplicationDisplay.Window2D);
            MV_LoadModel mvl = Viewer(false, ipc);

            GameObject pivot = Make("CameraPivot");
            Camera camera2D = Camera2D(pivot.transform);
            MV_OrbitSync orbitSync = pivot.AddComponent<MV_OrbitSync>();
            orbitSync.ipc = ipc;
            orbitSync.camera2D = camera2D;
            orbitSync.size = 5f;

            // The 2D window passes no hologram camera; the environment follows the pivot and the
            // 2D camera.
            MV_Environment environment = Environment(false, pivot.transform, camera2D.transform, null, orbitSync);
            mvl.environment = environment;

            AnalyticsManager analytics = Make("Analytics").AddComponent<AnalyticsManager>();

            GameObject canvas = Make("Canvas");
            UIController ui = canvas.AddComponent<UIController>();
            // The timeline component sits on the canvas; its controls are handed to it below.
            AnimationTimelineUI timeline = canvas.AddComponent<AnimationTimelineUI>();
            Transform root = canvas.transform;

            EventTrigger view2D = View2D(root);
            MV_MouseInputPasser inputPasser = view2D.gameObject.AddComponent<MV_MouseInputPasser>();
            inputPasser.ipc = ipc;
            view2D.pointerEnter.AddPersistentListener(inputPasser.OnPointerEnter);
            view2D.pointerExit.AddPersistentListener(inputPasser.OnPointerExit);

            // The import goes through the controller, and the same button is given to it twice
            // below, as importButton and loadModelButton.
            Button importButton = Button("ImportButton", root, () => ui.InspectorLoadModel(""));
            GameObject lkgViewObject = Make("LKGViewController");
            LKGViewController lkgView = lkgViewObject.AddComponent<LKGViewController>();
            lkgViewObject.AddComponent<DualMonitorApplicationManager>().displaySceneName = Display;
            Button("RelaunchButton", root, lkgView.ReLaunchLKGView);
            Text fpsText = Make("FPSText", root).AddComponent<Text>();
            fpsText.gameObject.AddComponent<fps>().fpsText = fpsText;

            GameObject modelPanel = Make("ModelEnvironmentPanel", root);
            TMP_Dropdown modelsDropdown = Dropdown("ModelsDropdown", modelPanel.transform, new string[0], _ => ui.InspectorUpdateActiveModelFromUI());
            Slider lightSlider = Slider("LightIntensitySlider", modelPanel.transform, 0f, 100f, 20f, _ => ui.ChangeSpotlightIntensity());
            TMP_Text lightNumber = Label("LightIntensityNumber", modelPanel.transform);
            // The index is dropped; the controller is handed this dropdown below as
            // backgroundDropdown.
            TMP_Dropdown backgroundDropdown = Dropdown("BackgroundDropdown", modelPanel.transform,
                new[] { "Box", "Curved", "Simple", "None", "2D Quilt" }, _ => ui.BackgroundOnValueChanged());
            // Starts at 40 of 0 to 100; the controller gets it as zBackgroundSlider, with
            // DepthNumber as its readout.
            Slider depthSlider = Slider("DepthSlider", modelPanel.transform, 0f, 100f, 40f, _ => ui.OnBackgroundDepthSliderChange());
            TMP_Text depthNumber = Label("DepthNumber", modelPanel.transform);
            Toggle("CursorToggle", modelPanel.transform, false, mvl.Set3DCursorActive);
            Toggle("PostProcessingToggle", modelPanel.transform, true, mvl.SetPostProcessingActive);

            GameObject animationPanel = Make("AnimationPanel", root);
            // Unlike the other dropdowns, the chosen index is passed straight to the controller.
            TMP_Dropdown animationDropdown = Dropdown("AnimationDropdown", animationPanel.transform, new string[0], ui.InspectorPlayAnimationFromUI);
            // No listener: AnimationTimelineUI holds this slider and the time labels.
            Slider animationTimeline = Slider("AnimationTimeline", animationPanel.transform, 0f, 1f, 0f, null);
            TMP_Text currentTime = Label("AnimationCurrentTime", animationPanel.transform, "00:00");
            TMP_Text totalTime = Label("AnimationTotalTime", animationPanel.transform, "00:00");
            Button playPauseButton = Button("PlayPauseButton", animationPanel.transform, timeline.TogglePlayState);
            Sprite playIcon = new Sprite { name = "PlayIcon" };
            Sprite pauseIcon = new Sprite { name = "PauseIcon" };
            timeline.Set("animationTimeline", animationTimeline).Set("animationCurrentTime", currentTime).Set("animationTotalTime", totalTime)
                .Set("playIcon", playIcon).Set("pauseIcon", pauseIcon).Set("playPauseButton", playPauseButton);

            // The loading panel's parts reach the controller only through the Set chain below.
            var (loadingPanel, loadingLkgText, loadingModelText, loadingSpinner) = LoadingPanel(root);
            GameObject unableToConnectPanel = UnableToConnectPanel(root, ui.TryReloadCalibrationButton, ui.OpenTroubleShootingGuide);

            GameObject importFailedScreen = Make("ImportFailedScreen", root, false);
            Label("ImportFailedText", importFailedScreen.transform, "The model could not be imported.");
            Button("CloseButton", importFailedScreen.transform, () => ui.ImportFailedScreen(false));
            // Nested inside the import-failed screen, so its reason shows only while both are
            // active; Show skips an inactive object's whole subtree.
            GameObject loadModelFailedScreen = Make("LoadModelFailedScreen", importFailedScreen.transform, false);
            TMP_Text loadModelFailedReason = Label("LoadModelFailedReasonText", loadModelFailedScreen.transform);

            GameObject optOutPanel = Make("OptOutPanel", root, false);
            Label("OptOutText", optOutPanel.transform, "Share session, crash and rendering data to help improve the viewer?");
            // Both choices go to one handler, told apart by the flag.
            Button("OptInButton", optOutPanel.transform, () => ui.OptInButtonHandler(true));
            Button("OptOutButton", optOutPanel.transform, () => ui.OptInButtonHandler(false));
            Button("PrivacyPolicyButton", optOutPanel.transform, ui.PrivacyPolicyButton);
            Button("TermsOfServiceButton", optOutPanel.transform, ui.TermsOfServiceButton);

            // Every field the 2D controller needs is set in this one chain, after all controls
            // exist; names are strings, so a renamed field is not caught by the compiler.
            ui.Set("importFailedScreen", importFailedScreen).Set("modelsDropdown", modelsDropdown).Set("lightIntensityNumber", lightNumber)
                .Set("lightIntensitySlider", lightSlider).Set("ipc", ipc).Set("modelEnvironmentPanel", modelPanel)
                .Set("animationPanel", animationPanel).Set("unableToConnectPanel", unableToConnectPanel).Set("importButton", importButton)
                .Set("isLKG", false).Set("backgroundDropdown", backgroundDropdown).Set("mvl", mvl).Set("environment", environment)
                .Set("loadingPanel", loadingPanel).Set("loadingLkgText", loadingLkgText).Set("loadingModelText", loadingModelText)
                .Set("loadingSpinner", loadingSpinner).Set("rotationAmount", 6f).Set("optOutPanel", optOutPanel)
                .Set("analyticsManager", analytics).Set("loadModelFailedScreen", loadModelFailedScreen)
                .Set("loadModelFailedReasonText", loadModelFailedReason).Set("zBackgroundSlider", depthSlider).Set("zSliderNumber", depthNumber)
                .Set("animationDropdown", animationDropdown).Set("loadModelButton", importButton);
            // The viewer gets the controller only once it is fully set.
            mvl.Set("uiController", ui);
        }

        static void BuildDisplay()
        {
            // Marks this scene as the display side of the IPC link.
            InterProcessCommunicator ipc = Ipc(DualMonitorApplicationDisplay.LKG);
            MV_LoadModel mvl = Viewer(true, ipc);

            GameObject cameraObject = Make("HologramCamera");
            HologramCamera hologramCamera = cameraObject.AddComponent<HologramCamera>();
            OrbitControl orbitControl = cameraObject.AddComponent<OrbitControl>();
            PostProcessLayer postProcessLayer = cameraObject.AddComponent<PostProcessLayer>();
            MV_OrbitSync orbitSync = cameraObject.AddComponent<MV_OrbitSync>();
            orbitSync.ipc = ipc;
            orbitSync.isLkg = true;

            Cursor3D cursor3D = Cursor();

            MV_Environment environment = Environment(true, cameraObject.transform, null, hologramCamera, orbitSync);
            mvl.environment = environment;
            // The cursor and post-processing layer exist on the display only; the 2D window's
            // viewer gets neither.
            mvl.Set("cursor3D", cursor3D).Set("postProcessLayer", postProcessLayer);

            GameObject uiObject = Make("DisplayUI");
            UIController ui = uiObject.AddComponent<UIController>();
            // No loading panel or time labels here, unlike the legacy display scene.
            ui.Set("ipc", ipc).Set("isLKG", true).Set("hologramCamera", hologramCamera).Set("mvl", mvl).Set("environment", environment);
            // Added with no fields set.
            uiObject.AddComponent<AnimationTimelineUI>();
            mvl.Set("uiController", ui);

            // No event trigger here: the passer works the hologram camera's orbit control.
            MV_MouseInputPasser inputPasser = Make("MouseInput").AddComponent<MV_MouseInputPasser>();
            inputPasser.ipc = ipc;
            inputPasser.isLkg = true;
            inputPasser.orbitControl = orbitControl;
        }
    }
}
