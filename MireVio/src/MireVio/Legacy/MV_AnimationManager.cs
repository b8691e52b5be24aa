/*
 * Tracks a loaded model's legacy Animation clips and skinned mesh bones so playback can be
 * started, switched and reset to the recorded pose. SetupAnimations must run first: it fills the
 * animation list and component, records bone transforms and plays the first clip. The dropdown and
 * PlayAnimation then work from that state. Choices made in the main window are also sent over the
 * inter-process channel, so the other window plays the same clip.
 */
using System.Collections.Generic;
using TMPro;
using TriLibCore;
using TriLibCore.Extensions;
using TriLibCore.Interfaces;
using UnityEngine;
using UnityEngine.Events;
namespace MireVio.Legacy;

public class MV_AnimationManager : MonoBehaviour
{
    public Animation animComponent;
    public List<IAnimation> anims;

    public SkinnedMeshRenderer skinnedMeshRenderer;
    public Transform[] bones;
    public Vector3[] initialLocalPositions;
    public Quaternion[] initialLocalRotations;

    /// <summary>
    /// Snapshots each bone's local position and rotation into arrays indexed like bones, which
    /// StopAndResetAnimation later restores.
    /// </summary>
    public void RecordState()
    {
        Debug.Log("skinned mesh renderer: " + skinnedMeshRenderer);
        bones = skinnedMeshRenderer.bones;
        Debug.Log("bones: " + bones);
        initialLocalPositions = new Vector3[bones.Length];
        Debug.Log("init loc pos: " + initialLocalPositions);
        initialLocalRotations = new Quaternion[bones.Length];
        Debug.Log("init loc rots: " + initialLocalRotations);
        for (int i = 0; i < bones.Length; i++)
        {
            initialLocalPositions[i] = bones[i].localPosition;
            initialLocalRotations[i] = bones[i].localRotation;
        }
    }

    public void StopAndResetAnimation()
    {
        // Bones is set only by RecordState, so a model without a skinned mesh renderer skips the
        // reset.
        if (bones != null)
        {
            for (int i = 0; i < bones.Length; i++)
            {
                bones[i].localPosition = initialLocalPositions[i];
                bones[i].localRotation = initialLocalRotations[i];
            }
        }
    }

    public bool SetupAnimations(GameObject rootObject, IRootModel rootModel)
    {
        anims = rootModel.AllAnimations;
        animComponent = rootObject.GetComponentInChildren<Animation>();
        // Returns false, with nothing played, when the model has no animations or no Animation
        // component in its hierarchy.
        if (anims != null && anims.Count > 0 && animComponent != null)
        {
            animComponent.playAutomatically = true;
            Debug.Log("loading animations");

            skinnedMeshRenderer = rootObject.GetComponentInChildren<SkinnedMeshRenderer>();
            if (skinnedMeshRenderer != null)
            {
                RecordState();
            }

            Debug.Log("playing default anim");
            // The clip is looked up by the name of the first imported animation.
            animComponent.clip = animComponent.GetClip(anims[0].Name);
            animComponent.Play();

            return true;
        }
        return false;
    }

    public void PopulateAnimsDropdown(TMP_Dropdown animationsDropdown, MireVio.InterProcessCommunicator ipc, bool isLkg)
    {
        List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
        options.Add(new TMP_Dropdown.OptionData("None"));

        bool hasAnims = anims != null && anims.Count > 0;

        if (hasAnims)
        {
            foreach (var anim in anims)
            {
                options.Add(new TMP_Dropdown.OptionData(anim.Name));
            }
        }

        animationsDropdown.ClearOptions();
        animationsDropdown.AddOptions(options);
        // Listeners are cleared so that repopulating for another model leaves only this manager's
        // handler attached.
        animationsDropdown.onValueChanged.RemoveAllListeners();

        animationsDropdown.value = 1;
        if (animComponent != null && animComponent.isPlaying && animComponent.clip != null)
        {
            // Index 0 is "None", so each clip's option sits one past its place in anims; for
            // example, the first clip maps to 1. FindIndex returns -1 if no option text matches.
            animationsDropdown.value = options.FindIndex((option) => { return option.text == animComponent.clip.name; });
        }
        else
        {
            animationsDropdown.value = 0;
        }

        if (hasAnims)
        {
            // Add onValueChanged listener
            animationsDropdown.onValueChanged.AddListener(delegate (int value)
            {
                // The option text is the clip name, or "None" at index 0, which PlayAnimation
                // treats as a stop.
                string animName = animationsDropdown.options[value].text;
                PlayAnimation(animName, ipc, isLkg);

            });
        }
        animationsDropdown.gameObject.SetActive(true);

    }

    public void PlayAnimation(string animName, MireVio.InterProcessCommunicator ipc, bool isLkg)
    {
        if (animComponent == null)
        {
            Debug.Log("tried to play animation " + animName + " but no animation component found");
            return;
        }

        // Only the main window forwards the choice, so the LKG window, which plays it on receipt,
        // does not send it back.
        if (!isLkg)
        {
            MV_LoadModel.MessagePlayAnimation messagePlayAnimation = new MV_LoadModel.MessagePlayAnimation();
            messagePlayAnimation.animName = animName;

            ipc.SendData(messagePlayAnimation.AsMessageObjectString());
        }

        if (animName == "None")
        {
            // The clip is cleared and the recorded pose is written back to the bones.
            animComponent.Stop();
            animComponent.clip = null;
            StopAndResetAnimation();
            return;
        }

        Debug.Log("attempting to start anim " + animName);
        AnimationClip anim = animComponent.GetClip(animName);

        if (anim != null)
        {
            Debug.Log("found anim " + anim.name);
            animComponent.clip = anim;
            animComponent.Play();
        }
        else
        {
            Debug.Log("couldn't find anim " + animName);
        }
    }
}
