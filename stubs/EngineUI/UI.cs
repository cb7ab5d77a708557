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
        Color m_Color = Color.white;
        bool m_RaycastTarget = true;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public RectTransform rectTransform => transform as RectTransform;

        public virtual void SetNativeSize() { }

        internal void SetSize(float w, float h) { var rt = rectTransform; if (rt != null) rt.sizeDelta = new Vector2(w, h); }
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable = true;
    }

    public class Image : MaskableGraphic
    {
        Sprite m_Sprite;
        float m_FillAmount = 1f;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
        // Canvas and sprite both at 100 pixels per unit: the sprite's size in pixels, 0 without a sprite.
        public float preferredWidth => m_Sprite != null ? m_Sprite.rect.width : 0f;
        public float preferredHeight => m_Sprite != null ? m_Sprite.rect.height : 0f;

        public override void SetNativeSize() { if (m_Sprite != null) SetSize(m_Sprite.rect.width, m_Sprite.rect.height); }
    }

    public class RawImage : MaskableGraphic
    {
        Texture m_Texture;

        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }

        public override void SetNativeSize() { if (m_Texture != null) SetSize(m_Texture.width, m_Texture.height); }
    }

    public class Text : MaskableGraphic
    {
        string m_Text = "";
        int m_FontSize = 14;

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
    }

    public class Selectable : MonoBehaviour
    {
        bool m_Interactable = true;

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public virtual bool IsInteractable() => m_Interactable;

        // What the event system checks before a click counts.
        internal bool Clickable(PointerEventData e) =>
            isActiveAndEnabled && IsInteractable() && (e == null || e.button == PointerEventData.InputButton.Left);
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        public virtual void OnPointerClick(PointerEventData eventData) { if (Clickable(eventData)) m_OnClick.Invoke(); }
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
                if (value != null && isActiveAndEnabled) { value.Register(this); if (m_IsOn) value.NotifyOn(this, true); }
            }
        }

        // Setting it raises onValueChanged only when the value changes. In an active group: turning on turns the
        // others off; the last one on stays on unless the group allows all off.
        public bool isOn { get { return m_IsOn; } set { Set(value, true); } }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            bool grouped = m_Group != null && m_Group.isActiveAndEnabled && isActiveAndEnabled;
            if (grouped && !value && !m_Group.allowSwitchOff && !m_Group.AnyOnBut(this)) return;
            m_IsOn = value;
            if (grouped && value) m_Group.NotifyOn(this, notify);
            if (notify) onValueChanged.Invoke(m_IsOn);
        }

        public virtual void OnPointerClick(PointerEventData eventData) { if (Clickable(eventData)) isOn = !isOn; }

        void OnEnable() { if (m_Group != null) { m_Group.Register(this); if (m_IsOn) m_Group.NotifyOn(this, true); } }
        void OnDisable() { if (m_Group != null) m_Group.Unregister(this); }
    }

    public class ToggleGroup : MonoBehaviour
    {
        public bool allowSwitchOff;
        List<Toggle> m_Toggles = new List<Toggle>();

        // Registered toggles that still point at this group (a copy made by Instantiate re-registers its own).
        List<Toggle> Members => m_Toggles.FindAll(x => x && x.group == this);
        internal void Register(Toggle t) { if (!m_Toggles.Contains(t)) m_Toggles.Add(t); }
        internal void Unregister(Toggle t) => m_Toggles.Remove(t);
        internal bool AnyOnBut(Toggle t) => Members.Exists(x => x != t && x.isOn);
        internal void NotifyOn(Toggle on, bool notify)
        {
            foreach (var t in Members)
                if (t != on) { if (notify) t.isOn = false; else t.SetIsOnWithoutNotify(false); }
        }

        public bool AnyTogglesOn() => Members.Exists(x => x.isOn);
        public IEnumerable<Toggle> ActiveToggles() => Members.FindAll(x => x.isOn);

        public void SetAllTogglesOff(bool sendCallback = true)
        {
            bool keep = allowSwitchOff;
            allowSwitchOff = true;
            try { NotifyOn(null, sendCallback); }
            finally { allowSwitchOff = keep; }
        }
    }

    // Scroll positions only (no content layout): 0 = left / bottom, 1 = right / top; a fresh one shows the top left.
    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
        public bool horizontal = true, vertical = true;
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
