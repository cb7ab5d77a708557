/*
 * Runs the story page. Once loading is removed, it stops the background music, shows the summary
 * UI and brings in a skip button five seconds later. Both the summary's OnFinished event and the
 * skip button lead to Skip, which stops coroutines, destroys the AudioHelper object and loads
 * "MapPage". It also has helpers to start a page's voice timeline and to swap a RawImage texture
 * for one loaded from streaming assets.
 */
using System;
using DG.Tweening;
using Spine.Unity;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;

public class StoryPageManager : GamePageManager
{
    [Space]
    public Transform gameView;

    public Text txtInfo;

    public RawImage txtTop;

    public Image btnSkip;

    [Space]
    public TextAsset[] storyCsv;

    public BottomText bottomText;

    private bool _isVideoStart = false;

    public SummaryDisplayUI summaryUI;

    protected override void Init()
    {
        // The skip button starts at zero scale, so it stays hidden until ShowSkip scales it in.
        btnSkip.transform.localScale = Vector3.zero;
    }

    protected override void PreLoadComplete()
    {
        base.PreLoadComplete();
    }

    protected override void OnLoadingRemoved()
    {
        AudioManager.Instance.StopBgMusic();
        StartCoroutine(StartPrev());
    }

    IEnumerator StartPrev()
    {
        yield return new WaitForEndOfFrame();
        summaryUI.Show();
        // The handler is added after Show is called, so the summary finishing leads straight to
        // Skip and the scene change.
        summaryUI.OnFinished += () =>
        {
            Skip();
        };
        yield return new WaitForSeconds(5);
        ShowSkip();
    }

    IEnumerator StartVideo()
    {
        Handheld.PlayFullScreenMovie("StoryPage/prev.mp4", Camera.main.backgroundColor, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.None);
        yield return new WaitForEndOfFrame();
        Debug.Log("1===V=== Video Finished!");
        yield return new WaitForSeconds(47);
        Debug.Log("2===V=== Video Finished!");
    }

    private void Update()
    {
    }

    private void ShowSkip()
    {
        btnSkip.gameObject.SetActive(true);
        btnSkip.DOKill();
        // Clicks are blocked during the pop-in tween. They are turned back on only when the scale
        // animation completes.
        btnSkip.raycastTarget = false;
        btnSkip.transform.localScale = Vector3.zero;
        btnSkip.transform.DOScale(1, .5F).SetEase(Ease.OutBack).OnComplete(() =>
            {
                btnSkip.raycastTarget = true;
            });
    }


    void HideSkipAndText()
    {
        btnSkip.DOKill();
        btnSkip.transform.localScale = Vector3.zero;
        btnSkip.gameObject.SetActive(false);
        txtTop.gameObject.SetActive(false);

    }

    public void OnClickSkip()
    {
        // Turning off raycasts stops repeated clicks during the 0.6 s before Skip runs.
        btnSkip.raycastTarget = false;
        summaryUI.Skip();

        // Invoke finds the method by its name string, so renaming Skip breaks this call without a
        // compile error.
        Invoke("Skip",.6F);
    }

    void Skip()
    {
        StopAllCoroutines();
        Destroy(AudioHelper.Instance.gameObject);
        Loading.Create("MapPage",0);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    void OnDisable()
    {
        
    }

    private void StartPageVoice(int page)
    {
        Messenger.DispatchEvent("EVENT_HIDE_TIMELINE_TEXT");
        // The page number is 1-based: page 1 uses storyCsv[0].
        SoundTimeLinePlayer.Instance.PlayTimeLine(storyCsv[page - 1]);
    }

    protected IEnumerator LoadSpriteAndReplace(string url, RawImage sr, Action<Texture2D> callBack = null)
    {
        WWW www = new WWW(ResManager.streamingAssetPath + url);

        yield return www;

        if (www.isDone)
        {
            // The old texture is destroyed only when the download succeeded, so a failed load
            // keeps the current image.
            if (sr != null && sr.texture != null && string.IsNullOrEmpty(www.error))
            {
                DestroyImmediate(sr.texture);
            }

            if (www.error == null || www.error.Length == 0)
            {
                Texture2D t = www.textureNonReadable;
                t.wrapMode = TextureWrapMode.Clamp;
                sr.texture = t;
                t.name = url;

                if (callBack != null)
                    callBack(t);
            }
            else
            {
                // On failure, the callback receives null so callers can tell a failed load apart.
                if (callBack != null)
                    callBack(null);
            }
        }

        www.Dispose();
    }
}
