/*
 * Lets the player pull an object downward with the mouse, moving two sprite masks along with it,
 * and fires onComplete once the object drops below a target local height.
 */
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;

public class LegDrag : MonoBehaviour
{
    public Transform scaleTransform;
    public SpriteMask alanWeiba;
    public SpriteMask kimWerba;
    public float targetPosY;

    /// <summary>
    /// 404 means no grab offset has been captured yet; the first drag frame replaces it.
    /// </summary>
    float offset = OFFSET_INIT;
    const float OFFSET_INIT = 404f;

    public UnityEvent onComplete;

    private void OnMouseDown()
    {
        // Before the first drag, a mouse press does nothing. Later presses recapture the gap
        // between object and pointer so the object doesn't jump.
        if(offset == OFFSET_INIT)
        {
            return;
        }
        offset = transform.position.y - Camera.main.ScreenToWorldPoint(Input.mousePosition).y;
    }

    private void OnMouseDrag()
    {
        if (offset == OFFSET_INIT)
        {
            offset = transform.position.y - Camera.main.ScreenToWorldPoint(Input.mousePosition).y;
        }
        float currentOffset = Camera.main.ScreenToWorldPoint(Input.mousePosition).y + offset - transform.position.y;

        // A positive value means the pointer is above its grab point, so upward pulls are ignored.
        if (currentOffset > 0)
        {
            return;
        }

        // The object moves by currentOffset times scaleTransform's x scale, while the masks move
        // by the raw amount. With scale 0.5, a pointer drop of 0.2 moves the object 0.1.
        transform.position = new Vector3(transform.position.x, transform.position.y + currentOffset * scaleTransform.localScale.x, transform.position.z);

        alanWeiba.maskSize = new Rect(alanWeiba.maskSize.x, alanWeiba.maskSize.y + currentOffset, alanWeiba.maskSize.width, alanWeiba.maskSize.height);
        kimWerba.maskSize = new Rect(kimWerba.maskSize.x, kimWerba.maskSize.y + currentOffset, kimWerba.maskSize.width, kimWerba.maskSize.height);
        // After onComplete runs, the masks and this object are destroyed, so it fires once.
        if(transform.localPosition.y < targetPosY)
        {
            onComplete.Invoke();
            Destroy(alanWeiba.gameObject);
            Destroy(kimWerba.gameObject);
            Destroy(gameObject);
        }
    }
}
