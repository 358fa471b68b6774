// Stand-in for Unity (UnityEngine.UI, UnityEngine.Events): Text, Image, RawImage, Button, Toggle,
// InputField keep their values; UnityEvent calls its runtime listeners and the persistent calls that
// the inspector (the host) wired, remapped like Unity when the object is instantiated.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent : IEngineCloneable
    {
        [NonSerialized] List<UnityAction> listeners = new List<UnityAction>();
        internal List<KeyValuePair<Object, string>> persistent = new List<KeyValuePair<Object, string>>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void Invoke()
        {
            foreach (var p in persistent.ToArray())
            {
                var c = p.Key as Component;
                if (c) Engine.Call(c, p.Value, null);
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
                copy.persistent.Add(new KeyValuePair<Object, string>(Cloner.Map(p.Key, map), p.Value));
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
