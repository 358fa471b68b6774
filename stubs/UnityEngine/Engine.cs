// Stand-in for Unity (UnityEngine): the engine core behind the object model -- the scene registry,
// lifecycle messages (Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy),
// SendMessage, deferred destruction and the frame loop that the host drives (see UnityStandIn.Host).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static bool assetMode;
        internal static bool loading;
        internal static List<Exception> exceptions = new List<Exception>();

        static List<Object> pendingDestroy = new List<Object>();
        static List<KeyValuePair<float, Object>> delayedDestroy = new List<KeyValuePair<float, Object>>();
        static bool anyDestroyed;

        internal static void RegisterObject(GameObject go)
        {
            go.inScene = !assetMode;
            objects.Add(go);
        }

        static bool Live(GameObject go)
        {
            return go.inScene && !loading && !go.destroyed;
        }

        // the scene's engine components, so that each frame visits only these
        internal static List<Animator> animators = new List<Animator>();
        internal static List<AudioSource> audioSources = new List<AudioSource>();
        internal static List<Renderer> renderers = new List<Renderer>();
        internal static List<Collider> colliders = new List<Collider>();
        internal static List<Rigidbody> bodies = new List<Rigidbody>();

        internal static void Track(Component c)
        {
            if (!c.gameObject.inScene) return;
            if (c is Animator) animators.Add((Animator)c);
            else if (c is AudioSource) audioSources.Add((AudioSource)c);
            else if (c is Renderer) renderers.Add((Renderer)c);
            else if (c is Collider) colliders.Add((Collider)c);
            else if (c is Rigidbody) bodies.Add((Rigidbody)c);
        }

        internal static void OnComponentAdded(Component c)
        {
            Track(c);
            var mb = c as MonoBehaviour;
            if (mb == null || !Live(c.gameObject) || !c.gameObject.activeInHierarchy) return;
            Wake(mb);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                mb.messages = Messages.For(mb.GetType());
                behaviours.Add(mb);
                Invoke(mb, mb.messages.Awake);
            }
            if (mb.m_Enabled && !mb.onEnableCalled && !mb.destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.onEnableCalled = true;
                Invoke(mb, mb.messages.OnEnable);
            }
        }

        static void Sleep(MonoBehaviour mb)
        {
            if (mb.onEnableCalled)
            {
                mb.onEnableCalled = false;
                Invoke(mb, mb.messages.OnDisable);
            }
        }

        internal static void OnActiveChanged(GameObject go, bool was, bool now)
        {
            if (was == now || !go.inScene || loading) return;
            if (now) Activate(go); else Deactivate(go);
        }

        static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb != null && !mb.destroyed) Wake(mb);
            }
            foreach (var child in go.transform.children.ToArray())
            {
                if (child.gameObject.m_ActiveSelf) Activate(child.gameObject);
            }
        }

        static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb != null && mb.awoken)
                {
                    Sleep(mb);
                    Coroutines.StopAll(mb);
                }
            }
            foreach (var child in go.transform.children.ToArray())
            {
                if (child.gameObject.m_ActiveSelf) Deactivate(child.gameObject);
            }
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            var mb = b as MonoBehaviour;
            if (mb == null || !mb.awoken || !Live(b.gameObject) || !b.gameObject.activeInHierarchy) return;
            if (mb.m_Enabled) Wake(mb); else Sleep(mb);
        }

        // end of the scene load: Awake and OnEnable in creation order for everything active
        internal static void FinishLoading()
        {
            loading = false;
            foreach (var go in objects.ToArray())
            {
                if (!go.inScene || go.destroyed || !go.activeInHierarchy) continue;
                foreach (var c in go.components.ToArray())
                {
                    var mb = c as MonoBehaviour;
                    if (mb != null && !mb.destroyed && go.activeInHierarchy) Wake(mb);
                }
            }
        }

        internal static void Invoke(MonoBehaviour mb, MethodInfo m)
        {
            if (m == null) return;
            try
            {
                var r = m.Invoke(mb, null);
                var routine = r as System.Collections.IEnumerator;
                if (routine != null) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException ?? e);
            }
        }

        internal static void Report(Exception e)
        {
            exceptions.Add(e);
            Console.Error.WriteLine("Exception: " + e);
        }

        internal static bool Call(Component c, string method, object arg)
        {
            var m = Messages.Find(c.GetType(), method, arg != null);
            if (m == null) return false;
            var ps = m.GetParameters();
            try
            {
                m.Invoke(c, ps.Length == 0 ? null : new object[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException ?? e);
            }
            return true;
        }

        // an inspector-wired call: the method with one parameter gets the wired argument (or its default)
        internal static void CallPersistent(Component c, string method, object arg)
        {
            var m = Messages.Find(c.GetType(), method, true);
            if (m == null)
            {
                Debug.LogError("Missing method " + method + " on " + c.GetType().Name);
                return;
            }
            var ps = m.GetParameters();
            if (ps.Length == 1 && arg == null && ps[0].HasDefaultValue) arg = ps[0].DefaultValue;
            try
            {
                m.Invoke(c, ps.Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException ?? e);
            }
        }

        internal static bool SendMessage(GameObject go, string method, object arg)
        {
            bool received = false;
            foreach (var c in go.components.ToArray())
            {
                if (c is MonoBehaviour && !c.destroyed && Call(c, method, arg)) received = true;
            }
            return received;
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (t > 0)
                delayedDestroy.Add(new KeyValuePair<float, Object>(Time.time + t, obj));
            else if (!pendingDestroy.Contains(obj))
                pendingDestroy.Add(obj);
        }

        internal static void ProcessDestroys()
        {
            for (int i = delayedDestroy.Count - 1; i >= 0; i--)
            {
                if (delayedDestroy[i].Key <= Time.time)
                {
                    pendingDestroy.Add(delayedDestroy[i].Value);
                    delayedDestroy.RemoveAt(i);
                }
            }
            while (pendingDestroy.Count > 0)
            {
                var list = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (var o in list) DestroyNow(o);
            }
            if (anyDestroyed)
            {
                anyDestroyed = false;
                objects.RemoveAll(g => g.destroyed);
                behaviours.RemoveAll(b => b.destroyed);
                animators.RemoveAll(c => c.destroyed);
                audioSources.RemoveAll(c => c.destroyed);
                renderers.RemoveAll(c => c.destroyed);
                colliders.RemoveAll(c => c.destroyed);
                bodies.RemoveAll(c => c.destroyed);
            }
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            var go = obj as GameObject;
            if (go != null)
            {
                if (go.inScene && go.activeInHierarchy) Deactivate(go);
                MarkDestroyed(go);
                var p = go.transform.parentTransform;
                if (p != null) p.children.Remove(go.transform);
                go.transform.parentTransform = null;
                return;
            }
            var c = obj as Component;
            if (c != null)
            {
                if (c is Transform)
                {
                    Debug.LogError("Destroying the transform component is not allowed.");
                    return;
                }
                var mb = c as MonoBehaviour;
                if (mb != null && mb.awoken)
                {
                    Sleep(mb);
                    Coroutines.StopAll(mb);
                    Invoke(mb, mb.messages.OnDestroy);
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                anyDestroyed = true;
                return;
            }
            obj.destroyed = true;
        }

        static void MarkDestroyed(GameObject go)
        {
            foreach (var child in go.transform.children.ToArray())
            {
                MarkDestroyed(child.gameObject);
            }
            foreach (var c in go.components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb != null && mb.awoken)
                {
                    Coroutines.StopAll(mb);
                    Invoke(mb, mb.messages.OnDestroy);
                }
                c.destroyed = true;
            }
            go.destroyed = true;
            anyDestroyed = true;
        }

        static void StartPending()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (var mb in behaviours.ToArray())
                {
                    if (!mb.started && !mb.destroyed && mb.m_Enabled && mb.gameObject.activeInHierarchy)
                    {
                        mb.started = true;
                        any = true;
                        Invoke(mb, mb.messages.Start);
                    }
                }
            }
        }

        static void Each(Func<Messages.Set, MethodInfo> pick)
        {
            foreach (var mb in behaviours.ToArray())
            {
                var m = pick(mb.messages);
                if (m != null && mb.started && !mb.destroyed && mb.m_Enabled && mb.gameObject.activeInHierarchy)
                {
                    Invoke(mb, m);
                }
            }
        }

        // one frame of the player loop
        internal static void Frame()
        {
            Time.BeginFrame();
            StartPending();
            while (Time.NextFixedStep())
            {
                Each(s => s.FixedUpdate);
                Physics.Step();
                Coroutines.Resume(Coroutines.Phase.Fixed);
                StartPending();
            }
            Input.BeginFrame();
            StartPending();
            Each(s => s.Update);
            Coroutines.Resume(Coroutines.Phase.Update);
            Animator.UpdateAll();
            AudioSource.UpdateAll();
            Each(s => s.LateUpdate);
            ProcessDestroys();
            Renderer.UpdateVisibility();
            Coroutines.Resume(Coroutines.Phase.EndOfFrame);
            ProcessDestroys();
            Input.EndFrame();
        }

        internal static void Reset()
        {
            foreach (var go in objects.ToArray())
            {
                if (!go.destroyed && go.transform.parentTransform == null) MarkDestroyed(go);
            }
            objects = new List<GameObject>();
            behaviours = new List<MonoBehaviour>();
            pendingDestroy = new List<Object>();
            delayedDestroy = new List<KeyValuePair<float, Object>>();
            exceptions = new List<Exception>();
            assetMode = false;
            loading = false;
        }
    }

    // finds Unity messages by name at any access level, on the type or its bases (most derived first)
    internal static class Messages
    {
        internal class Set
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy;
        }

        static Dictionary<Type, Set> sets = new Dictionary<Type, Set>();
        static Dictionary<KeyValuePair<Type, string>, MethodInfo> found = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        internal static Set For(Type t)
        {
            Set s;
            if (!sets.TryGetValue(t, out s))
            {
                s = new Set
                {
                    Awake = Lifecycle(t, "Awake"),
                    OnEnable = Lifecycle(t, "OnEnable"),
                    Start = Lifecycle(t, "Start"),
                    Update = Lifecycle(t, "Update"),
                    LateUpdate = Lifecycle(t, "LateUpdate"),
                    FixedUpdate = Lifecycle(t, "FixedUpdate"),
                    OnDisable = Lifecycle(t, "OnDisable"),
                    OnDestroy = Lifecycle(t, "OnDestroy"),
                };
                sets[t] = s;
            }
            return s;
        }

        static MethodInfo Lifecycle(Type t, string name)
        {
            return Find(t, name, false);
        }

        // withArgument: a one-parameter method is taken first, else a parameterless one
        internal static MethodInfo Find(Type t, string name, bool withArgument)
        {
            var key = new KeyValuePair<Type, string>(t, name + (withArgument ? "/1" : "/0"));
            MethodInfo m;
            if (found.TryGetValue(key, out m)) return m;
            m = Search(t, name, withArgument ? 1 : 0) ?? (withArgument ? Search(t, name, 0) : null);
            found[key] = m;
            return m;
        }

        static MethodInfo Search(Type t, string name, int parameters)
        {
            for (var type = t; type != null && type != typeof(MonoBehaviour) && type != typeof(object); type = type.BaseType)
            {
                foreach (var mi in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (mi.Name == name && mi.GetParameters().Length == parameters && !mi.IsGenericMethod)
                    {
                        return mi;
                    }
                }
            }
            return null;
        }
    }

    internal static class TagManager
    {
        /// <summary>
        /// Only "Untagged" is defined from the start in this stub, so any other tag counts as
        /// undefined unless it is added to this set. This differs from Unity, whose built-in tags
        /// such as "Player", "MainCamera", "Respawn", "Finish", "EditorOnly" and "GameController"
        /// are always defined.
        /// </summary>
        internal static HashSet<string> tags = new HashSet<string> { "Untagged" };

        internal static bool IsDefined(string tag)
        {
            return tag != null && tags.Contains(tag);
        }
    }
}
