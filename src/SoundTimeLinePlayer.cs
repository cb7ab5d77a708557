/*
 * Plays timed voice lines from a CSV: each data row becomes a TimeLineData entry, a
 * TimeLineScheduler queues the entries, and the singleton's Update ticks every active scheduler
 * each frame. A scheduler plays each entry's clip once its accumulated time passes that entry's
 * time, and sends the entry's text out as an event. Skip requests are stored as a flag and handled
 * on the next Update, where the first scheduler is stopped.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

public class SoundTimeLinePlayer : MonoBehaviour
{
    [Serializable]
    public class TimeLineData
    {
        public float timeLine;
        public string filePath;
        public string text;
        public string loop;
    }

    static SoundTimeLinePlayer m_instance;

    private bool _needSkip;

    public static SoundTimeLinePlayer Instance
    {
        get
        {
            // Calling AddComponent runs Awake at once, so m_instance is already set when the new
            // component is returned.
            if (m_instance == null)
            {
                var go = new GameObject();
                return go.AddComponent<SoundTimeLinePlayer>();
            }
            return m_instance;
        }
    }

    void Awake()
    {
        m_instance = this;   
        this.name = "[SoundTimeLinePlayer]";
    }

    private List<TimeLineScheduler> _schedulers = new List<TimeLineScheduler>();
    private List<TimeLineScheduler> tempList = new List<TimeLineScheduler>();

    public void PlayTimeLine(TextAsset csvText)
    {
        StartVoiceTimeLine(ReadVoiceData(csvText.ToString()));
    }

    public void Skip()
    {
        _needSkip = true;
    }

    /// <summary>
    /// Row 0 of the decoded CSV is treated as a header and skipped, so the result has one entry
    /// fewer than the row count. Columns are read as time, file path and text, in that order.
    /// </summary>
    public TimeLineData[] ReadVoiceData(string csvString)
    {
        var datas = CSV.Decode(csvString);

        var result = new TimeLineData[datas.Count - 1];

        for (int i = 1; i < datas.Count; i++)
        {
            List<string> d = datas[i];
            var data = new TimeLineData();
            // The time is parsed with the invariant culture, so "1.5" reads as 1.5 seconds on any
            // locale.
            data.timeLine = float.Parse(d[0], CultureInfo.InvariantCulture);
            data.filePath = d[1];
            data.text = d[2];

            result[i - 1] = data;
        }

        return result;
    }


    void StartVoiceTimeLine(TimeLineData[] datas)
    {
        var scheduler = new TimeLineScheduler(datas);
        _schedulers.Add(scheduler);
        Debug.Log("_schedulers: " + _schedulers.Count);

        foreach (var timeLineData in datas)
        {
        }
    }

    void Update()
    {
        float delta = 0;

        // Only the first scheduler is skipped. The time it had left is added as extra delta to
        // every scheduler's tick for this frame.
        if (_needSkip && _schedulers.Count > 0)
        {
            delta = _schedulers[0].Skip();
            _needSkip = false;
        }

        foreach (var scheduler in _schedulers)
        {
            bool isFinish = scheduler.Tick(delta);
            if(isFinish)
                tempList.Add(scheduler);
        }

        // Finished schedulers are removed after the loop, because changing _schedulers inside its
        // own foreach would throw.
        foreach (var scheduler in tempList)
        {
            _schedulers.Remove(scheduler);
            Debug.Log("_schedulers.Remove (scheduler);");
        }

        tempList.Clear();
    }



    /// <summary>
    /// Holds its own clock, fed by frame time, and plays the queued entries one by one.
    /// </summary>
    public class TimeLineScheduler
    {
        protected float timeTick;
        protected TimeLineData[] datas;
        private Queue<TimeLineData> _timeLineQueue = new Queue<TimeLineData>();
        private TimeLineData _nowData;

        private bool _isSkip;

        public TimeLineScheduler(TimeLineData[] datas)
        {
            foreach (var data in datas)
            {
                _timeLineQueue.Enqueue(data);
            }
        }

        /// <summary>
        /// Returns false while an entry is waiting or was just played. It returns true once the
        /// queue is empty and no entry is current, or after Skip.
        /// </summary>
        public bool Tick( float delta = 0 )
        {
            if(_isSkip)
                return true;

            timeTick += Time.deltaTime + delta;
            if (_nowData == null && _timeLineQueue.Count > 0)
            {
                _nowData = _timeLineQueue.Dequeue();
                Debug.Log("time line: " + _nowData.timeLine + " " + _nowData.filePath);
            }

            if (_nowData != null)
            {
                // An entry fires only after the clock passes its time by more than 0.1 s. For
                // example, an entry at 2.0 fires on the first tick where timeTick exceeds 2.1.
                if (timeTick - _nowData.timeLine > 0.1f)
                {
                    var clip = Resources.Load<AudioClip>(_nowData.filePath);

                    float length = 0;

                    if (clip)
                    {
                        AudioManager.Instance.PlaySoundEffect(clip, 1, 0);
                        length = clip.length;
                    }
                    else
                    {
                        Debug.LogError("can not find sound with path: " + _nowData.filePath);
                    }

                    // The text is shown for 0.2 s less than the clip. If the clip is missing, its
                    // length stays 0 and the duration is -0.2.
                    if (_nowData.text != string.Empty)
                        Messenger.DispatchEvent<string,float>("EVENT_SHOW_TIMELINE_TEXT", _nowData.text, length - 0.2F);

                    _nowData = null;
                }

                return false;
            }

            return true;
        }

        public float Skip()
        {
            _isSkip = true;
            // Returns the time left until the pending entry is due. It returns 0 when no entry is
            // waiting.
            float value = _nowData != null ? _nowData.timeLine - timeTick : 0;

            Debug.Log("Skip: " + value.ToString());

            return value;
        }
    }
}
