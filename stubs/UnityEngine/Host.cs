// Stand-in for Unity: the host-facing side of the engine stand-in, used only by example/ and tests --
// project settings (tags, layers), assets and the Resources registry, scene loading, the frame loop,
// the device's input, and a reset that brings the process back to its starting state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    public static class Host
    {
        static Dictionary<string, Action> scenes = new Dictionary<string, Action>();

        // back to the state of a fresh process: engine, statics of the game and of the stand-ins
        public static void Reset(string persistentDataPath)
        {
            Engine.Reset();
            var types = typeof(Engine).Assembly.GetTypes();
            foreach (var t in types)
            {
                if (IsEngine(t)) Reinitialize(t);
            }
            Application.persistentDataPath = persistentDataPath;
            Application.dataPath = persistentDataPath;
            Application.productName = "Game";
            Screen.width = 720;
            Screen.height = 1280;
            foreach (var t in types)
            {
                if (!IsEngine(t)) Reinitialize(t);
            }
        }

        static bool IsEngine(Type t)
        {
            return t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
        }

        // statics back to default, then the type initializer runs again, as at a process start
        static void Reinitialize(Type t)
        {
            if (t.IsGenericTypeDefinition || t == typeof(Host)) return;
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
            foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
            }
            var cctor = t.TypeInitializer;
            if (cctor == null) return;
            var dm = new DynamicMethod("reinit_" + t.Name, null, Type.EmptyTypes, t.Module, true);
            var il = dm.GetILGenerator();
            il.Emit(OpCodes.Call, cctor);
            il.Emit(OpCodes.Ret);
            ((Action)dm.CreateDelegate(typeof(Action)))();
        }

        // project settings
        public static void DefineTags(params string[] tags)
        {
            foreach (var t in tags) TagManager.tags.Add(t);
        }

        public static void DefineLayer(int index, string name)
        {
            LayerMask.names[index] = name;
        }

        // objects created inside this scope are assets (prefabs): not in the scene, no messages
        public static IDisposable Assets()
        {
            return new Scope(true);
        }

        sealed class Scope : IDisposable
        {
            readonly bool before;

            public Scope(bool asset)
            {
                before = Engine.assetMode;
                Engine.assetMode = asset;
            }

            public void Dispose()
            {
                Engine.assetMode = before;
            }
        }

        public static void Register(string path, Object asset)
        {
            Serialize(asset);
            Resources.assets[path] = asset;
        }

        // what the editor's serialization gives objects built in code (no null strings or serializable classes)
        public static void Serialize(Object o)
        {
            var go = o as GameObject ?? (o is Component ? ((Component)o).gameObject : null);
            if (go == null)
            {
                Cloner.Normalize(o);
                return;
            }
            foreach (var c in go.GetComponentsInChildren<Component>(true)) Cloner.Normalize(c);
        }

        // builds a scene: objects get Awake/OnEnable (in creation order) once it is complete
        public static void LoadScene(Action build)
        {
            Engine.loading = true;
            try
            {
                build();
            }
            finally
            {
                foreach (var go in Engine.objects.ToArray())
                {
                    if (go.inScene && go.transform.parent == null) Serialize(go);
                }
                Engine.FinishLoading();
            }
        }

        public static void RegisterScene(string name, Action build)
        {
            scenes[name] = build;
        }

        public static void Frame()
        {
            Engine.Frame();
            if (Application.levelToLoad != null && Application.loading.allowSceneActivation) LoadLevel();
        }

        static void LoadLevel()
        {
            var name = Application.levelToLoad;
            Application.levelToLoad = null;
            Action build;
            if (!scenes.TryGetValue(name, out build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            foreach (var go in Engine.objects.ToArray())
            {
                if (go.inScene && go.transform.parent == null) Object.Destroy(go);
            }
            Engine.ProcessDestroys();
            LoadScene(build);
            // Unity sends the build index. Here it is the scene's place among the registered
            // names.
            int index = new List<string>(scenes.Keys).IndexOf(name);
            foreach (var go in Engine.objects.ToArray())
            {
                if (go.inScene && go.activeInHierarchy) Engine.SendMessage(go, "OnLevelWasLoaded", index);
            }
            Application.loading.isDone = true;
        }

        public static void Run(float seconds)
        {
            int frames = Mathf.RoundToInt(seconds / Time.FrameTime);
            for (int i = 0; i < frames && !Application.quitRequested; i++) Frame();
        }

        // the device
        public static void SetMouse(float x, float y, bool pressed)
        {
            Input.mouse = new Vector3(x, y, 0);
            Input.button = pressed;
        }

        // the device sends the app to the background (true) or brings it back (false)
        public static void ApplicationPause(bool paused)
        {
            foreach (var go in Engine.objects.ToArray())
            {
                if (!go.inScene || !go.activeInHierarchy) continue;
                Engine.SendMessage(go, "OnApplicationFocus", !paused);
                Engine.SendMessage(go, "OnApplicationPause", paused);
            }
        }

        // a tap on an object's collider: the messages Unity's input sends to it
        public static void Tap(GameObject go)
        {
            Engine.SendMessage(go, "OnMouseDown", null);
            Engine.SendMessage(go, "OnMouseUp", null);
            Engine.SendMessage(go, "OnMouseUpAsButton", null);
        }

        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed) Input.keys.Add(key); else Input.keys.Remove(key);
        }

        public static void SetInternet(bool reachable)
        {
            Application.internetReachability = reachable ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
        }

        // art: blank placeholders with the lengths and events the game expects
        public static AnimationClip Clip(string name, float length, bool loop, params AnimationEvent[] events)
        {
            return new AnimationClip { name = name, clipLength = length, loop = loop, clipEvents = events };
        }

        public static AnimationEvent Event(float time, string function)
        {
            return new AnimationEvent { time = time, functionName = function };
        }

        public static RuntimeAnimatorController Controller(params AnimationClip[] clips)
        {
            var c = new RuntimeAnimatorController();
            c.clips.AddRange(clips);
            return c;
        }

        public static AudioClip Sound(string name, float length)
        {
            return new AudioClip { name = name, clipLength = length };
        }

        // an inspector-wired listener: calls target.method (with the wired argument) when the event is invoked
        public static void Wire(UnityEvent ev, Component target, string method, object argument = null)
        {
            ev.persistent.Add(new PersistentCall { target = target, method = method, argument = argument });
        }

        public static bool QuitRequested
        {
            get { return Application.quitRequested; }
        }

        public static IList<string> OpenedUrls
        {
            get { return Application.openedUrls; }
        }

        public static string AnimatorClip(Animator a)
        {
            return a.CurrentClipName;
        }

        public static int QualityLevel
        {
            get { return QualitySettings.level; }
        }

        public static IEnumerable<GameObject> SceneObjects()
        {
            foreach (var go in Engine.objects.ToArray())
            {
                if (go.inScene && !go.destroyed) yield return go;
            }
        }
    }
}
