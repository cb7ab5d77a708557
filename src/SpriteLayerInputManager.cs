using UnityEngine;

// Clicks on world sprites: finds the collider under the pointer and sends OnClick(TouchEvent) to messageReceiver
public class SpriteLayerInputManager : MonoBehaviour
{
    public class TouchEvent
    {
        public GameObject pointerOnObject;
        public Vector2 worldPosition;
    }

    public GameObject messageReceiver;
    // the sprites looked at (default: this object's hierarchy)
    public Transform spriteLayer;

    void Update()
    {
        if (!Input.GetMouseButtonDown(0) || Camera.main == null || BlockLayer.isShown) return;

        Vector3 world = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        var point = new Vector2(world.x, world.y);
        var root = spriteLayer != null ? spriteLayer : transform;
        Collider2D hit = null;
        foreach (var c in root.GetComponentsInChildren<Collider2D>())
        {
            // the last one drawn wins
            if (c.enabled && c.OverlapPoint(point)) hit = c;
        }
        if (hit == null || messageReceiver == null) return;

        messageReceiver.SendMessage("OnClick", new TouchEvent { pointerOnObject = hit.gameObject, worldPosition = point });
    }
}
