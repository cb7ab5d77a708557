using UnityEngine;
using UnityEngine.Events;

// A world sprite button: a tap on its Collider2D raises onClick.
public class SpriteTouch : MonoBehaviour
{
    public UnityEvent onClick = new UnityEvent();

    void OnMouseUpAsButton()
    {
        onClick.Invoke();
    }
}
