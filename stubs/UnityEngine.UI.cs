// Stand-in for UnityEngine's UI (Button, Image, Slider, Toggle) and UnityEngine.Events (UnityEvent, UnityAction):
// plain components holding their values, no drawing, no event system.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    /// <summary>
    /// A list of listeners called in the order they were added. Scene-set (persistent) listeners
    /// are added by the host with AddListener.
    /// </summary>
    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            _listeners.Add(call);
        }

        public void Invoke()
        {
            foreach (UnityAction call in _listeners.ToArray())
            {
                call();
            }
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private ButtonClickedEvent _onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => _onClick;
            set => _onClick = value;
        }
    }

    public class Image : MonoBehaviour
    {
        [SerializeField] private Sprite _sprite;
        [SerializeField] private Color _color = new Color(1f, 1f, 1f, 1f);

        public Sprite sprite
        {
            get => _sprite;
            set => _sprite = value;
        }

        public Color color
        {
            get => _color;
            set => _color = value;
        }
    }

    /// <summary>
    /// The value is kept inside [minValue, maxValue] (0 to 1 unless set).
    /// </summary>
    public class Slider : MonoBehaviour
    {
        [SerializeField] private float _minValue;
        [SerializeField] private float _maxValue = 1f;
        [SerializeField] private float _value;

        public float minValue
        {
            get => _minValue;
            set
            {
                _minValue = value;
                this.value = _value;
            }
        }

        public float maxValue
        {
            get => _maxValue;
            set
            {
                _maxValue = value;
                this.value = _value;
            }
        }

        public float value
        {
            get => _value;
            set => _value = Mathf.Clamp(value, _minValue, _maxValue);
        }
    }

    public class Toggle : MonoBehaviour
    {
        [SerializeField] private bool _isOn;

        public bool isOn
        {
            get => _isOn;
            set => _isOn = value;
        }
    }
}
