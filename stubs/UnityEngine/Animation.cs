// Stand-in for Unity (UnityEngine): Animator playing the named clips of its controller and sending
// their AnimationEvents (SendMessage to its GameObject, scaled or unscaled time per updateMode);
// parameters are stored. AudioSource plays a clip for its length (flags and time; a clip is silent data).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

    public sealed class AnimationEvent
    {
        public float time;
        public string functionName;
        public string stringParameter = "";
        public float floatParameter;
        public int intParameter;
        public Object objectReferenceParameter;
    }

    public sealed class AnimationClip : Object
    {
        internal float clipLength;
        internal bool loop;
        internal AnimationEvent[] clipEvents = new AnimationEvent[0];

        public float length
        {
            get { return clipLength; }
        }
    }

    public class RuntimeAnimatorController : Object
    {
        internal List<AnimationClip> clips = new List<AnimationClip>();
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public AnimatorUpdateMode updateMode;
        public float speed = 1f;

        [NonSerialized] AnimationClip current;
        [NonSerialized] float clipTime;
        [NonSerialized] bool fromInclusive;
        [NonSerialized] Dictionary<int, object> parameters = new Dictionary<int, object>();

        public static int StringToHash(string name)
        {
            // FNV-1a: the same name always gives the same id
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                return h;
            }
        }

        public bool isInitialized
        {
            get { return runtimeAnimatorController != null && gameObject.activeInHierarchy; }
        }

        internal string CurrentClipName
        {
            get { return current == null ? null : current.name; }
        }

        public void Play(string stateName)
        {
            Play(StringToHash(stateName), -1, 0f);
        }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        /// <summary>
        /// Here the layer argument is ignored, and a state is found by its clip's name in the
        /// controller's clip list, with the last match winning, whereas Unity plays the named state
        /// of the controller on the given layer.
        /// </summary>
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            AnimationClip found = null;
            if (runtimeAnimatorController != null)
            {
                foreach (var c in runtimeAnimatorController.clips)
                {
                    if (StringToHash(c.name) == stateNameHash) found = c;
                }
            }
            if (found == null)
            {
                Debug.LogWarning("Animator.Play: State could not be found (" + name + ")");
                return;
            }
            current = found;
            clipTime = Math.Max(0f, normalizedTime) * found.clipLength;
            fromInclusive = true;
        }

        /// <summary>
        /// Parameters and triggers are only stored here and nothing reads them to change the
        /// playing clip, unlike Unity, where the controller's transitions use them.
        /// </summary>
        public void SetBool(string name, bool value) { parameters[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { parameters[id] = value; }
        public void SetFloat(string name, float value) { parameters[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { parameters[id] = value; }
        public void SetTrigger(int id) { parameters[id] = true; }
        public void ResetTrigger(int id) { parameters.Remove(id); }

        internal static void UpdateAll()
        {
            foreach (var a in Engine.animators.ToArray())
            {
                if (a.m_Enabled && a.current != null && !a.destroyed && a.gameObject.activeInHierarchy) a.Advance();
            }
        }

        void Advance()
        {
            var clip = current;
            float dt = (updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * speed;
            float from = clipTime, to = clipTime + dt;
            bool inclusive = fromInclusive;
            fromInclusive = false;
            bool ended = false;
            if (to >= clip.clipLength)
            {
                if (clip.loop && clip.clipLength > 0)
                {
                    Fire(clip, from, clip.clipLength, inclusive);
                    to -= clip.clipLength;
                    from = 0;
                    inclusive = true;
                }
                else
                {
                    to = clip.clipLength;
                    ended = true;
                }
            }
            clipTime = to;
            // A clip that does not loop is dropped once it reaches its end, so CurrentClipName
            // becomes null, whereas Unity keeps the state on its last frame.
            if (ended) current = null;
            Fire(clip, from, to, inclusive);
        }

        void Fire(AnimationClip clip, float from, float to, bool inclusive)
        {
            foreach (var ev in clip.clipEvents)
            {
                if ((inclusive ? ev.time >= from : ev.time > from) && ev.time <= to)
                {
                    if (!SendEvent(ev))
                    {
                        Debug.LogError("AnimationEvent '" + ev.functionName + "' on animation '" + clip.name + "' has no receiver!");
                    }
                }
            }
        }

        bool SendEvent(AnimationEvent ev)
        {
            bool received = false;
            foreach (var c in gameObject.components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.destroyed) continue;
                var m = Messages.Find(c.GetType(), ev.functionName, true);
                if (m == null) continue;
                received = true;
                object arg = null;
                var ps = m.GetParameters();
                if (ps.Length == 1)
                {
                    var t = ps[0].ParameterType;
                    if (t == typeof(string)) arg = ev.stringParameter;
                    else if (t == typeof(int)) arg = ev.intParameter;
                    else if (t == typeof(float)) arg = ev.floatParameter;
                    else if (t == typeof(AnimationEvent)) arg = ev;
                    else arg = ev.objectReferenceParameter;
                }
                Engine.Call((Component)c, ev.functionName, arg ?? ev);
            }
            return received;
        }
    }

    public class AudioClip : Object
    {
        internal float clipLength;

        public float length
        {
            get { return clipLength; }
        }

        public bool LoadAudioData()
        {
            return true;
        }
    }

    public static class AudioListener
    {
        public static bool pause;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool mute;
        [NonSerialized] bool playing;
        [NonSerialized] float playTime;

        public bool isPlaying
        {
            get { return playing; }
        }

        public float time
        {
            get { return playTime; }
            set { playTime = value; }
        }

        public void Play()
        {
            playing = clip != null;
            playTime = 0;
        }

        public void Stop()
        {
            playing = false;
            playTime = 0;
        }

        /// <summary>
        /// Empty here, so a one-shot clip is neither played nor timed, unlike Unity, which plays it
        /// on this source alongside its clip.
        /// </summary>
        public void PlayOneShot(AudioClip oneShot) { }

        internal static void UpdateAll()
        {
            if (AudioListener.pause) return;
            foreach (var a in Engine.audioSources)
            {
                if (!a.playing || !a.m_Enabled || a.destroyed || !a.gameObject.activeInHierarchy) continue;
                a.playTime += Time.unscaledDeltaTime;
                if (a.clip == null || a.playTime >= a.clip.clipLength)
                {
                    if (a.loop && a.clip != null && a.clip.clipLength > 0)
                        a.playTime -= a.clip.clipLength;
                    else
                        a.Stop();
                }
            }
        }
    }
}
