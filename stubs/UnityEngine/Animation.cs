// Stand-in for the engine's animation and audio: a clip is a name and a length (missing art), and
// clips and sounds run in game time until their end unless they loop. Nothing is drawn or heard.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum AnimationBlendMode { Blend, Additive }
    public enum QueueMode { CompleteOthers, PlayNow }
    public enum PlayMode { StopSameLayer, StopAll }

    public class AnimationClip : Object
    {
        public float length;
        public WrapMode wrapMode;

        public AnimationClip() { name = string.Empty; }
    }

    public class AnimationState
    {
        internal bool mPlaying;
        internal bool mQueued;

        public string name;
        public float time;
        public int layer;
        public WrapMode wrapMode;
        public AnimationBlendMode blendMode;
        public AnimationClip clip;

        public float length { get { return clip.length; } }
    }

    public class Animation : Behaviour, IEnumerable
    {
        public List<AnimationClip> clips = new List<AnimationClip>();
        public AnimationClip clip;
        [NonSerialized] private Dictionary<string, AnimationState> mStates;

        private Dictionary<string, AnimationState> States
        {
            get
            {
                if (mStates == null)
                {
                    mStates = new Dictionary<string, AnimationState>();
                    foreach (AnimationClip c in clips)
                    {
                        mStates[c.name] = new AnimationState { name = c.name, clip = c, wrapMode = c.wrapMode };
                    }
                }
                return mStates;
            }
        }

        public void AddClip(AnimationClip _clip, string _name)
        {
            _clip.name = _name;
            clips.Add(_clip);
            if (clip == null) { clip = _clip; }
            States[_name] = new AnimationState { name = _name, clip = _clip, wrapMode = _clip.wrapMode };
        }

        public AnimationState this[string _name] { get { return States.TryGetValue(_name, out AnimationState s) ? s : null; } }

        public AnimationClip GetClip(string _name) { return this[_name]?.clip; }

        public IEnumerator GetEnumerator() { return States.Values.ToList().GetEnumerator(); }

        public bool isPlaying { get { return States.Values.Any(s => s.mPlaying); } }

        public bool IsPlaying(string _name) { return this[_name]?.mPlaying ?? false; }

        public bool Play() { return clip != null && Play(clip.name); }

        public bool Play(string _name) { return Play(_name, PlayMode.StopSameLayer); }

        public bool Play(string _name, PlayMode _mode)
        {
            AnimationState state = this[_name];
            if (state == null) { return false; }
            foreach (AnimationState s in States.Values)
            {
                if (_mode == PlayMode.StopAll || s.layer == state.layer) { s.mPlaying = false; s.mQueued = false; }
            }
            Start(state);
            return true;
        }

        /// <summary>
        /// Here the fade length is ignored and the clip starts at once; Unity blends into it over
        /// _fadeLength.
        /// </summary>
        public void CrossFade(string _name, float _fadeLength) { Play(_name); }

        public void PlayQueued(string _name, QueueMode _mode)
        {
            AnimationState state = this[_name];
            if (state == null) { return; }
            if (_mode == QueueMode.PlayNow || !isPlaying) { Start(state); }
            else { state.mQueued = true; }
        }

        public void Stop()
        {
            foreach (AnimationState s in States.Values) { s.mPlaying = false; s.mQueued = false; s.time = 0f; }
        }

        private static void Start(AnimationState _state)
        {
            _state.time = 0f;
            _state.mPlaying = true;
            _state.mQueued = false;
        }

        internal void Tick(float _deltaTime)
        {
            if (!enabled || !gameObject.activeInHierarchy) { return; }
            foreach (AnimationState s in States.Values.Where(s => s.mPlaying).ToArray())
            {
                s.time += _deltaTime;
                bool holds = s.wrapMode == WrapMode.Loop || s.wrapMode == WrapMode.PingPong || s.wrapMode == WrapMode.ClampForever;
                if (!holds && s.time >= s.length) { s.mPlaying = false; }
            }
            if (!isPlaying)
            {
                AnimationState next = States.Values.FirstOrDefault(s => s.mQueued);
                if (next != null) { Start(next); }
            }
        }
    }

    public class AudioClip : Object
    {
        public float length;

        public AudioClip(string _name, float _length) { name = _name; length = _length; }
    }

    public class AudioListener : Behaviour { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        [NonSerialized] private bool mPlaying;
        [NonSerialized] public float time;

        public bool isPlaying { get { return mPlaying; } }

        public void Play()
        {
            if (clip == null) { return; }
            // In this stub, Play on a source that is already playing keeps its time; Unity
            // restarts the clip from the beginning.
            if (!mPlaying)
            {
                time = 0f;
                Console.WriteLine("Audio: " + clip.name + (loop ? " (loop)" : string.Empty));
            }
            mPlaying = true;
        }

        public void Stop() { mPlaying = false; time = 0f; }

        public void Pause() { mPlaying = false; }

        internal void Tick(float _deltaTime)
        {
            if (!mPlaying || clip == null) { return; }
            time += _deltaTime;
            if (!loop && time >= clip.length) { Stop(); }
        }
    }
}
