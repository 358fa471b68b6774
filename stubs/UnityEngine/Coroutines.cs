// Stand-in for Unity (UnityEngine): Time and coroutines -- Coroutine, WaitForSeconds,
// WaitForSecondsRealtime, WaitForEndOfFrame, WaitForFixedUpdate, nested routines, AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        internal const float FrameTime = 1f / 60f;
        static float fixedAccumulator;
        static bool inFixed;
        static float m_DeltaTime;

        public static float timeScale = 1f;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedDeltaTime = 0.02f;
        public static int frameCount { get; private set; }

        public static float deltaTime
        {
            get { return inFixed ? fixedDeltaTime : m_DeltaTime; }
        }

        internal static void BeginFrame()
        {
            frameCount++;
            // Every frame here lasts exactly FrameTime (1/60 s), so unscaledTime and
            // realtimeSinceStartup advance by this fixed step instead of following the real clock
            // as they do in Unity; waits and timings in tests are therefore exact frame counts (1
            // s is 60 frames).
            unscaledDeltaTime = FrameTime;
            unscaledTime += FrameTime;
            realtimeSinceStartup += FrameTime;
            m_DeltaTime = FrameTime * timeScale;
            time += m_DeltaTime;
            fixedAccumulator += m_DeltaTime;
            inFixed = false;
        }

        internal static bool NextFixedStep()
        {
            if (fixedAccumulator + 1e-6f < fixedDeltaTime)
            {
                inFixed = false;
                return false;
            }
            fixedAccumulator -= fixedDeltaTime;
            inFixed = true;
            return true;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public bool allowSceneActivation = true;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal Coroutines.Phase phase;
        internal Func<bool> ready;
    }

    internal static class Coroutines
    {
        internal enum Phase { Update, Fixed, EndOfFrame }

        static List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, root = routine };
            c.stack.Push(routine);
            running.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Engine.Report(e);
                    Finish(c);
                    return;
                }
                if (c.done) return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0)
                    {
                        Finish(c);
                        return;
                    }
                    continue;
                }
                var y = top.Current;
                var nested = y as IEnumerator;
                if (nested != null)
                {
                    c.stack.Push(nested);
                    continue;
                }
                Wait(c, y);
                return;
            }
        }

        static void Wait(Coroutine c, object y)
        {
            c.phase = Phase.Update;
            if (y is WaitForSeconds)
            {
                float until = Time.time + ((WaitForSeconds)y).seconds;
                int frame = Time.frameCount;
                c.ready = () => Time.time >= until && Time.frameCount > frame;
            }
            else if (y is WaitForSecondsRealtime)
            {
                float until = Time.realtimeSinceStartup + ((WaitForSecondsRealtime)y).seconds;
                c.ready = () => Time.realtimeSinceStartup >= until;
            }
            else if (y is WaitForEndOfFrame)
            {
                c.phase = Phase.EndOfFrame;
                c.ready = () => true;
            }
            else if (y is WaitForFixedUpdate)
            {
                c.phase = Phase.Fixed;
                c.ready = () => true;
            }
            else if (y is Coroutine)
            {
                var other = (Coroutine)y;
                c.ready = () => other.done;
            }
            else if (y is AsyncOperation)
            {
                var op = (AsyncOperation)y;
                c.ready = () => op.isDone;
            }
            else
            {
                int frame = Time.frameCount;
                c.ready = () => Time.frameCount > frame;
            }
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            running.Remove(c);
        }

        internal static void Resume(Phase phase)
        {
            foreach (var c in running.ToArray())
            {
                if (!c.done && c.phase == phase && c.ready())
                {
                    Step(c);
                }
            }
        }

        internal static void Stop(Coroutine c)
        {
            if (c != null) Finish(c);
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var c in running.ToArray())
            {
                if (c.owner == (object)owner && c.root == routine) Finish(c);
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var c in running.ToArray())
            {
                if (c.owner == (object)owner) Finish(c);
            }
        }

        internal static void Reset()
        {
            running = new List<Coroutine>();
        }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal float seconds;

        public WaitForSecondsRealtime(float time)
        {
            seconds = time;
        }
    }
}
