/*
 * Slides the map page's home, sound and store buttons down into place with rope-swing sounds. It
 * also binds the sound toggle to a saved audio preference, where a checked toggle means muted.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;

public class MapUIController : MonoBehaviour
{
    public Toggle btnSound;
    public RectTransform btnHome;
    public RectTransform btnMoregame;
    public RectTransform btnStore;

    public void Init()
    {

    }

    public IEnumerator ShowUI()
    {
        yield return new WaitForSeconds(0.1f);

        btnHome.DOAnchorPosY(-60, 0.2f).SetEase(Ease.OutBack);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1);

        (btnSound.transform as RectTransform).DOAnchorPosY(-60, 0.2f).SetEase(Ease.OutBack).SetDelay(0.2f);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.2f);
        
        btnStore.DOAnchorPosY(-60, 0.2f).SetEase(Ease.OutBack);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.4f);

        int audio = PlayerPrefs.GetInt("audio", 1);
        // isOn is set before the listener is added, so restoring the saved state does not run
        // OnAudioChange; a stored 0 shows as checked.
        btnSound.GetComponent<Toggle>().isOn = (audio == 0);
        btnSound.GetComponent<Toggle>().onValueChanged.AddListener(OnAudioChange);
    }

    void OnAudioChange(bool flag)
    {
        AudioManager.Instance.PlaySoundEffect("UI/button_common", 1);
        btnSound.GetComponent<Toggle>().isOn = flag;
        // A true flag stores 0 and mutes the listener; false stores 1 and restores full volume.
        PlayerPrefs.SetInt("audio", flag ? 0 : 1);
        AudioListener.volume = (flag ? 0 : 1);
        PlayerPrefs.Save();       
    }
}
