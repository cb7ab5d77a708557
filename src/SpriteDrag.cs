using UnityEngine;

// Drags a world sprite (with a Collider2D) with the mouse.
public class SpriteDrag : MonoBehaviour
{
    private Vector3 m_offset;

    void OnMouseDown()
    {
        m_offset = transform.position - MouseWorld();
    }

    void OnMouseDrag()
    {
        Vector3 p = MouseWorld() + m_offset;
        p.z = transform.position.z;
        transform.position = p;
    }

    private static Vector3 MouseWorld()
    {
        Camera cam = Camera.main;
        return cam != null ? cam.ScreenToWorldPoint(Input.mousePosition) : Input.mousePosition;
    }
}
