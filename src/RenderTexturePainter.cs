using UnityEngine;

// A paint canvas: canvasMat shows the canvas texture; dragging on the object's collider paints it.
public class RenderTexturePainter : MonoBehaviour
{
    public Material canvasMat;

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
    }
}
