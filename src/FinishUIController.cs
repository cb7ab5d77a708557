/*
 * Animates the finish screen's UI. It slides three buttons into place with staggered timing and
 * can loop a hand tip gesture between two points. One DOTween sequence is kept for the hand tip,
 * and each show or hide kills it first, so only one loop runs at a time.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FinishUIController : MonoBehaviour
{
	public RectTransform btnHome;
	public RectTransform btnStore;
	public RectTransform btnMoregame;
	public RectTransform handTip;
	private Sequence m_HandTipQue;
	void Awake()
	{
	}

	#region DataRegion
	#endregion
	#region DisplayRegion

	#region PublicMethod

	public void HideHandTip()
	{
		m_HandTipQue.Kill();
		handTip.gameObject.SetActive(false);
	}

	public void ShowHandTip(Vector3 startPos, Vector3 endPos, float during)
	{
		// The old loop is stopped first, so a second call restarts the tip at the new positions
		// and does not stack tweens.
		m_HandTipQue.Kill();
		handTip.gameObject.SetActive(true);
		// Opacity is reset to full, because an earlier loop may have left the image faded out.
		handTip.GetComponentInChildren<Image>().color = Color.white;
		handTip.position = startPos;
		// Moving the tip to the last sibling makes it draw above the other children of its parent.
		handTip.transform.SetAsLastSibling();

		m_HandTipQue = DOTween.Sequence();
		m_HandTipQue.Append(handTip.GetComponentInChildren<Image>().DOFade(1f, 0.2f));
		m_HandTipQue.Append(handTip.DOMove(endPos, during).SetEase(Ease.OutSine));
		m_HandTipQue.Append(handTip.GetComponentInChildren<Image>().DOFade(0f, 0.2f));
		m_HandTipQue.AppendInterval(0.2f);
		// Each cycle is 0.2s fade in, the move, 0.2s fade out and a 0.2s pause, so during = 1
		// gives a 1.6s loop that repeats until killed.
		m_HandTipQue.SetLoops(-1, LoopType.Restart);
		m_HandTipQue.Play();
	}

	public IEnumerator ShowUI(float delay = 0f)
	{
		yield return new WaitForSeconds(delay);
		// With ShowUI(2f), as FinishPageManager calls it, the buttons start moving at 2.25s.
		yield return new WaitForSeconds(0.25f);
		AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
		btnStore.DOAnchorPosY(-60f, 0.2f).SetEase(Ease.OutBack);
		btnHome.DOAnchorPosY(-60f, 0.2f).SetDelay(0.1f).SetEase(Ease.OutBack);
		// The buttons start 0.1s apart and each takes 0.2s, so all three reach y = -60 within
		// 0.4s.
		btnMoregame.DOAnchorPosY(-60f, 0.2f).SetDelay(0.2f).SetEase(Ease.OutBack);
		AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.2f);
	}
	#endregion
	#endregion
}
