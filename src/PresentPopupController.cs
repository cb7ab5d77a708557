/*
 * Runs a one-time reward popup. On start it collects the entries in datas that UnlockManager still
 * reports as locked. With none left it closes, with one to five it grants one directly, and with
 * six or more it fills a six-slot wheel from a shuffled pick. In wheel mode SetupReward chooses
 * the prize slot and saves it as unlocked right away, so OnClickSpin only plays a spin that lands
 * on that slot. Both reward paths end in ShowRewardAnimation, then invoke OnComplete and, if
 * autoMap is set, request MapPage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PresentPopupController : BasePopUp
{
    /// <summary>
    /// One reward entry: id is the key checked and saved through UnlockManager, and img names a PNG
    /// under Reward/ in StreamingAssets.
    /// </summary>
    [Serializable]
    public class Data
    {
        public string lv;
        public string id;
        public string img;
    }

    [Space]
    public Image bg;

    [Space] public Image btnSpin;
    [Space] public Image spinContent;
    public Transform content;
    public AnimationCurve spineCurveEase;
    [Space] public ParticleSystem[] particles;
    public Transform finishMask;
    public Transform lightImage;
    public Image rewardDirect;

    [Header("数据")] public TextAsset csv;
    public Data[] datas;
    public Action OnComplete;

    /// <summary>
    /// In wheel mode this is the winning slot (0 to 5), and in direct mode it is an index into
    /// _datas.
    /// </summary>
    private int _rewardIndex;
    public bool autoMap = true;

    /// <summary>
    /// Set once every entry is unlocked, including when the last locked one is granted directly.
    /// </summary>
    public static bool AllPresentGot = false;

    private List<Data> _datas = new List<Data>();

    protected override void OnStart()
    {
        base.OnStart();
        SetupReward();
    }

    protected override void OnShow()
    {
        base.OnShow();
    }

    /// <summary>
    /// Hides every slot image, and content's own Image if it has one, until each sprite arrives
    /// from the loader.
    /// </summary>
    private void Awake()
    {
        foreach (var img in content.GetComponentsInChildren<Image>())
        {
            img.color = Color.clear;
        }
    }

    private void SetupReward()
    {
        foreach (var data in datas)
        {
            bool unlocked = UnlockManager.instance.GetIDUnlockStatus(data.id);
            if (!unlocked)
            {
                _datas.Add(data);
            }
        }

        Debug.Log("Count: " + _datas.Count);

        List<int> indexes = new List<int>();
        for (int j = 0; j < _datas.Count; j++)
        {
            indexes.Add(j);
        }

        // Drawing indexes without replacement leaves datao as a random permutation of
        // 0.._datas.Count-1, so its first six entries pick six distinct rewards.
        List<int> datao = new List<int>();

        while (indexes.Count != 0)
        {
            int x = UnityEngine.Random.Range(0, indexes.Count);
            datao.Add(indexes[x]);
            indexes.RemoveAt(x);
        }

        if (_datas.Count == 0)
        {
            AllPresentGot = true;
            OnClickClose();
            return;
        }

        // Fewer than six locked rewards cannot fill the wheel, so one is granted without spinning.
        if (_datas.Count < 6 && _datas.Count > 0)
        {
            StartCoroutine(ShowRewardDirect(_datas));
            return;
        }

        // Child i of content is wheel slot i and gets the i-th shuffled reward; it turns white
        // only once its sprite has loaded.
        for (int i = 0; i < 6; i++)
        {
            var dat = _datas[datao[i]];

            var url = "Reward/" + dat.img + ".png";
            Image img = content.GetChild(i).GetComponent<Image>();
            img.color = Color.clear;
            StartCoroutine(SpriteLoader.LoadTexture(SpriteLoader.ResourceType.StreamingAssets, url,
                (spr) =>
                {
                    img.sprite = spr;
                    img.color = Color.white;
                }));
        }

        // The prize is fixed and saved here, before any spin, so closing the popup early still
        // leaves it unlocked.
        _rewardIndex = UnityEngine.Random.Range(0, 6);
        UnlockManager.instance.SaveById(_datas[datao[_rewardIndex]].id);
    }

    /// <summary>
    /// Grants one random locked reward with no wheel: it saves the reward, shows its sprite in
    /// rewardDirect, and after 2.5 seconds completes and requests the map.
    /// </summary>
    private IEnumerator ShowRewardDirect(List<Data> datas)
    {
        if (_datas.Count == 1)
        {
            AllPresentGot = true;
        }

        ShowRewardAnimation();
        _rewardIndex = UnityEngine.Random.Range(0, datas.Count);
        var data = _datas[_rewardIndex];
        UnlockManager.instance.SaveById(data.id);
        var url = "Reward/" + data.img + ".png";
        Debug.Log($"ShowRewardDirect: url: {url}");
        rewardDirect.gameObject.SetActive(true);
        StartCoroutine(SpriteLoader.LoadTexture(SpriteLoader.ResourceType.StreamingAssets, url,
            (spr) => { rewardDirect.sprite = spr; }));
        yield return new WaitForSeconds(2.5f);
        OnComplete?.Invoke();

        if (autoMap) Loading.Create("MapPage", 0.5f);
    }

    public void OnClickSpin()
    {
        if (enabled)
        {
            // Blocks further clicks so the spin cannot be restarted mid-turn; the button stays
            // unclickable for the rest of the popup.
            btnSpin.raycastTarget = false;
            DOTween.Kill(btnSpin.gameObject);
            PlayParticles(true);
            // This is a relative clockwise turn: 2160 degrees is six full turns, plus 60 degrees
            // per slot because six slots share 360. For _rewardIndex 2 the wheel turns -2280
            // degrees and ends 120 degrees clockwise of where it started.
            spinContent.transform.DORotate(new Vector3(0, 0, -2160 - _rewardIndex * 60), 6f)
                .SetRelative()
                .SetEase(spineCurveEase)
                .OnComplete(() => { StartCoroutine(OnSpinComplete()); });

            AudioManager.Instance.PlaySoundEffect("UI/spin_wheel", 1f, 1f);
        }
    }

    /// <summary>
    /// Pulses the winning slot to 1.2x and back over one second, then plays the reward animation;
    /// the six-second wait covers both before completing.
    /// </summary>
    private IEnumerator OnSpinComplete()
    {
        var child = content.GetChild(_rewardIndex);
        var baseScale = Vector3.one;
        float during = 1f;
        float changeScale = 0.2f;
        var seq = DOTween.Sequence();

        seq.Append(child.DOScale(baseScale * (1 + changeScale), during / 2));
        seq.Append(child.DOScale(new Vector3(baseScale.x, baseScale.y, 1f), during / 2));
        seq.Play().OnComplete(ShowRewardAnimation);

        yield return new WaitForSeconds(6f);
        OnComplete?.Invoke();
        if (autoMap) Loading.Create("MapPage", 1f);
    }

    /// <summary>
    /// Reparents the winning slot under finishMask so it leaves the spinning content. It then flies
    /// to lightImage, spins once and pulses endlessly between its scale and 1.5x.
    /// </summary>
    private void ShowRewardAnimation()
    {
        AudioManager.Instance.PlaySoundEffect("UI/reward");
        var reward = content.GetChild(_rewardIndex);
        finishMask.gameObject.SetActive(true);

        reward.SetParent(finishMask);
        reward.DOMove(lightImage.position, 0.7f);
        reward.DORotate(new Vector3(0, 0, 360), 0.5f).SetRelative();
        reward.DOScale(Vector3.one * 1.5f, 1f).SetLoops(-1, LoopType.Yoyo);
    }

    private void PlayParticles(bool play)
    {
        if (play)
        {
            foreach (var particle in particles)
            {
                particle.Play();
            }
        }
        else
        {
            foreach (var particle in particles)
            {
                particle.Stop();
            }
        }
    }

    /// <summary>
    /// SetupReward also calls this when there is nothing left to give.
    /// </summary>
    public void OnClickClose()
    {
        OnComplete?.Invoke();
        if (autoMap) Loading.Create("MapPage", 0f);
    }
}
