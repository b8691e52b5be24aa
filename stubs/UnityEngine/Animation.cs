// Stand-in for Unity's legacy Animation, Animator and Playables: clip times advance each frame; curves are not sampled.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public class AnimationState
    {
        internal bool playing;

        public AnimationClip clip { get; internal set; }
        public string name { get; internal set; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public float length => clip.length;
    }

    public class Animation : Behaviour
    {
        readonly List<AnimationState> states = new List<AnimationState>();

        public AnimationClip clip { get; set; }
        /// <summary>
        /// Nothing reads this flag, so the default clip never starts by itself, unlike Unity, which
        /// plays it on start when the flag is set.
        /// </summary>
        public bool playAutomatically { get; set; } = true;
        public bool isPlaying => states.Any(s => s.playing);

        public AnimationState this[string name] => states.FirstOrDefault(s => s.name == name);

        public void AddClip(AnimationClip clip, string newName)
        {
            states.RemoveAll(s => s.name == newName);
            states.Add(new AnimationState { clip = clip, name = newName });
        }

        public AnimationClip GetClip(string name) => this[name]?.clip;

        /// <summary>Plays the default clip from its start and stops the others.</summary>
        public bool Play()
        {
            if (clip == null)
                return false;
            AnimationState target = states.FirstOrDefault(s => s.clip == clip) ?? this[clip.name];
            if (target == null)
                return false;
            foreach (AnimationState s in states)
                s.playing = false;
            target.playing = true;
            target.time = 0f;
            return true;
        }

        public void Stop()
        {
            foreach (AnimationState s in states)
            {
                s.playing = false;
                s.time = 0f;
            }
        }

        /// <summary>Advances playing states; looping clips keep counting past their length.</summary>
        void Update()
        {
            // Every playing state counts on without limit, so isPlaying stays true; in Unity a
            // clip with the default wrap mode stops at its length.
            foreach (AnimationState s in states)
                if (s.playing)
                    s.time += Time.deltaTime * s.speed;
        }
    }

    public enum AnimatorUpdateMode
    {
        Normal,
        AnimatePhysics,
        UnscaledTime
    }

    public class Animator : Behaviour
    {
        public AnimatorUpdateMode updateMode { get; set; } = AnimatorUpdateMode.Normal;
    }
}

namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode
    {
        DSPClock,
        GameTime,
        UnscaledGameTime,
        Manual
    }

    public enum PlayState
    {
        Paused,
        Playing
    }

    internal sealed class GraphData
    {
        internal string name;
        internal bool playing;
        internal bool destroyed;
        internal DirectorUpdateMode updateMode = DirectorUpdateMode.GameTime;
        internal readonly List<PlayableData> playables = new List<PlayableData>();

        /// <summary>Graphs that are alive; a playing one advances its playables each frame.</summary>
        internal static readonly List<GraphData> Live = new List<GraphData>();

        internal static void Tick()
        {
            foreach (GraphData graph in Live.ToList())
                if (graph.playing && graph.updateMode != DirectorUpdateMode.Manual)
                    foreach (PlayableData playable in graph.playables)
                        if (playable.state == PlayState.Playing)
                            playable.time += Time.deltaTime;
        }
    }

    internal sealed class PlayableData
    {
        internal GraphData graph;
        internal PlayState state = PlayState.Playing;
        internal double time;
        internal bool destroyed;
        internal AnimationClip clip;
    }

    public struct PlayableGraph
    {
        internal GraphData data;

        public static PlayableGraph Create(string name)
        {
            GraphData data = new GraphData { name = name };
            GraphData.Live.Add(data);
            return new PlayableGraph { data = data };
        }

        public bool IsValid() => data != null && !data.destroyed;
        public void SetTimeUpdateMode(DirectorUpdateMode value) => data.updateMode = value;
        public void Play() => data.playing = true;

        public void Destroy()
        {
            foreach (PlayableData playable in data.playables)
                playable.destroyed = true;
            data.playables.Clear();
            data.destroyed = true;
            GraphData.Live.Remove(data);
        }
    }
}

namespace UnityEngine.Animations
{
    using UnityEngine.Playables;

    public struct AnimationClipPlayable
    {
        internal PlayableData data;

        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip)
        {
            PlayableData data = new PlayableData { graph = graph.data, clip = clip };
            graph.data.playables.Add(data);
            return new AnimationClipPlayable { data = data };
        }

        public bool IsValid() => data != null && !data.destroyed;
        public AnimationClip GetAnimationClip() => data.clip;
        public PlayState GetPlayState() => data.state;
        public void Play() => data.state = PlayState.Playing;
        public void Pause() => data.state = PlayState.Paused;
        public double GetTime() => data.time;
        public void SetTime(double value) => data.time = value;

        public void Destroy()
        {
            data.destroyed = true;
            data.graph.playables.Remove(data);
        }
    }

    public struct AnimationPlayableOutput
    {
        internal Animator target;
        internal AnimationClipPlayable source;

        /// <summary>
        /// The graph and name are ignored and the output drives nothing; in Unity it joins the
        /// graph and poses the Animator.
        /// </summary>
        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target) => new AnimationPlayableOutput { target = target };

        public void SetSourcePlayable(AnimationClipPlayable playable) => source = playable;
    }
}
