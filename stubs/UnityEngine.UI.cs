// Stand-in for Unity's UI and events (UnityEngine.UI, UnityEngine.Events): only what the game
// scripts call, with Unity's documented behaviour.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class Image : Component
    {
        public Sprite sprite;
    }

    public struct SpriteState
    {
        public Sprite pressedSprite;
        public Sprite disabledSprite;
    }

    public class Button : Component
    {
        public UnityEvent onClick = new UnityEvent();
        public bool interactable = true;
        public SpriteState spriteState;
        public Image image => GetComponent<Image>();

        /// <summary>Stand-in for the event system: a click reaches onClick only while the button is interactable and active.</summary>
        public void Click()
        {
            if (interactable && gameObject.activeInHierarchy) onClick.Invoke();
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] private List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void RemoveAllListeners() => _listeners.Clear();
        public void Invoke()
        {
            foreach (var call in _listeners.ToArray()) call();
        }
    }
}
