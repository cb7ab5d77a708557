/*
 * Plays a narrated summary: ShowText fades NextBG and starts a coroutine that, for each entry of
 * displayStrings, plays a numbered voice clip and types the string over that clip's length. The
 * first step also shows TextBG and starts a typing sound, which is stopped after the last step
 * before OnFinished is raised. The loop runs only while OnFinished has a subscriber, and Skip ends
 * everything by stopping the coroutine and clearing that event.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;
using System;

public class SummaryDisplayUI : MonoBehaviour
{
    public string startSoundPath;
    public string soundPath;
	public string typeSoundPath;
    public string[] displayStrings;
    [HideInInspector]
    public Transform _maskImage;
    [HideInInspector]
    public Transform _textBGImage;
    [HideInInspector]
    public Image _nextBgImage;
    [HideInInspector]
    public Text _nextText;
    [HideInInspector]
    public RectTransform _nextDisplay;
    int soundIndex = 0;
    string _currentSoundName;
    
    public event Action OnFinished;

    /// <summary>
    /// Show and ShowText use these lookups, so they depend on Start having run and on children
    /// named Mask, TextBG, NextBG and TextBG/Display.
    /// </summary>
    void Start()
    {
        _maskImage = transform.Find("Mask");
        _textBGImage = transform.Find("TextBG");
        _nextBgImage = transform.Find("NextBG").GetComponent<Image>();
        _nextText = _textBGImage.GetComponentInChildren<Text>();
        _nextDisplay = _textBGImage.Find("Display").GetComponent<RectTransform>();
    }

    public void Skip()
    {
        StopAllCoroutines ();
        AudioManager.Instance.StopMusicByPath (typeSoundPath);
        AudioManager.Instance.StopSoundEffect (_currentSoundName);
        // With no subscriber left, a later StartText stops at its first check.
        OnFinished = null;
    }

    public void Show()
    {
        _maskImage.gameObject.SetActive(true);
    }

    public void OnShow()
    {
        AudioManager.Instance.PlaySoundEffect(startSoundPath, 1, 0);
    }

    public void ShowText()
    {
        _nextBgImage.DOFade(0, 0.5f);
        StartCoroutine(StartText());
    }

    IEnumerator StartText()
    {
		// soundIndex is never reset, so a second run resumes after the last string shown.
		while (soundIndex < displayStrings.Length)
		{
            // Clip names are 1-based: the first string plays soundPath followed by 1.
            _currentSoundName = soundPath + (soundIndex + 1);
			if (OnFinished == null)
				break;

            // The returned length paces the step: typing takes 0.2 s less than the clip and the
            // wait 0.8 s more.
            float time = AudioHelper.Instance.PlaySoundEffect(_currentSoundName);

            if (soundIndex == 0)
            {
                _textBGImage.gameObject.SetActive(true);
                AudioManager.Instance.PlayMusic(typeSoundPath, 1);
            }
			if (soundIndex >= 0)
			{
				_nextText.text = string.Empty;
				_nextText.DOText (displayStrings [soundIndex], time - 0.2f).SetEase (Ease.Linear);
				// Each step shifts Display a further 768 units left of where it is.
				_nextDisplay.DOAnchorPosX (-768, 0.7f).SetRelative ();
			}
            
			soundIndex++;
			yield return new WaitForSeconds(time + 0.8f);
		}

		AudioManager.Instance.StopMusicByPath (typeSoundPath);
		if (OnFinished != null)
			OnFinished();
    }

    IEnumerator DelayCall(float delay, System.Action callback)
    {
        yield return new WaitForSeconds(delay);
        callback();
    }
}
