using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using static MireVio.Player.SceneKit;

namespace MireVio.Player
{
    using MireVio.Legacy;

    /// <summary>
    /// The earlier viewer's two scenes, loaded together: it has no launcher.
    /// </summary>
    internal static class LegacyScenes
    {
        /// <summary>
        /// Viewer.Start loads this scene singly and Display additively over it, so both run in one
        /// player together.
        /// </summary>
        public const string Window2D = "LegacyMireVio2D";
        public const string Display = "LegacyMireVioDisplay";

        public static void Register()
        {
            UnityStandIn.Player.RegisterScene(Window2D, Build2D);
            UnityStandIn.Player.RegisterScene(Display, BuildDisplay);
        }

        static MV_LoadModel Viewer(bool isLkg, InterProcessCommunicator ipc)
        {
            GameObject go = Make("ModelViewer");
            MV_LoadModel mvl = go.AddComponent<MV_LoadModel>();
            mvl.isLkg = isLkg;
            mvl.ipc = ipc;
            mvl.testLoadModelPath = "";
            // The holder is a child of the viewer's object, so it moves and goes with it.
            mvl.modelHolder = Make("ModelHolder", go.transform).transform;
            return mvl;
        }

        static MV_Environment Environment(bool isLkg, Transform cameraPivot, Transform camera2D, HologramCamera hologramCamera, MV_OrbitSync orbitSync, InterProcessCommunicator ipc)
        {
            GameObject go = Make("Environment");
            MV_Environment environment = go.AddComponent<MV_Environment>();
            Light spotLight = Make("Spotlight", go.transform).AddComponent<Light>();
            // Local to the Environment object: 10 up and 5 back along z.
            spotLight.transform.localPosition = new Vector3(0f, 10f, -5f);
            spotLight.intensity = 1f;
            environment.isLkg = isLkg;
            environment.cameraPivot = cameraPivot;
            environment.camera2D = camera2D;
            environment.hologramCamera = hologramCamera;
            environment.spotLight = spotLight;
            environment.orbitSync = orbitSync;
            environment.ipc = ipc;
            return environment;
        }

        /// <summary>
        /// The loading panel; the display window's controller shows it too when a model loads.
        /// </summary>
        static void SetLoadingPanel(UIController ui, Transform parent)
        {
            (ui.loadingPanel, ui.loadingLkgText, ui.loadingModelText, ui.loadingSpinner) = LoadingPanel(parent);
        }

        static void Build2D()
        {
            InterProcessCommunicator ipc = Make("IPC").AddComponent<InterProcessCommunicator>();
            MV_LoadModel mvl = Viewer(false, ipc);

            GameObject pivot = Make("CameraPivot");
            Camera camera2D = Camera2D(pivot.transform);
            MV_OrbitSync orbitSync = pivot.AddComponent<MV_OrbitSync>();
            orbitSync.ipc = ipc;
            orbitSync.camera2D = camera2D;
            orbitSync.size = 5f;

            // No hologram camera or IPC link for the environment in the 2D window; only the orbit
            // sync talks over IPC here.
            MV_Environment environment = Environment(false, pivot.transform, camera2D.transform, null, orbitSync, null);
            Make("Analytics").AddComponent<AnalyticsManager>();

            GameObject canvas = Make("Canvas");
            UIController ui = canvas.AddComponent<UIController>();
            Transform root = canvas.transform;

            EventTrigger view2D = View2D(root);
            MV_MouseInputPasser inputPasser = view2D.gameObject.AddComponent<MV_MouseInputPasser>();
            inputPasser.ipc = ipc;
            view2D.pointerEnter.AddPersistentListener(inputPasser.OnPointerEnter);
            view2D.pointerExit.AddPersistentListener(inputPasser.OnPointerExit);

            ui.importButton = Button("ImportButton", root, () => mvl.LoadModel(""));
            Text fpsText = Make("FPSText", root).AddComponent<Text>();
            fpsText.gameObject.AddComponent<fps>().fpsText = fpsText;

            ui.modelEnvironmentPanel = Make("ModelEnvironmentPanel", root);
            Transform modelPanel = ui.modelEnvironmentPanel.transform;
            // The chosen index is dropped; ChangeActiveModel takes no argument.
            ui.modelsDropdown = Dropdown("ModelsDropdown", modelPanel, new string[0], _ => mvl.ChangeActiveModel());
            ui.lightIntensitySlider = Slider("LightIntensitySlider", modelPanel, 0f, 100f, 20f, _ => ui.ChangeSpotlightIntensity());
            ui.lightIntensityNumber = Label("LightIntensityNumber", modelPanel);
            // The two toggles are not kept on the controller; only their listeners tie them to the
            // viewer.
            Toggle("CursorToggle", modelPanel, false, mvl.Set3DCursorActive);
            Toggle("PostProcessingToggle", modelPanel, true, mvl.SetPostProcessingActive);

            ui.animationPanel = Make("AnimationPanel", root);
            Transform animationPanel = ui.animationPanel.transform;
            // The animation dropdown goes to the viewer, not the controller, and has no listener
            // of its own.
            mvl.animationsDropdown = Dropdown("AnimationDropdown", animationPanel, new string[0], null);
            ui.animationTimeline = Slider("AnimationTimeline", animationPanel, 0f, 1f, 0f, null);
            ui.animationCurrentTime = Label("AnimationCurrentTime", animationPanel, "00:00");
            ui.animationTotalTime = Label("AnimationTotalTime", animationPanel, "00:00");
            ui.playPauseButton = Button("PlayPauseButton", animationPanel, ui.PlayPauseAnimation);
            // Show prints an image's sprite by name, so these names are what it reports.
            ui.playIcon = new Sprite { name = "PlayIcon" };
            ui.pauseIcon = new Sprite { name = "PauseIcon" };

            SetLoadingPanel(ui, root);
            ui.unableToConnectPanel = UnableToConnectPanel(root, ui.TryReloadCalibrationButton, ui.OpenTroubleShootingGuide);

            ui.importFailedScreen = Make("ImportFailedScreen", root, false);
            ui.importFailedReasonText = Label("ImportFailedReasonText", ui.importFailedScreen.transform, "The model could not be imported.");

            ui.isLKG = false;
            ui.ipc = ipc;
            ui.environment = environment;
            // In this window the viewer gets both the controller and the import button; the
            // display's viewer gets only the controller.
            mvl.Set("uiController", ui).Set("_loadModelButton", ui.importButton);
        }

        static void BuildDisplay()
        {
            InterProcessCommunicator ipc = Make("IPC").AddComponent<InterProcessCommunicator>();
            MV_LoadModel mvl = Viewer(true, ipc);

            GameObject cameraObject = Make("HologramCamera");
            HologramCamera hologramCamera = cameraObject.AddComponent<HologramCamera>();
            OrbitControl orbitControl = cameraObject.AddComponent<OrbitControl>();
            mvl.postProcessLayer = cameraObject.AddComponent<PostProcessLayer>();
            MV_OrbitSync orbitSync = cameraObject.AddComponent<MV_OrbitSync>();
            orbitSync.ipc = ipc;
            // No 2D camera in this window; the sync is marked as the display's side.
            orbitSync.isLkg = true;

            mvl.cursor3D = Cursor();

            // The hologram camera's own transform is the pivot here, and there is no 2D camera.
            MV_Environment environment = Environment(true, cameraObject.transform, null, hologramCamera, orbitSync, ipc);

            GameObject uiObject = Make("DisplayUI");
            UIController ui = uiObject.AddComponent<UIController>();
            // The display's controller gets only the loading panel and a blank total-time label,
            // none of the 2D window's controls.
            SetLoadingPanel(ui, uiObject.transform);
            ui.animationTotalTime = Label("AnimationTotalTime", uiObject.transform);
            ui.isLKG = true;
            ui.hologramCamera = hologramCamera;
            ui.ipc = ipc;
            ui.environment = environment;
            mvl.Set("uiController", ui);

            // No event trigger in this window: the passer gets the orbit control directly.
            MV_MouseInputPasser inputPasser = Make("MouseInput").AddComponent<MV_MouseInputPasser>();
            inputPasser.ipc = ipc;
            inputPasser.isLkg = true;
            inputPasser.orbitControl = orbitControl;
        }
    }
}
