using MireVio;
using UnityEngine;

/// <summary>
/// A callback to be invoked when the MV_AnimationManager plays an animation.
/// </summary>
/// <param name="manager">The MV_AnimationManager that played the animation.</param>
/// <param name="animationName">The name of the animation that was played.</param>
public delegate void StaticAnimationPlayCallback(MV_AnimationManager manager, string animationName);

/// <summary>
/// A callback to be invoked when the MV_AnimationManager plays an animation.
/// </summary>
/// <param name="animationName">The name of the animation that was played.</param>
public delegate void AnimationPlayCallback(string animationName);

/// <summary>
/// Handles animations within the ModelViewer.
/// </summary>
public class MV_AnimationManager : MonoBehaviour
{
    /// <summary>
    /// A collection of possible animation names for the current 3D model asset.
    /// </summary>
    [Tooltip("An array containing all of the names of the animations for the current 3D model asset.\n\nThis is guaranteed to never be null.")]
    public string[] animationNames = new string[0];

    public Animation animComponent;

    public SkinnedMeshRenderer skinnedMeshRenderer;

    public Transform[] bones = new Transform[0];

    /// <summary>
    /// Filled only by RecordSkeleton, one entry per bone in the same order as bones, so
    /// StopAndResetAnimation can index both arrays with the same i.
    /// </summary>
    public Vector3[] initialLocalPositions;

    public Quaternion[] initialLocalRotations;

    /// <summary>
    /// Whether or not animations have been loaded.
    /// </summary>
    public bool HasAnimations => animationNames.Length > 0;

    /// <summary>
    /// Whether an animation is currently playing or not.
    /// </summary>
    public bool IsPlaying => animComponent != null && animComponent.clip != null && animComponent.isPlaying;

    /// <summary>
    /// Invoked when any MV_AnimationManager plays an animation.
    /// </summary>
    public static event StaticAnimationPlayCallback onAnyPlayAnimation = null;

    /// <summary>
    /// Invoked when this MV_AnimationManager plays an animation.
    /// </summary>
    public event AnimationPlayCallback onPlayAnimation = null;
    #region Unity Messages
    private void Awake()
    {
        // Searches children as well, so the Animation and SkinnedMeshRenderer may sit on the
        // loaded model below this object; either may be null if the model has none.
        animComponent = gameObject.GetComponentInChildren<Animation>();
        skinnedMeshRenderer = gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Sets up an animation for the current 3D model asset, given the
    /// manager has already received the array of animation names.
    /// </summary>
    /// <param name="animationNames">The names of the animations for the current 3D model asset.</param>
    /// <returns>Whether or not an animation was loaded.</returns>
    public bool SetupAnimations(string[] animationNames, InterProcessCommunicator ipc, bool isLkg)
    {
        if (animationNames == null)
            this.animationNames = new string[0];
        else
            this.animationNames = animationNames;

        // Without an Animation component the names are still stored and HasAnimations can be true,
        // yet nothing plays and false is returned.
        if (this.animationNames.Length > 0 && animComponent != null)
        {
            Debug.Log("loading animations");
            if (skinnedMeshRenderer != null)
            {
                // The rest pose is captured before the first clip starts, so a later reset returns
                // bones to the pose they had at load time.
                RecordSkeleton();
            }
            animComponent.playAutomatically = true;
            // The first name is played by default, which also forwards it to the other process
            // when this is not the holographic side.
            PlayAnimation(this.animationNames[0], ipc, isLkg);
            return true;
        }
        else
            return false;
    }

    public void RecordSkeleton()
    {
        Debug.Log("skinned mesh renderer: " + skinnedMeshRenderer);
        // Re-recording replaces both pose arrays, so calling this again after a clip has moved
        // bones records the moved pose as the rest pose.
        bones = skinnedMeshRenderer.bones;
        Debug.Log("bones: " + bones);
        initialLocalPositions = new Vector3[bones.Length];
        initialLocalRotations = new Quaternion[bones.Length];
        for (int i = 0; i < bones.Length; i++)
        {
            initialLocalPositions[i] = bones[i].localPosition;
            initialLocalRotations[i] = bones[i].localRotation;
        }
    }

    public void StopAndResetAnimation()
    {
        // Clearing the clip makes IsPlaying false even if playback would restart; bones keep
        // whatever array RecordSkeleton last set, empty when no skinned mesh was found.
        animComponent.Stop();
        animComponent.clip = null;

        for (int i = 0; i < bones.Length; i++)
        {
            bones[i].localPosition = initialLocalPositions[i];
            bones[i].localRotation = initialLocalRotations[i];
        }
    }

    /// <summary>
    /// Plays an animation, given its name.
    /// </summary>
    /// <param name="animName">The name of the animation to play.</param>
    public void PlayAnimation(string animName, InterProcessCommunicator ipc, bool isLkg)
    {
        if (animComponent == null)
        {
            Debug.Log("Tried to play animation " + animName + " but no animation component found");
            return;
        }

        // Only the flat-screen side sends, so a play request echoed back on the holographic side
        // does not bounce between processes.
        if (!isLkg)
        {
            MV_LoadModel.MessagePlayAnimation messagePlayAnimation = new MV_LoadModel.MessagePlayAnimation();
            messagePlayAnimation.animName = animName;

            ipc.SendData(messagePlayAnimation.SerializeWrapped());
        }

        // "None" is a reserved name that stops playback and restores the rest pose instead of
        // looking up a clip, and it returns before the play events fire.
        if (animName == "None")
        {
            StopAndResetAnimation();
            return;
        }

        Debug.Log("Attempting to start anim " + animName);

        AnimationClip myclip = animComponent.GetClip(animName);

        if (myclip != null)
        {
            Debug.Log("Found anim " + myclip.name);
            animComponent.clip = myclip;
            animComponent.Play();
        }
        else
        {
            Debug.Log("Couldn't find anim " + animName);
        }

        // The events fire even when no clip matched the name, so listeners cannot treat them as
        // proof that playback started.
        onPlayAnimation?.Invoke(animName);
        onAnyPlayAnimation?.Invoke(this, animName);
    }
    #endregion
}
