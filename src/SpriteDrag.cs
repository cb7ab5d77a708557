using UnityEngine;

// Drags a world sprite (with a Collider2D) with the mouse.
public class SpriteDrag : MonoBehaviour
{
    private Vector3 m_offset;

    void OnMouseDown()
    {
        m_offset = transform.position - UGUIDrag.PointerWorld(Input.mousePosition);
    }

    void OnMouseDrag()
    {
        Vector3 p = UGUIDrag.PointerWorld(Input.mousePosition) + m_offset;
        p.z = transform.position.z;
        transform.position = p;
    }
}
