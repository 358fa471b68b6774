// Stand-in for Unity (UnityEngine.UI, UnityEngine.Events): Text, Image, RawImage, Button, Toggle,
// InputField keep their values; UnityEvent calls its runtime listeners and the persistent calls that
// the inspector (the host) wired, remapped like Unity when the object is instantiated.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    // a listener wired in the inspector: target, method and its one optional argument
    internal class PersistentCall
    {
        public Object target;
        public string method;
        public object argument;
    }

    public class UnityEvent : IEngineCloneable
    {
        [NonSerialized] List<UnityAction> listeners = new List<UnityAction>();
        internal List<PersistentCall> persistent = new List<PersistentCall>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void Invoke()
        {
            foreach (var p in persistent.ToArray())
            {
                var c = p.target as Component;
                if (c) Engine.CallPersistent(c, p.method, p.argument);
            }
            foreach (var l in listeners.ToArray())
            {
                l();
            }
        }

        object IEngineCloneable.CloneWith(Dictionary<Object, Object> map)
        {
            var copy = (UnityEvent)Activator.CreateInstance(GetType());
            foreach (var p in persistent)
            {
                copy.persistent.Add(new PersistentCall { target = Cloner.Map(p.target, map), method = p.method, argument = p.argument });
            }
            return copy;
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
        public Font font;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
        public Rect uvRect = new Rect(0, 0, 1, 1);
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;

        public Image image
        {
            get { return GetComponent<Image>(); }
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public bool isOn;
    }

    public class InputField : Selectable
    {
        public string text = "";
    }
}
