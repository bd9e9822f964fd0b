// Stand-in for the Unity engine's UI and event types, not the engine: fields the scripts read and
// write, and events the host wires taps to.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private readonly List<Action> Listeners = new List<Action>();

        public void AddListener(Action listener)
        {
            Listeners.Add(listener);
        }

        public void Invoke()
        {
            foreach (var listener in Listeners.ToArray())
            {
                listener();
            }
        }
    }

    public class UnityEvent<T>
    {
        private readonly List<Action<T>> Listeners = new List<Action<T>>();

        public void AddListener(Action<T> listener)
        {
            Listeners.Add(listener);
        }

        public void Invoke(T value)
        {
            foreach (var listener in Listeners.ToArray())
            {
                listener(value);
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float fillAmount { get; set; } = 1f;
        public Sprite sprite { get; set; }
    }

    public class Text : Behaviour
    {
        public string text { get; set; } = string.Empty;
    }

    public class InputField : Behaviour
    {
        public string text { get; set; } = string.Empty;
    }

    public class Button : Behaviour
    {
        public bool interactable { get; set; } = true;
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    /// <summary>
    /// Setting a new value raises onValueChanged, as the engine does.
    /// </summary>
    public class Slider : Behaviour
    {
        private float current;

        public UnityEvent<float> onValueChanged { get; } = new UnityEvent<float>();

        public float value
        {
            get { return current; }
            set
            {
                if (current == value)
                {
                    return;
                }
                current = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class GraphicRaycaster : Behaviour
    {
    }
}

namespace UnityEngine.Assertions.Must
{
    /// <summary>
    /// Countdown imports this namespace and calls nothing in it.
    /// </summary>
    public static class MustExtensions
    {
    }
}
