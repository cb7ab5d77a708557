/*
 * Lets a UI element follow the mouse while dragged, shrinking it to 70% while the pointer is held
 * and restoring full size on release.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DraggableObjectScene : MonoBehaviour, IDragHandler, IPointerDownHandler, IPointerUpHandler
{
    public void OnDrag(PointerEventData eventData)
    {
        // A zero pivot puts the element's bottom-left corner, not its centre, at the cursor
        // position set next.
        this.GetComponent<RectTransform>().pivot = Vector2.zero;
        this.transform.position = Input.mousePosition;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        transform.localScale = new Vector3(0.7f,0.7f,0.7f);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        transform.localScale = new Vector3(1f,1f,1f);
    }
}
