/*
 * Plays one AnimationClip on this object's Animator through a PlayableGraph that is built in
 * OnEnable and destroyed in OnDisable. The graph has a single output, fed by one clip playable,
 * and setting Clip swaps that playable for a new one. Each frame, Update or FixedUpdate (whichever
 * matches the Animator's update mode) checks whether the playable still matches the serialized
 * clip field and rebuilds it if not, so a changed field takes effect while running. Play, Pause,
 * ResetAnimation and Time act directly on the current playable.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Animations;

namespace MireVio.Dev
{
    public class AnimationClipPlayback : MonoBehaviour
    {
        [SerializeField] AnimationClip clip;

        Animator animator;

        PlayableGraph graph;
        AnimationPlayableOutput animationOut;
        AnimationClipPlayable clipPlayable;


        /// <summary>
        /// False whenever no valid playable exists, for example while clip is null.
        /// </summary>
        public bool IsPlaying => clipPlayable.IsValid() && clipPlayable.GetPlayState() == PlayState.Playing;
        public AnimationClip Clip
        {
            get
            {
                return clip;
            }
            set
            {
                clip = value;
                // Rebuilds at once; before OnEnable has created the graph, CreateClipPlayable
                // creates nothing and returns false.
                CreateClipPlayable();
            }
        }
        public float Time
        {
            get
            {
                return (float)clipPlayable.GetTime();
            }
            set
            {
                clipPlayable.SetTime(value);
            }
        }

        private void OnEnable()
        {
            animator = GetComponent<Animator>();
            // The output below needs an Animator, so one is added when the object has none.
            if (animator == null)
            {
                animator = gameObject.AddComponent<Animator>();
            }

            CreateGraph();
        }

        private void OnDisable()
        {
            if (graph.IsValid())
            {
                // destroys the graph which in turn destroys ALL playables in the graph as well
                graph.Destroy();
            }
        }

        /// <summary>
        /// PlayableGraph's DirectorUpdateMode only takes effect with PlayableDirectors, which we don't use.
        /// So we need to manually update via Update() or FixedUpdate(), depending on the Animator's update mode.
        /// </summary>
        private void FixedUpdate()
        {
            if (animator.updateMode == AnimatorUpdateMode.AnimatePhysics)
            {
                ManualPrepareFrame();
            }
        }



        private void Update()
        {
            switch (animator.updateMode)
            {
                case AnimatorUpdateMode.UnscaledTime:
                case AnimatorUpdateMode.Normal:
                    ManualPrepareFrame();
                    break;
            }
        }

        #region Playable Graph

        void CreateGraph()
        {
            graph = PlayableGraph.Create(name + "'s AnimationClipPlayback");
            graph.SetTimeUpdateMode(DirectorUpdateMode.GameTime);

            animationOut = AnimationPlayableOutput.Create(graph, "Animation Out", animator);

            CreateClipPlayable();

            // The graph is played as a whole; the clip playable's own Play and Pause then control
            // the clip within it.
            graph.Play();
        }

        bool CreateClipPlayable()
        {
            // The old playable is removed first so the output never has more than one clip source.
            if (clipPlayable.IsValid())
            {
                // destroys the animation clip playable
                clipPlayable.Destroy();
            }

            // With a null clip or no graph, clipPlayable stays destroyed and invalid, and false is
            // returned.
            if (graph.IsValid() && clip != null)
            {
                clipPlayable = AnimationClipPlayable.Create(graph, clip);
                animationOut.SetSourcePlayable(clipPlayable);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Called from Update() or FixedUpdate() depending on the animator's updateMode
        /// </summary>
        void ManualPrepareFrame()
        {
            // Rebuild when a valid playable holds a different clip, or when none exists but a clip
            // is set. Example: clip set to null while playing, so the first test is true and Clip
            // = null destroys the playable; on the next frame it is invalid and clip is null, so
            // nothing happens.
            if ((clipPlayable.IsValid() && clipPlayable.GetAnimationClip() != clip) || (!clipPlayable.IsValid() && clip != null))
            {
                Clip = clip;
            }
        }
        #endregion

        #region Public Methods

        public void Pause()
        {
            clipPlayable.Pause();
        }

        public void Play()
        {
            clipPlayable.Play();
        }

        public void ResetAnimation()
        {
            // Pausing before rewinding leaves the clip stopped on its first frame rather than
            // playing on from zero.
            clipPlayable.Pause();
            clipPlayable.SetTime(0);
        }

        #endregion  //Public Methods
    }
}
