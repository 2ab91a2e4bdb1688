// Plain stand-in for Unity's UI package (UnityEngine.UI), written from what the game's scripts call.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color = new Color(1, 1, 1, 1);
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;

        // The object's own image is the target graphic (Unity's editor sets it when the component is added).
        public Image image { get { return GetComponent<Image>(); } }
    }

    public class Button : Selectable { }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }

        [NonSerialized] public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleGroup m_Group;

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                // There is no allowSwitchOff check: Unity keeps the last toggle on in a group that
                // disallows switching off, but here every toggle can end up off.
                if (m_IsOn && m_Group != null && m_Group.isActiveAndEnabled && isActiveAndEnabled) m_Group.NotifyToggleOn(this);
                onValueChanged.Invoke(m_IsOn);
            }
        }

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                m_Group = value;
                if (value != null && m_IsOn && isActiveAndEnabled) value.NotifyToggleOn(this);
            }
        }
    }

    // The group's toggles are the enabled toggles on active objects whose group is this one.
    public class ToggleGroup : MonoBehaviour
    {
        Toggle[] Toggles() { return Array.FindAll(FindObjectsOfType<Toggle>(), t => t.group == this && t.isActiveAndEnabled); }

        public void NotifyToggleOn(Toggle toggle)
        {
            foreach (var t in Toggles())
                if (t != toggle) t.isOn = false;
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        [NonSerialized] public SliderEvent onValueChanged = new SliderEvent();
        public float minValue = 0;
        public float maxValue = 1;
        [SerializeField] float m_Value;

        public float value
        {
            get { return m_Value; }
            set
            {
                var v = Mathf.Clamp(value, minValue, maxValue);
                if (m_Value == v) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class InputField : Selectable
    {
        public string text = "";
    }

    /// <summary>
    /// Empty, like GridLayoutGroup: children are not arranged, unlike in Unity.
    /// </summary>
    public class VerticalLayoutGroup : MonoBehaviour { }

    public class GridLayoutGroup : MonoBehaviour { }

    public class CanvasScaler : MonoBehaviour
    {
        public Vector2 referenceResolution = new Vector2(800, 600);
    }

    public class RectMask2D : MonoBehaviour { }
}
