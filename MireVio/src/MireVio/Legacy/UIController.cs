using MireVio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace MireVio.Legacy;

public class UIController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so other scripts can reach it from their Start; with several controllers the
    /// last one to wake wins.
    /// </summary>
    public static UIController instance;
    [Header("Loading")]
    public GameObject loadingPanel;
    public GameObject loadingLkgText;
    public GameObject loadingModelText;
    public GameObject loadingSpinner;
    [HideInInspector]public float rotationAmount;
    [Header("Panels")]
    public GameObject animationPanel;
    public GameObject modelEnvironmentPanel;
    public GameObject unableToConnectPanel;
    public GameObject importFailedScreen;
    public GameObject errorWindow;
    [Header("Buttons")] 
    public Button importButton;
    public Button playPauseButton;
    [Header("Dropdowns")]
    public TMP_Dropdown modelsDropdown;
    public TMP_Dropdown backgroundDropdown;
    [Header("Texts")]
    public TMP_Text lightIntensityNumber;
    public TMP_Text animationCurrentTime;
    public TMP_Text animationTotalTime;
    public TMP_Text importFailedReasonText;
    public TMP_Text errorMessageText;
    [Header("Sliders")] 
    public Slider lightIntensitySlider;
    public Slider animationTimeline;
    [Header("Toggles")] 
    public Toggle setAsDefaultModelToggle;
    [Header("Camera Stuff")] 
    public bool isLKG;
    public HologramCamera hologramCamera;
    [HideInInspector]public MV_LoadModel mvl;
    [HideInInspector]public Animation currentAnimation;
    public bool isPaused;
    public Sprite playIcon;
    public Sprite pauseIcon;
    [Header("Inter Process Messages")]
    public InterProcessCommunicator ipc;
    [Header("Environment")]
    public MV_Environment environment;

    private bool isCursorOverUI;
    
    void Awake()
    {
        instance = this; 
    }

    private void Start()
    {
        // register to the message receiver
        if (ipc != null)
        {
            // Both instances subscribe; MessageReceived branches on isLKG to decide which messages
            // apply.
            ipc.OnMessageReceived += MessageReceived;
        }
        
        if (isLKG && hologramCamera != null)
        {
            CheckForLKGDisplay();
        }
        if (!isLKG)
        {
            importFailedScreen.SetActive(false);
            ToggleImportButton(false);
            ToggleModelAndEnvironmentPanel(false);
            ToggleAnimationPanel(false);
            MatchTextToSlider();
            
            // The control panel stays locked behind the loading screen until the other window
            // sends "LKGWindowLoaded".
            ToggleLoadingPanel("LKGVIEW");
        }
    }

    private void Update()
    {
        // Runs every frame in both instances so currentAnimation follows model switches;
        // PlayPauseAnimation on the MireVio side depends on it. Requires mvl to be assigned
        // before the first Update.
        SetUpTotalAnimationTimeline();
        if (!isLKG)
        {
            UpdateCurrentAnimationTime();

            // The spinner turns only while the panel is visible; rotationAmount is in degrees per
            // frame, so its speed follows the frame rate.
            if (loadingPanel.activeSelf)
            {
                loadingSpinner.transform.Rotate(0, 0, -rotationAmount);
            }
        }
    }

    public void ImportFailedScreen(bool val)
    {
        importFailedScreen.gameObject.SetActive(val);
    }
    // used to match the text of the number to the current value of the slider
    void MatchTextToSlider()
    {
        lightIntensityNumber.text = lightIntensitySlider.value.ToString();
    }


    /*changes the light intensity every time the value on the slider is changed*/
    public void ChangeSpotlightIntensity()
    {
        // map the value from the slider to fit a range from 0-5
        float mapped = MapValue(lightIntensitySlider.value, 0, 100, 0, 5);
        if (ipc != null)
        {
            // create the message string
            string setLightIntensityMessage = "SetLightIntensity:" + mapped.ToString();
            // send it to the other process
            ipc.SendData(setLightIntensityMessage);
        }
        // update the environment here too for non dual instances
        if (environment != null)
        {
            // Applied locally as well so the light changes even when no second process is
            // running.
            environment.SetLightIntensity(mapped);
        }
        MatchTextToSlider();
    }
    
    // used to get the value from a different range
    float MapValue(float value, float fromMin, float fromMax, float toMin, float toMax)
    {
        // If fromMin equals fromMax this divides by zero and yields infinity or NaN.
        return (((value - fromMin) * (toMax - toMin)) / (fromMax - fromMin)) + toMin;
    }

    public void ToggleImportButton(bool value)
    {
        importButton.interactable = value;
    }

    // toggle the model and environment panel
    public void ToggleModelAndEnvironmentPanel(bool value)
    {
        modelEnvironmentPanel.SetActive(value);
    }

    // toggle animation panel
    public void ToggleAnimationPanel(bool value)
    {
        animationPanel.gameObject.SetActive(value);
    }

    // for recieving messages from dual instances
    public void MessageReceived(string message)
    {
        // Not part of the else-if chain below, so this check always runs alongside the display
        // checks.
        if (message == "LKGWindowLoaded")
        {
            ToggleImportButton(true);
            ToggleLoadingPanel("NONE");
        }
        if (message == "LKGDisplayFound")
        {
            ToggleUnableToConnectPanel(false);
        }
        else if (message == "LKGDisplayNotFound")
        {
            ToggleUnableToConnectPanel(true);
        }

        if (isLKG && hologramCamera != null)
        {
            if (message == "TryReloadCalibration")
            {
                TryToConnectToLKGDisplay();
            }
        }
        if (isLKG)
        {
            // The MireVio side only toggles and never sends back, which stops the message
            // from echoing between the windows.
            if (message == "PlayPause")
            {
                PlayPauseAnimation();
            }
        }
    }
    
    // loads in lkg display or tries to connect it 
    public async void TryToConnectToLKGDisplay()
    {
        await LKGDisplaySystem.Reconnect();
    }
    
    // Check if there is a mirevio display and send message
    public async void CheckForLKGDisplay()
    {
        // Waiting first avoids reporting "not found" while calibrations are still loading.
        if (LKGDisplaySystem.IsLoading)
        {
            await LKGDisplaySystem.WaitForCalibrations();
        }
        if (LKGDisplaySystem.LKGDisplayCount > 0)
        {
            ipc.SendData("LKGDisplayFound");
        }
        else
        {
            ipc.SendData("LKGDisplayNotFound");
        }
    }

    // toggle the unable to connect panel
    public void ToggleUnableToConnectPanel(bool value)
    {
        unableToConnectPanel.SetActive(value);
    }

    // open up the troubleshooting guide on the website
    public void OpenTroubleShootingGuide()
    {
        Application.OpenURL("https://docs.mireviofactory.com/");
    }

    // called if a person clicks to try to reload a calibration if it wasn't found / detected /connected
    public void TryReloadCalibrationButton()
    {
        ipc.SendData("TryReloadCalibration");
    }

    // set values for the total time and timeline
    public void SetUpTotalAnimationTimeline()
    {
        if (mvl.modelHolder.childCount > 0)
        {
            // Assumes currentModel is a valid child index whenever modelHolder has children.
            GameObject currentModelGameObject = mvl.modelHolder.GetChild(mvl.currentModel).gameObject;
            currentAnimation = currentModelGameObject.GetComponent<Animation>();
            if (!isLKG)
            {
                if (currentAnimation != null && currentAnimation.clip != null)
                {
                    animationTotalTime.text = FormatClipTime(currentAnimation.clip.length, true);
                    animationTimeline.maxValue = currentAnimation.clip.length;
                    animationCurrentTime.text = FormatClipTime(0, false);
                }
            }
        }
    }

    // called in update to update the current timer and timeline
    public void UpdateCurrentAnimationTime()
    {
        if (currentAnimation != null && currentAnimation.clip != null)
        {
            AnimationState currentAnimationState = currentAnimation[currentAnimation.clip.name];
            // The modulo keeps looping playback inside the clip length; a clip of length 0 gives
            // NaN.
            float currentTime = currentAnimationState.time % currentAnimation.clip.length;
            animationCurrentTime.text = FormatClipTime(currentTime, false);
            animationTimeline.value = currentTime;
            if (!isLKG)
            {
                // update the play pause button
                if (currentAnimationState.speed == 0)
                {
                    playPauseButton.image.sprite = playIcon;
                }
                else if (currentAnimationState.speed == 1)
                {
                    playPauseButton.image.sprite = pauseIcon;
                }
            }
            
        }
    }
    
    // called to play or pause the animation
    public void PlayPauseAnimation()
    {
        // don't do anything if theres no animations - causes null reference exceptions otherwise
        if (currentAnimation != null && currentAnimation.clip != null)
        {
            AnimationState currentAnimationState = currentAnimation[currentAnimation.clip.name];
            Debug.Log(currentAnimationState.speed);
            // if it's already playing pause it
            if (currentAnimationState.speed == 1)
            {
                currentAnimationState.speed = 0;
                if (!isLKG)
                {
                    // Sent after the local toggle so the MireVio side mirrors this change.
                    ipc.SendData("PlayPause");
                }
                
            }
            // if it's already paused, play it
            else if (currentAnimationState.speed == 0)
            {
                currentAnimationState.speed = 1;
                if (!isLKG)
                {
                    ipc.SendData("PlayPause");
                }
            }
        }
    }

    // takes a float and formats it as MM:SS 
    public string FormatClipTime(float value, bool ceil)
    {
        int mins = 0;
        int seconds = 0;
        
        // get max time
        if (ceil)
        {
            // Rounding up keeps the total from showing less than the real length; for example,
            // 61.2 becomes 62, shown as 01:02.
            int timeInSeconds = (int)System.Math.Ceiling(value);
            mins = timeInSeconds / 60;
            seconds = timeInSeconds % 60;
        }
        // get current time
        else if (!ceil)
        {
            // Rounding down means the current time reaches a whole second only once it has
            // actually passed; for example, 59.9 is shown as 00:59.
            int timeInSeconds = (int) System.Math.Floor(value);
            mins = timeInSeconds / 60;
            seconds = timeInSeconds % 60;
        }
        return string.Format("{0:D2}:{1:D2}", mins, seconds);
    }

    // type is either model or LKGView
    public void ToggleLoadingPanel(string loadType)
    {
        // Any string other than these three leaves the panel unchanged.
        if (loadType == "LKGVIEW")
        {
            loadingPanel.SetActive(true);
            loadingLkgText.SetActive(true);
            loadingModelText.SetActive(false);
        }
        if (loadType == "MODEL")
        {
            loadingPanel.SetActive(true);
            loadingLkgText.SetActive(false);
            loadingModelText.SetActive(true);
        }
        if (loadType == "NONE")
        {
            loadingPanel.SetActive(false);
            loadingLkgText.SetActive(false);
            loadingModelText.SetActive(false);
        }
        Debug.Log(loadType);
    }
}
