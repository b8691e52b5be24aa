using System.Collections.Generic;
using MireVio;
using MireVio.ModelViewer;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class UIController : MonoBehaviour
{
    /// <summary>
    /// Singleton instance of UIController
    /// </summary>
    public static UIController instance;

    /// <summary>
    /// Status for Load type. Determines which load text will be shown
    /// </summary>
    public enum LoadStatus
    {
        LKGVIEW,
        MODEL,
        NONE
    }

    /// <summary>
    /// Canvas for when the program fails to import the model
    /// </summary>
    [SerializeField] GameObject importFailedScreen;
    /// <summary>
    /// Dropdown menu that lists currently imported models
    /// </summary>
    [SerializeField] TMP_Dropdown modelsDropdown;
    /// <summary>
    /// Text value of the spotlight intensity
    /// </summary>
    [SerializeField] TMP_Text lightIntensityNumber;
    /// <summary>
    /// Slider UI for controlling the spotlight intensity
    /// </summary>
    [SerializeField] Slider lightIntensitySlider;
    /// <summary>
    /// Inter Process Communicator instance that allows the sharing of data between two applications. For example the MireVio Bridge code and the MV code. This allows for models to be imported from the MV UI onto the holographic display
    /// </summary>
    [SerializeField] InterProcessCommunicator ipc;
    /// <summary>
    /// Game object instance of the model and environment panel in the UI
    /// </summary>
    [SerializeField] GameObject modelEnvironmentPanel;
    /// <summary>
    /// Game object instance of the animation panel in the UI
    /// </summary>
    [SerializeField] GameObject animationPanel;
    /// <summary>
    /// Game object instance of the unable to connect panel in the UI
    /// </summary>
    [SerializeField] GameObject unableToConnectPanel;
    /// <summary>
    /// Button game object for the import settings
    /// </summary>
    [SerializeField] Button importButton;
    /// <summary>
    /// Is the program running in a MireVio or not
    /// </summary>
    [SerializeField] bool isLKG;
    /// <summary>
    /// Instance of the HologramCamera
    /// </summary>
    [SerializeField] HologramCamera hologramCamera;
    /// <summary>
    /// UI checkbox for being able to set current model as the default model
    /// </summary>
    [SerializeField] Toggle setAsDefaultModelToggle;
    /// <summary>
    /// The Text where the import failed reason will be set
    /// </summary>
    [SerializeField] TMP_Text importFailedReasonText;
    /// <summary>
    /// Dropdown list for the environment type to be rendered
    /// </summary>
    [SerializeField] TMP_Dropdown backgroundDropdown;
    /// <summary>
    /// Reference to MV_LoadModel script
    /// </summary>
    [SerializeField] MV_LoadModel mvl;
    /// <summary>
    /// Reference to MV_Environment script
    /// </summary>
    [SerializeField] MV_Environment environment;

    /* start loading screen */
    /// <summary>
    /// Root game object for the loading panel
    /// </summary>
    [SerializeField] GameObject loadingPanel;
    /// <summary>
    /// Game object for the loading lightfield text
    /// </summary>
    [SerializeField] GameObject loadingLkgText;
    /// <summary>
    /// Game object for the loading model text
    /// </summary>
    [SerializeField] GameObject loadingModelText;
    /// <summary>
    /// Loading spinner game object
    /// </summary>
    [SerializeField] GameObject loadingSpinner;
    /// <summary>
    /// Speed the spinner rotates at
    /// </summary>
    [SerializeField] float rotationAmount;
    /* end loading screen */

    /* start error handler */
    /// <summary>
    /// Game object to display if there is an error
    /// </summary>
    [SerializeField] GameObject errorWindow;

    /// <summary>
    /// Text to be displayed if there is an error
    /// </summary>
    [SerializeField] TMP_Text errorMessageText;
    /* end error handler */

    /// <summary>
    /// Handles the panel where it allows the user to opt out or in
    /// </summary>
    [SerializeField] GameObject optOutPanel;

    /* start analytics */
    /// <summary>
    /// Reference to analytics manager
    /// </summary>
    [SerializeField] AnalyticsManager analyticsManager;
    /* end analytics */

    /* load model error screen */
    /// <summary>
    /// Screen to display if the model load fails
    /// </summary>
    [SerializeField] GameObject loadModelFailedScreen;

    /// <summary>
    /// Text to be displayed if the model fails to load
    /// </summary>
    [SerializeField] TMP_Text loadModelFailedReasonText;

    /* end load model error screen */
    /// <summary>
    /// Slider for changing the z dpeth of the background
    /// </summary>
    [SerializeField] Slider zBackgroundSlider;

    /// <summary>
    /// Text for showing the amount for the background z slider
    /// </summary>
    [SerializeField] TMP_Text zSliderNumber;

    /// <summary>
    /// Dropdown for the animations
    /// </summary>
    [FormerlySerializedAs("animationsDropdown")]
    [SerializeField]
    TMP_Dropdown animationDropdown;
    [Tooltip("The load Model Button.")]
    [SerializeField] Button loadModelButton;

    bool isCursorOverUI;

    /// <summary>
    /// The colours the images darkened by DarkenImageColor had before, to restore them
    /// </summary>
    readonly Dictionary<Image, Color> undarkenedImageColors = new Dictionary<Image, Color>();

    private void Awake()
    {
        // The last instance to wake takes the static reference, and it is never cleared in this
        // class.
        instance = this;
    }

    private void Start()
    {
        // Set up the IPC System to listen for messages. The IPC is how the UI Controller Orchestrates the LKG embedded window and this Model Viewer app
        if (ipc != null)
        {
            // The subscription is never removed in this class.
            ipc.OnMessageReceived += MessageReceived;
        }
        // This is async void, so Start continues before any calibration wait has finished.
        CheckForLKGDisplay();

        if (isLKG == false)
        {
            importFailedScreen.SetActive(false);
            ToggleModelAndEnvironmentPanel(false);
            ToggleAnimationPanel(false);
            MatchLightingTextToSlider();
            MatchZDepthTextToSlider();
            BackgroundOnValueChanged();

            // Disables the import button until the embedded program is finished opening
            ToggleImportButton(false);
            // The loading panel stays up and the import button stays disabled until the
            // "LKGWindowLoaded" message arrives in MessageReceived.
            ToggleLoadingPanel(LoadStatus.LKGVIEW);
        }
    }

    private void OnEnable()
    {
        if(mvl != null)
        {
            mvl.onModelLoadStarted += OnModelLoadStarted;
            mvl.onModelLoadFailed += OnModelLoadFailed;
            mvl.onModelLoaded += OnModelLoaded;
            mvl.onActiveModelChanged += OnActiveModelChanged;
        }
    }

    private void OnDisable()
    {
        if (mvl != null)
        {
            mvl.onModelLoadStarted -= OnModelLoadStarted;
            mvl.onModelLoadFailed -= OnModelLoadFailed;
            mvl.onModelLoaded -= OnModelLoaded;
            mvl.onActiveModelChanged -= OnActiveModelChanged;
        }
    }

    private void Update()
    {
        if (isLKG == false)
        {
            // loadingPanel is read only when isLKG is false, so on the display side it can be left
            // unassigned.
            if (loadingPanel.activeSelf == true)
            {
                // The spinner rotates by a fixed amount per frame rather than per second, so its
                // speed depends on the frame rate. A negative angle turns it clockwise.
                loadingSpinner.transform.Rotate(0, 0, -rotationAmount);
            }
        }
    }

    void OnModelLoadStarted(ModelLoadAttempt model)
    {
        if (!mvl.isLkg)
        {
            // In the mvl.isLkg mode, only the button state changes here and no panels are shown.
            ToggleLoadingPanel(LoadStatus.MODEL);
        }

        if (loadModelButton != null)
        {
            loadModelButton.interactable = false;
        }
    }

    void OnModelLoadFailed(ModelLoadAttempt model)
    {
        if (!mvl.isLkg)
        {
            // This shows the loading panel, but OpenFailedScreen below hides it again through
            // LoadStatus.NONE, so only the failure screens stay visible.
            ToggleLoadingPanel(LoadStatus.MODEL);
            ImportFailedScreen(true);
            // The exception must be non-null here, because its type name and message are read
            // without a check.
            OpenFailedScreen(true, $"{model.exception.GetType().Name}: {model.exception.Message}");
        }

        if (loadModelButton != null)
        {
            loadModelButton.interactable = true;
        }
    }

    void OnModelLoaded(ModelLoadResults model)
    {
        if (!mvl.isLkg)
        {
            ToggleLoadingPanel(LoadStatus.NONE);

            modelsDropdown.ClearOptions();
            // Updates UI Dropdown list with new model that have been imported
            for (int i = 0; i < mvl.ImportedModelCount; i++)
            {
                modelsDropdown.options.Add(new TMP_Dropdown.OptionData(mvl.GetImportedModel(i).name));
            }
            // This selects the last entry, which assumes the newly loaded model is the last
            // imported one. With zero imported models the index would be -1.
            modelsDropdown.SetValueWithoutNotify(mvl.ImportedModelCount - 1);
            modelsDropdown.RefreshShownValue();
        }
        if (animationDropdown != null)
        {
            // This runs whether or not mvl.isLkg is set. model.gameObject must carry an
            // MV_AnimationManager.
            PopulateAnimationDropdown(model.gameObject);
        }

        if (loadModelButton != null)
        {
            loadModelButton.interactable = true;
        }

        // The animation panel follows the model that just loaded, while the model panel follows
        // the whole imported list.
        ToggleAnimationPanel(model.animationNames.Length != 0);
        ToggleModelAndEnvironmentPanel(mvl.ImportedModelCount > 0);
    }

    void OnActiveModelChanged()
    {
        GameObject activeModel = mvl.ActiveModel;
        MV_AnimationManager manager = null;

        if (activeModel != null)
        {
            manager = activeModel.GetComponent<MV_AnimationManager>();
        }

        // A null model or a missing manager counts as having no animations, so the panel is
        // hidden.
        var hasAnimations = manager != null && manager.HasAnimations;
        ToggleAnimationPanel(hasAnimations);

        // Update animation dropdown with the list of animations for the new active model
        if (animationDropdown != null)
        {
            PopulateAnimationDropdown(activeModel);
        }
    }

    public void PopulateAnimationDropdown(GameObject model)
    {
        // A null model, which OnActiveModelChanged can pass, or one without an
        // MV_AnimationManager lists only "None".
        MV_AnimationManager animManager = model != null ? model.GetComponent<MV_AnimationManager>() : null;

        List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
        options.Add(new TMP_Dropdown.OptionData("None"));
        if (animManager != null && animManager.animationNames.Length != 0)
        {
            foreach (string animName in animManager.animationNames)
            {
                options.Add(new TMP_Dropdown.OptionData(animName));
            }
        }

        animationDropdown.ClearOptions();
        animationDropdown.AddOptions(options);

        // Every listener is removed, including any wired in the inspector, so setting the value
        // below does not trigger playback. Nothing in this method re-adds a listener.
        animationDropdown.onValueChanged.RemoveAllListeners();

        // Whatever this sets is overwritten below, because both branches assign the value again.
        // Because the listeners were just removed, neither assignment reaches the old handlers.
        animationDropdown.value = 1;

        // If the model is playing an animation, then display the animation name if there is one 
        if (animManager != null && animManager.animComponent != null && animManager.animComponent.isPlaying && animManager.animComponent.clip != null)
        {
            // FindIndex starts at 0, but index 0 always holds "None", so a clip name is matched
            // only from index 1 onward. A playing clip whose name is not in animationNames gives
            // -1.
            animationDropdown.value = options.FindIndex((option) => option.text == animManager.animComponent.clip.name);
        }
        else
        {
            animationDropdown.value = 0;
        }

        animationDropdown.gameObject.SetActive(true);

    }

    /// <summary>
    /// Handles the opening of the import failed screen
    /// </summary>
    /// <param name="val"></param>
    public void ImportFailedScreen(bool val)
    {
        importFailedScreen.gameObject.SetActive(val);
    }

    /// <summary>
    /// Handles the enabling of the load fail screen with associated text
    /// </summary>
    /// <param name="val"></param>
    /// <param name="content"></param>
    public void OpenFailedScreen(bool val, string content = "")
    {
        ToggleLoadingPanel(LoadStatus.NONE);
        loadModelFailedScreen.gameObject.SetActive(val);
        loadModelFailedReasonText.text = content;
    }

    /// <summary>
    /// Set the value of the spotlight intensity text in the UI to the value of the slider. This is for UI purpose only so the user will have better understand of what the value is
    /// </summary>
    private void MatchLightingTextToSlider()
    {
        lightIntensityNumber.text = lightIntensitySlider.value.ToString();
    }

    private void MatchZDepthTextToSlider()
    {
        zSliderNumber.text = zBackgroundSlider.value.ToString();
    }

    /// <summary>
    /// Changes the light intensity in the LKG and in the local environment. It maps the UI slider value from 0-100 to 0-5
    /// </summary>
    public void ChangeSpotlightIntensity()
    {
        // A slider value of 0 to 100 maps to an intensity from 0 to 5. For example, 60 gives
        // 3. The local light changes whether or not ipc is assigned.
        float lightMap = MapValue(lightIntensitySlider.value, 0, 100, 0, 5);
        if (ipc != null)
        {
            string data = "SetLightIntensity:" + lightMap;
            ipc.SendData(data);
        }
        if (environment != null)
        {
            environment.SetLightIntensity(lightMap);
        }

        MatchLightingTextToSlider();
    }

    /// <summary>
    /// Maps a value from one range to another
    /// </summary>
    /// <param name="value">The value input</param>
    /// <param name="fromMin">The mininum value of the first range</param>
    /// <param name="fromMax">The maximum value of the first range</param>
    /// <param name="toMin">The minimum value of the second range</param>
    /// <param name="toMax">The maximum value of the second range</param>
    /// <returns></returns>
    private float MapValue(float value, float fromMin, float fromMax, float toMin, float toMax)
    {
        // This is a linear map, and it is not clamped, so input outside the from-range
        // extrapolates. It divides by zero when fromMax equals fromMin.
        return ((value - fromMin) * (toMax - toMin)) / (fromMax - fromMin) + toMin;
    }

    /// <summary>
    /// Toggles the import button either be interactable or not. During the launching of Mirevio bridge it will be not interactable until Mirevio Bridge is done launching with calibration values
    /// </summary>
    /// <param name="value">Sets the import button interactable based from will have the value</param>
    public void ToggleImportButton(bool value)
    {
        importButton.interactable = value;
    }

    /// <summary>
    /// Toggles the model and environment panel
    /// </summary>
    /// <param name="value">Toggles the Model and Environment panel</param>
    public void ToggleModelAndEnvironmentPanel(bool value)
    {
        if (modelEnvironmentPanel != null)
        {
            modelEnvironmentPanel.SetActive(value);
        }
    }

    /// <summary>
    /// Toggles the animation panel
    /// </summary>
    /// <param name="value">Toggles the Animation panel</param>
    public void ToggleAnimationPanel(bool value)
    {
        if (animationPanel != null)
        {
            animationPanel.gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// The LKGWindowLoaded is the msg that gets sent from the Mirevio Bridge program. It needs to be opened, check if the bridge is started up, and after opening, then check if there are LKG Displays that can be detected
    /// </summary>
    /// <param name="message">The data that gets sent and then can be received from Mirevio Bridge</param>
    public void MessageReceived(string message)
    {
        switch (message)
        {
            case "LKGWindowLoaded":
                ToggleImportButton(true);
                ToggleLoadingPanel(LoadStatus.NONE);

                // The opt-in prompt is shown only once the embedded window reports it has loaded,
                // so it never appears over the loading screen.
                OptOutWindowHandling();
                break;
            case "LKGDisplayFound":
                ToggleUnableToConnectPanel(false);
                break;
            case "LKGDisplayNotFound":
                ToggleUnableToConnectPanel(true);
                break;
            case "TryReloadCalibration":
                // Only the side running with isLKG set reacts to this message. The other side is
                // the one that sends it, from TryReloadCalibrationButton.
                if (isLKG)
                {
                    // When running in LKG, the LKG app sends us a IPC when the user taps the dropdown in the LKG to try to reconnect to the display
                    if (hologramCamera != null)
                    {
                        TryToConnectToLKGDisplay();
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Tries to connect to make the connnection with the LKG display
    /// </summary>
    public async void TryToConnectToLKGDisplay()
    {
        await LKGDisplaySystem.Reconnect();
        CheckForLKGDisplay();
    }

    /// <summary>
    /// Checks if the LKG is actually attached by checking the calibration
    /// </summary>
    public async void CheckForLKGDisplay()
    {
        if (LKGDisplaySystem.IsLoading)
        {
            // Calibrations are awaited only while loading is still in progress. Otherwise the
            // current count is used as it is.
            await LKGDisplaySystem.WaitForCalibrations();
        }

        if (LKGDisplaySystem.LKGDisplayCount > 0)
        {
            // Tell the LKG app that a display was found
            ipc.SendData("LKGDisplayFound");
            // In the mvl.isLkg mode, the result is only forwarded over IPC and no panel is shown.
            if(!mvl.isLkg) ToggleUnableToConnectPanel(false);
        }
        else
        {
            ipc.SendData("LKGDisplayNotFound");
            if (!mvl.isLkg)
            {
                ToggleUnableToConnectPanel(true);
                ToggleLoadingPanel(LoadStatus.NONE);
            }
        }
    }

    /// <summary>
    /// Toggles the unable to connect panel. This window pops up when the LKG is not found.
    /// </summary>
    /// <param name="value">Toggles the unable to connect panel</param>
    public void ToggleUnableToConnectPanel(bool value)
    {
        if (unableToConnectPanel != null)
        {
            unableToConnectPanel.SetActive(value);
        }
    }

    /// <summary>
    /// Opens the website to the troubshooting guide when LKG is not connected.
    /// </summary>
    public void OpenTroubleShootingGuide()
    {
        Application.OpenURL("http://www.docs.vendor.example/mv-no-lkg");
    }

    /// <summary>
    /// Sends the IPC "TryReloadCalibration" to Mirevio Bridge to try and reload the calibration component.
    /// </summary>
    public void TryReloadCalibrationButton()
    {
        ipc.SendData("TryReloadCalibration");

        // This rechecks straight away. It does not wait for the other side to reload, so it may
        // read the old calibration state.
        CheckForLKGDisplay();
    }

    /// <summary>
    /// Toggles the loading panel on and off while the program is loading in certain Scene Scenetes. Also sets whether it is loading a model or loading the LKGView as the spedific text depending on the current situation
    /// </summary>
    /// <param name="loadType">Is the program loading a model or is it loading the LKGView</param>
    public void ToggleLoadingPanel(LoadStatus loadType)
    {
        switch (loadType)
        {
            case LoadStatus.LKGVIEW:
                loadingPanel.SetActive(true);
                loadingLkgText.SetActive(true);
                loadingModelText.SetActive(false);
                break;
            case LoadStatus.MODEL:
                loadingPanel.SetActive(true);
                loadingLkgText.SetActive(false);
                loadingModelText.SetActive(true);
                break;
            case LoadStatus.NONE:
                loadingPanel.SetActive(false);
                loadingLkgText.SetActive(false);
                loadingModelText.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// Opens a window that allows the user to choose to opt out or opt into the tracking of Session, Crash, and Window Rendering data
    /// </summary>
    void OptOutWindowHandling()
    {
        //Checks if the user has ever opted in or opted out of the tracking calls
        if (!PlayerPrefs.HasKey("OptInStatus"))
        {
            // The prompt appears only while no choice has been saved. Once either 1 or 0 has been
            // stored, it is never shown again.
            optOutPanel.SetActive(true);
        }
        else
        {
            optOutPanel.SetActive(false);
        }
    }

    /// <summary>
    /// THis toggles that various settings depending if the user chooses the opt in or opt out option.
    /// </summary>
    /// <param name="optedIn">Did the user opt in to the analytic calls or not</param>
    public void OptInButtonHandler(bool optedIn)
    {
        if (optedIn)
        {
            PlayerPrefs.SetInt("OptInStatus", 1); //Sets the value for if they have chosen a button. 1 is True and 0 is False.
            // Analytics start only on opt-in. Opting out stores 0 and does not call the analytics
            // manager.
            analyticsManager.ConfigureSentry(true); //Sets Sentry to start tracking from the Analytics Manager.
            analyticsManager.InitializeAnalytics(); //Initializes tracking calls from AMnalytics Manager
        }
        else if (!optedIn)
        {
            PlayerPrefs.SetInt("OptInStatus", 0); // 1 is True and 0 is False.
        }
        optOutPanel.SetActive(false);
        // Save writes the choice straight away, so it is kept even if the app exits before its
        // normal preference flush.
        PlayerPrefs.Save(); // Saves the PlayerPrefs
    }

    public void PrivacyPolicyButton()
    {
        Application.OpenURL("https://vendor.example/privacy-policy"); //Opens the Privacy Policy Link
    }

    public void TermsOfServiceButton()
    {
        Application.OpenURL("https://vendor.example/terms-and-conditions"); //Opens the Terms and Services Link
    }

    /// <summary>
    /// Switches between background options. Disables the zDepth UI slider when the hologram camera or 2D quilt option is selected.
    /// </summary>
    public void BackgroundOnValueChanged()
    {
        if (!isLKG)
        {
            environment.BackgroundHandler(backgroundDropdown.value);

            string data = "BackgroundValue:" + backgroundDropdown.value;
            // background dropdown options 3 and 4 are hologram cams,  which ignore this setting.
            if (backgroundDropdown.value == 3 || backgroundDropdown.value == 4)
            {
                zBackgroundSlider.interactable = false;
                DarkenImageColor(zBackgroundSlider.gameObject, true);
            }
            else
            {
                zBackgroundSlider.interactable = true;
                DarkenImageColor(zBackgroundSlider.gameObject, false);
            }

            // The message is sent after the slider state is updated, and it carries the raw
            // dropdown index, so the receiver has to use the same option order.
            ipc.SendData(data);
        }
    }

    public void OnBackgroundDepthSliderChange()
    {
        if (!isLKG)
        {
            switch (backgroundDropdown.value)
            {
                case 0:
                    // The slider ranges over 0 to 100 and maps to a box back-wall z from -5 to 10.
                    // For example, a value of 40 gives (40 × 15) / 100 − 5 = 1.
                    float mappedValue = MapValue(zBackgroundSlider.value, 0f, 100f, -5f, 10f);
                    environment.DynamicBox.ChangeBackWallZ(mappedValue);
                    string data = $"BackgroundDepthValue:Box:{mappedValue}";
                    ipc.SendData(data);
                    break;
                case 1:
                    // This maps 0 to 100 onto a curved depth from 6 to 100. For example, 50 gives
                    // 50 × 94 / 100 + 6 = 53.
                    mappedValue = MapValue(zBackgroundSlider.value, 0f, 100f, 6f, 100f);
                    environment.ChangeCurvedBackgroundDepth(mappedValue);
                    data = $"BackgroundDepthValue:Curved:{mappedValue}";
                    ipc.SendData(data);
                    break;
                case 2:
                    // This maps 0 to 100 onto a simple depth from 0 to 30. For example, 50 gives
                    // 15.
                    mappedValue = MapValue(zBackgroundSlider.value, 0f, 100f, 0, 30f);
                    environment.ChangeSimpleBackgroundDepth(mappedValue);
                    data = $"BackgroundDepthValue:Simple:{mappedValue}";
                    ipc.SendData(data);
                    break;
                // Options 3 and 4 send nothing, which matches the slider being disabled for them
                // in BackgroundOnValueChanged. The depth text is still refreshed.
                case 3:
                    // hologram
                    break;
                case 4:
                    // 2d quilt
                    break;
            }
            MatchZDepthTextToSlider();
        }
    }

    private void DarkenImageColor(GameObject obj, bool value)
    {
        Image[] images = obj.GetComponentsInChildren<Image>();

        foreach (Image image in images)
        {
            if (value)
            {
                // The child named "Background" is never recoloured. Any other child darkens by 50%
                // toward black once, until it is restored.
                if (image.gameObject.name != "Background" && undarkenedImageColors.TryAdd(image, image.color))
                {
                    // Blend the color of the Image with black
                    image.color = Color.Lerp(image.color, Color.black, 0.5f);
                }
            }
            else
            {
                if (image.gameObject.name != "Background" && undarkenedImageColors.Remove(image, out Color color))
                {

                    // Set the color of the Image back to the one it had before darkening
                    image.color = color;
                }
            }
        }
    }

    // for inspector settings
    /// <summary>
    /// Should only be used when using inspector settings to use file browser to import model
    /// </summary>
    /// <param name="filePath">The model filepath</param>
    public void InspectorLoadModel(string filePath)
    {
        mvl.LoadModel(filePath, true);
    }

    /// <summary>
    /// Should only be used with inspector settings to allow dropdown menu to switch the model that is being viewed
    /// </summary>
    public void InspectorUpdateActiveModelFromUI()
    {
        int index = modelsDropdown.value;
        // This skips the call when the index is unchanged. The dropdown order matches the
        // imported-model order because OnModelLoaded rebuilds it that way.
        if (mvl.ActiveModelIndex != index)
        {
            mvl.SetModelActive(index);
        }
    }

    public void InspectorPlayAnimationFromUI(int index)
    {
        // This assumes an active model exists and that it carries an MV_AnimationManager.
        MV_AnimationManager manager = mvl.ActiveModel.GetComponent<MV_AnimationManager>();
        // The index refers to the dropdown options, where 0 is "None". That entry is passed to
        // PlayAnimation like any other name.
        string animationName = animationDropdown.options[index].text;
        manager.PlayAnimation(animationName, ipc, mvl.isLkg);
    }
}
