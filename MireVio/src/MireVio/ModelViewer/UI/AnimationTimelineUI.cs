/*
 * Drives a timeline slider, time labels and a play/pause button for the active model's legacy
 * Animation component, and keeps play state in step across the dma IPC link. OnEnable finds this
 * scene's dma and model viewer and subscribes to model loads, the static play-animation event and
 * incoming IPC messages; OnDisable removes the same three handlers. When a clip plays in this
 * scene, the total length and slider range are set up; on the 2D side, Update then moves the
 * slider and current-time label every frame. Toggling flips the clip's speed between 0 and 1, and
 * the 2D side also sends "PlayPause" so the other side toggles too.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MireVio.DualMonitorApplication;

namespace MireVio.ModelViewer.UI
{
    public class AnimationTimelineUI : MonoBehaviour
    {
        /// <summary>
        /// Serialized, but overwritten by OnModelLoaded and again by SetUpTotalAnimationTimeline.
        /// </summary>
        [SerializeField] Animation currentAnimation;
        [SerializeField] Slider animationTimeline;
        [SerializeField] TMP_Text animationCurrentTime;
        [SerializeField] internal TMP_Text animationTotalTime;
        [SerializeField] Sprite playIcon;
        [SerializeField] Sprite pauseIcon;
        [SerializeField] Button playPauseButton;

        IModelViewer modelViewer;
        DualMonitorApplicationBaseIPC dma;

        void OnEnable()
        {
            var scene = gameObject.scene;
            dma = DualMonitorApplicationBaseIPC.GetInCurrentScene(scene);
            // Both lookups are scoped to this object's scene; the model-viewer lookup returns null
            // when that scene has none.
            modelViewer = ServiceLocator.Default.GetSystemInCurrentScene<IModelViewer>(scene);

            modelViewer.onModelLoaded += OnModelLoaded;
            MV_AnimationManager.onAnyPlayAnimation += OnPlayAnimation;
            dma.ipc.OnMessageReceived += OnMessageReceived;
        }

        private void OnDisable()
        {
            modelViewer.onModelLoaded -= OnModelLoaded;
            MV_AnimationManager.onAnyPlayAnimation -= OnPlayAnimation;
            dma.ipc.OnMessageReceived -= OnMessageReceived;
        }

        void OnModelLoaded(ModelLoadResults model)
        {
            // Null when the loaded model has no Animation component, which turns timeline updates
            // and toggling into no-ops.
            currentAnimation = model.gameObject.GetComponent<Animation>();
        }

        private void OnMessageReceived(string message)
        {
            // Must match the exact string that TogglePlayState sends.
            if (message == "PlayPause")
            {
                TogglePlayState();
            }
        }

        void Update()
        {
            // Only the 2D side moves its timeline each frame.
            if(dma.Is2D)
            {
                if (modelViewer.ActiveAnimations != null)
                {
                    UpdateCurrentAnimationTime();
                }
            }
        }

        private void OnPlayAnimation(MV_AnimationManager animations, string animationName)
        {
            // The animation event is static and fires for every manager. This check keeps only
            // managers in this scene, so each screen follows the clip its active model plays.
            if(DualMonitorApplicationBaseIPC.GetInCurrentScene(animations.gameObject.scene) == dma)
                SetUpTotalAnimationTimeline();
        }

        public void SetUpTotalAnimationTimeline()
        {
            GameObject model = modelViewer.ActiveModel;
            // Re-read from the viewer's active model rather than kept from the last load, so it
            // follows model switches.
            currentAnimation = model != null ?  model.GetComponent<Animation>() : null;

            if (currentAnimation != null && currentAnimation.clip != null)
            {

                if (animationTotalTime != null)
                {
                    // Total is rounded up and current time rounded down: a 61.2 s clip shows
                    // "01:02" as the total and starts at "00:00".
                    animationTotalTime.text = FormatClipTime(currentAnimation.clip.length, true);
                }

                if (animationTimeline != null)
                {
                    // The slider's range is in seconds, matching the time value written in
                    // UpdateCurrentAnimationTime.
                    animationTimeline.maxValue = currentAnimation.clip.length;
                }

                if(animationCurrentTime != null)
                {
                    animationCurrentTime.text = FormatClipTime(0, false);
                }
            }
            else if (animationTotalTime != null)
            {
                // With no clip, the total reads "00:00" while the slider and current-time label
                // keep their old values.
                animationTotalTime.text = FormatClipTime(0, false);
            }

        }

        public void UpdateCurrentAnimationTime()
        {

            if (currentAnimation != null && currentAnimation.clip != null)
            {
                // The state is looked up by the clip's name, so it tracks the component's default
                // clip.
                AnimationState state = currentAnimation[currentAnimation.clip.name];

                float time;

                // Guarded because a float remainder by zero gives NaN, which the label and slider
                // cannot show.
                if (currentAnimation.clip.length == 0)
                {
                    time = 0;
                }
                else
                {
                    // Wraps looping time into one cycle: state.time 7.5 with a 3 s clip gives 1.5.
                    time = state.time % currentAnimation.clip.length;
                }

                if (animationCurrentTime != null)
                {
                    animationCurrentTime.text = FormatClipTime(time, false);
                }

                if (animationTimeline != null)
                {
                    animationTimeline.value = time;
                }

                if (playPauseButton != null)
                {
                    // The icon changes only at speeds of exactly 0 or 1; any other speed leaves it
                    // as it is.
                    if (state.speed == 0)
                    {
                        playPauseButton.image.sprite = playIcon;
                    }
                    else if (state.speed == 1)
                    {
                        playPauseButton.image.sprite = pauseIcon;
                    }
                }
            }
        }

        public void TogglePlayState()
        {
            if (currentAnimation == null)
                return;

            AnimationState state = currentAnimation[currentAnimation.clip.name];

            // Paused means speed 0; any nonzero speed, not only 1, is treated as playing and set
            // to 0.
            if (state.speed == 0)
            {
                state.speed = 1;
            }
            else
            {
                state.speed = 0;
            }

            // Only the 2D side forwards the toggle; the receiver runs TogglePlayState through
            // OnMessageReceived.
            if(dma.Is2D)
                dma.ipc.SendData("PlayPause");
        }

        public string FormatClipTime(float value, bool ceil)
        {
            // Examples: 125.4 floors to 125, giving "02:05", and ceils to 126, giving "02:06";
            // minutes are not capped at 59, so 3725 gives "62:05".
            int intValue = ceil ? Mathf.CeilToInt(value) : Mathf.FloorToInt(value);
            int minutes = intValue / 60;
            int seconds = intValue % 60;

            return string.Format("{0:D2}:{1:D2}", minutes, seconds);
        }

        // otherwise if the Inspector UI is in "Normal mode", the button will not show in the editor
        public void InspectorTogglePlayState()
        {
            TogglePlayState();
        }
    }
}
