// Stand-in for Unity's UI (UnityEngine.UI) and its events (UnityEngine.Events); no layout engine.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : Component
    {
        public Color color = Color.white;
        internal float alpha = 1;

        public RectTransform rectTransform => (RectTransform)transform;

        // Set at once: a text faded to nothing is not shown.
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            // This stub ignores duration and ignoreTimeScale, unlike Unity, which fades the alpha
            // over the given duration.
            this.alpha = alpha;
        }
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Button : Component
    {
        public bool interactable = true;
        public UnityEvent onClick = new UnityEvent();
    }

    public class InputField : Component
    {
        private string value = "";
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();

        // A new value calls onValueChanged.
        public string text
        {
            get => value;
            set
            {
                if (this.value != value)
                {
                    this.value = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }

    public class ScrollRect : Component
    {
        /// <summary>
        /// In this stub, setting this plain field scrolls nothing, unlike Unity, where setting it
        /// moves the content.
        /// </summary>
        public float verticalNormalizedPosition;
    }

    public class VerticalLayoutGroup : Component
    {
        public RectOffset padding = new RectOffset();
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void Invoke()
        {
            listeners.ForEach(l => l());
        }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            listeners.ForEach(l => l(arg0));
        }
    }
}
