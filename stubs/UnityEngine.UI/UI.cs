// Plain stand-in for Unity's UI package (UnityEngine.UI), written from what the game's scripts call.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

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
        public Graphic targetGraphic;

        // Without a target graphic, the object's own graphic stands in (Unity's editor sets it when the component is added).
        public Image image
        {
            get { return (targetGraphic != null ? targetGraphic : GetComponent<Graphic>()) as Image; }
            set { targetGraphic = value; }
        }

        protected bool Clickable() { return isActiveAndEnabled && interactable; }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        [NonSerialized] public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (Clickable()) onClick.Invoke();
        }
    }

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
                if (m_Group != null && m_Group.isActiveAndEnabled && isActiveAndEnabled)
                {
                    // In a group that may not be switched off, the last toggle on stays on.
                    if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                    {
                        m_IsOn = true;
                        m_Group.NotifyToggleOn(this);
                    }
                }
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

        public void OnPointerClick(PointerEventData eventData)
        {
            if (Clickable()) isOn = !isOn;
        }
    }

    // The group's toggles are the enabled toggles on active objects whose group is this one.
    public class ToggleGroup : MonoBehaviour
    {
        public bool allowSwitchOff;

        Toggle[] Toggles() { return Array.FindAll(FindObjectsOfType<Toggle>(), t => t.group == this && t.isActiveAndEnabled); }

        public bool AnyTogglesOn() { return Array.Exists(Toggles(), t => t.isOn); }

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

    public class VerticalLayoutGroup : MonoBehaviour { }

    public class GridLayoutGroup : MonoBehaviour { }

    public class CanvasScaler : MonoBehaviour
    {
        public Vector2 referenceResolution = new Vector2(800, 600);
    }

    public class RectMask2D : MonoBehaviour { }
}
