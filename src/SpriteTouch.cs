using UnityEngine;
using UnityEngine.Events;

// A world sprite button: a tap on its Collider2D raises onClick while it is enabled.
public class SpriteTouch : MonoBehaviour
{
    public UnityEvent onClick = new UnityEvent();

    void OnMouseUpAsButton()
    {
        if (enabled) onClick.Invoke();
    }
}
