/*
 * Holds a level story as a queue of rows read from a CSV asset, each with a head icon index, a
 * voice path and a line of text, plus a parallel queue of speaking sides that subclasses fill.
 * StartStory reads the rows once and hooks Next to Skip. The subclass's StartDialogue plays the
 * front row with PlayStory, which removes that row, and each Next then plays the following row or
 * ends the story. Ending, by the last Next or by SkipAll, unhooks Next, hides the skip button and
 * raises OnStoryEnd once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// Base of the level stories: one row of the story data (head icon, voice, text) per dialogue step, Next goes on.
public class LevelStoryBase : MonoBehaviour
{
    public enum DD
    {
        LEFT,
        RIGHT
    }

    public Sprite[] headIcons;
    public BottomText bottomText;
    // rows "timeLine,path,text": head icon index, voice path "Vo/<animation>", line
    public TextAsset csv;

    protected List<SoundTimeLinePlayer.TimeLineData> _datas = new List<SoundTimeLinePlayer.TimeLineData>();
    /// <summary>
    /// Consumed from the front together with _datas, so subclasses must fill one entry per row.
    /// </summary>
    protected List<DD> _direction = new List<DD>();

    public event Action OnStoryEnd;

    private bool m_dataRead;
    private bool m_finished;

    // overridden by the stories
    protected virtual void Start()
    {
    }

    public virtual void StartStory()
    {
        if (!m_dataRead)
        {
            m_dataRead = true;
            ReadData();
        }
        // Removing the handler first keeps a repeated StartStory from hooking Skip twice.
        bottomText.OnNextClick -= Skip;
        bottomText.OnNextClick += Skip;
    }

    protected virtual void ReadData()
    {
        _datas = new List<SoundTimeLinePlayer.TimeLineData>();
        if (csv == null)
            return;
        List<List<string>> rows = CSV.Decode(csv.text);
        // Starts at 1 to skip the header row. Rows with fewer than three cells are dropped, and an
        // unparsable first cell leaves timeLine at 0, which selects head icon 0.
        for (int i = 1; i < rows.Count; i++)
        {
            List<string> d = rows[i];
            if (d.Count < 3)
                continue;
            var data = new SoundTimeLinePlayer.TimeLineData();
            float.TryParse(d[0], NumberStyles.Float, CultureInfo.InvariantCulture, out data.timeLine);
            data.filePath = d[1];
            data.text = d[2];
            _datas.Add(data);
        }
    }

    protected virtual IEnumerator StartDialogue()
    {
        yield break;
    }

    // plays the row's animation (the voice name) on the armature, then its voice and text
    public void PlayStory(Bone2D.Armature armature)
    {
        // Drops the first three characters of the voice path, so "Vo/hello" plays the animation
        // "hello".
        armature.PlayAnimation(_datas[0].filePath.Substring(3));
        if (headIcons != null && headIcons.Length > 0)
        {
            // The index is truncated and then clamped: with three icons, 1.7 picks icon 1 and 9
            // picks icon 2.
            Sprite head = headIcons[Mathf.Clamp((int)_datas[0].timeLine, 0, headIcons.Length - 1)];
            StartCoroutine(DelayCall(0.3f, () => { bottomText.headIcon.sprite = head; }));
        }
        AudioHelper.Instance.PlaySoundEffectWithText(_datas[0].filePath, _datas[0].text, _direction[0] == DD.RIGHT);
        MoveToNextAnim();
    }

    protected void MoveToNextAnim()
    {
        if (_datas.Count > 0)
            _datas.RemoveAt(0);
        if (_direction.Count > 0)
            _direction.RemoveAt(0);
    }

    protected IEnumerator DelayCall(float delay, Action callback)
    {
        yield return new WaitForSeconds(delay);
        if (callback != null)
            callback();
    }

    // Next button
    public virtual void Skip()
    {
        if (_datas.Count > 0)
            StartCoroutine(StartDialogue());
        else
            OnStoryFinish();
    }

    // skip button: ends the whole story
    public virtual void SkipAll()
    {
        StopAllCoroutines();
        bottomText.HideText();
        Messenger.DispatchEvent("EVENT_SKIP_TEXT");
        OnStoryFinish();
    }

    protected virtual void OnStoryFinish()
    {
        // Stops a second end, such as SkipAll followed by a Next, from raising OnStoryEnd twice.
        if (m_finished)
            return;
        m_finished = true;
        bottomText.OnNextClick -= Skip;
        GameObject skipBtn = GameObject.Find("SkipBtn");
        if (skipBtn != null)
            skipBtn.SetActive(false);
        if (OnStoryEnd != null)
            OnStoryEnd();
    }
}
