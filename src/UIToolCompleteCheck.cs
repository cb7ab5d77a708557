/*
 * A tap raises onClick only while clickTool and touchEnable are set, the tool is not yet complete
 * and UGUIDrag does not ignore the pointer. SetTouchEnable also toggles dragging on a
 * CollisionTriggerTool on the same object. OnComplete shows the mark and sets the complete state,
 * and nothing here clears it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// A tool icon of a level's bar: a tap opens its sub-game; OnComplete marks it done.
public class UIToolCompleteCheck : MonoBehaviour, IPointerClickHandler
{
    public bool clickTool = true;
    public bool touchEnable = true;
    public GameObject completeMark;
    public UnityEvent onClick = new UnityEvent();

    public bool Complete { get; private set; }

    internal bool CanClick
    {
        get { return clickTool && touchEnable && !Complete; }
    }

    void Start()
    {
        RefreshLook();
    }

    public void SetTouchEnable(bool enable = true)
    {
        touchEnable = enable;
        CollisionTriggerTool ctt = GetComponent<CollisionTriggerTool>();
        if (ctt != null) ctt.SetDragEnable(enable);
        RefreshLook();
    }

    // receiver of SendMessage("OnComplete")
    public void OnComplete()
    {
        Complete = true;
        if (completeMark != null) completeMark.SetActive(true);
        RefreshLook();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (CanClick && !UGUIDrag.IgnoresPointer(this)) onClick.Invoke();
    }

    // greyed while it can't be used
    private void RefreshLook()
    {
        Graphic g = GetComponent<Graphic>();
        // Completion overrides the grey tint, so a finished tool stays white even with touch
        // disabled; the 0.6 grey keeps full alpha.
        if (g != null) g.color = touchEnable || Complete ? Color.white : new Color(0.6f, 0.6f, 0.6f, 1f);
    }
}
