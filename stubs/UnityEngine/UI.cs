// Stand-in for UnityEngine.UI: graphics (Image, RawImage, Text), Button, Toggle / ToggleGroup and ScrollRect.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        float m_FillAmount = 1f;

        public Sprite sprite { get; set; }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
        // Canvas and sprite both at 100 pixels per unit: the sprite's size in pixels, 0 without a sprite.
        public float preferredWidth => sprite != null ? sprite.rect.width : 0f;

        public void SetNativeSize() { if (sprite != null) rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height); }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class Text : Graphic
    {
        string m_Text = "";

        public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public int fontSize { get; set; } = 14;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;

        // What the event system checks before a click counts.
        internal bool Clickable => m_on && interactable;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData) { if (Clickable) onClick.Invoke(); }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        ToggleGroup m_Group;
        bool m_IsOn;

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                if (m_Group != null) m_Group.Unregister(this);
                m_Group = value;
                if (value != null && m_on) value.Register(this);
            }
        }

        // Setting it raises onValueChanged only when the value changes. In an active group: turning on turns the
        // others off; the last one on stays on unless the group turns them all off.
        public bool isOn { get { return m_IsOn; } set { Set(value, false); } }

        internal void Set(bool value, bool allOff)
        {
            if (m_IsOn == value) return;
            bool grouped = m_Group != null && m_Group.m_on && m_on;
            if (grouped && !value && !allOff && !m_Group.AnyOnBut(this)) return;
            m_IsOn = value;
            if (grouped && value) m_Group.NotifyOn(this);
            onValueChanged.Invoke(m_IsOn);
        }

        public void OnPointerClick(PointerEventData eventData) { if (Clickable) isOn = !isOn; }

        void OnEnable() { if (m_Group != null) m_Group.Register(this); }
        void OnDisable() { if (m_Group != null) m_Group.Unregister(this); }
    }

    public class ToggleGroup : MonoBehaviour
    {
        List<Toggle> m_Toggles = new List<Toggle>();

        // Registered toggles that still point at this group (a copy made by Instantiate re-registers its own).
        List<Toggle> Members => m_Toggles.FindAll(x => x && x.group == this);
        // A toggle joining on turns the others off.
        internal void Register(Toggle t) { if (!m_Toggles.Contains(t)) m_Toggles.Add(t); if (t.isOn) NotifyOn(t); }
        internal void Unregister(Toggle t) => m_Toggles.Remove(t);
        internal bool AnyOnBut(Toggle t) => Members.Exists(x => x != t && x.isOn);
        internal void NotifyOn(Toggle on) { foreach (var t in Members) if (t != on) t.Set(false, true); }

        public void SetAllTogglesOff() => NotifyOn(null);
    }

    // Scroll positions only (no content layout): 0 = left / bottom, 1 = right / top; a fresh one shows the top left.
    public class ScrollRect : MonoBehaviour
    {
        float m_Horizontal, m_Vertical = 1f;

        public float horizontalNormalizedPosition { get { return m_Horizontal; } set { m_Horizontal = Mathf.Clamp01(value); } }
        public float verticalNormalizedPosition { get { return m_Vertical; } set { m_Vertical = Mathf.Clamp01(value); } }
        public Vector2 normalizedPosition
        {
            get { return new Vector2(m_Horizontal, m_Vertical); }
            set { horizontalNormalizedPosition = value.x; verticalNormalizedPosition = value.y; }
        }
    }
}
