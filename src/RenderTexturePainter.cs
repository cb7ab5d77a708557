using UnityEngine;

// A paint canvas: canvasMat shows the canvas texture; dragging on the object's collider paints it.
public class RenderTexturePainter : MonoBehaviour
{
    public Material canvasMat;
    // brush colour, and brush radius in canvas pixels
    public Color brushColor = new Color(1f, 0f, 0f, 1f);
    public int brushSize = 12;

    public bool isInited { get; private set; }
    public bool isPainted { get; private set; }

    void Start()
    {
        if (!isInited) Init();
    }

    public void Init()
    {
        // an own copy, so the texture can be handed to another canvas and outlive this one
        canvasMat = canvasMat != null ? new Material(canvasMat) : new Material(Shader.Find("Sprites/Default"));
        if (canvasMat.mainTexture == null) canvasMat.mainTexture = new Texture2D(512, 512);
        Renderer r = GetComponent<Renderer>();
        if (r != null) r.material = canvasMat;
        isInited = true;
    }

    void OnMouseDrag()
    {
        if (!isInited) Init();
        isPainted = true;
        Paint(UGUIDrag.PointerWorld(Input.mousePosition));
    }

    // a round dab at a world point, the collider's area mapped onto the canvas texture
    private void Paint(Vector3 world)
    {
        BoxCollider2D box = GetComponent<BoxCollider2D>();
        if (box == null) return;
        Texture2D tex = (Texture2D)canvasMat.mainTexture;
        Vector3 scale = transform.lossyScale;
        int cx = (int)(((world.x - transform.position.x) / (box.size.x * scale.x) + 0.5f) * tex.width);
        int cy = (int)(((world.y - transform.position.y) / (box.size.y * scale.y) + 0.5f) * tex.height);
        for (int x = Mathf.Max(cx - brushSize, 0); x <= Mathf.Min(cx + brushSize, tex.width - 1); x++)
        {
            for (int y = Mathf.Max(cy - brushSize, 0); y <= Mathf.Min(cy + brushSize, tex.height - 1); y++)
            {
                if ((x - cx) * (x - cx) + (y - cy) * (y - cy) <= brushSize * brushSize)
                    tex.SetPixel(x, y, brushColor);
            }
        }
        tex.Apply();
    }
}
