// Stand-in for DOTween Pro's DOTweenAnimation component: the animation set up in the editor is missing, so DOPlay gives a short scale pulse.
using UnityEngine;

namespace DG.Tweening
{
    public class DOTweenAnimation : MonoBehaviour
    {
        public void DOPlay()
        {
            transform.DOKill(true);
            transform.DOScale(transform.localScale * 1.1f, 0.3f).SetLoops(2, LoopType.Yoyo);
        }
    }
}
