// Stand-in for UnityEngine.EventSystems: the pointer event data and the handler interfaces the event system calls.
namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public Vector2 position, delta, pressPosition;
        public InputButton button;
        public int pointerId;
        public int clickCount;
        public bool dragging;

        public PointerEventData() { }
        public PointerEventData(object eventSystem) { }
    }

    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
}
