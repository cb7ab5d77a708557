/*
 * Shows a story background with a text overlay while a sound plays, then closes itself after
 * soundTime seconds. ShowStoyBoard creates the popup and sets the URLs and sound. Start adds both
 * URLs to the preload list before the base start runs, and OnStart assigns whichever textures were
 * loaded.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class StoryBoardPopup : BasePopUp
{
    public RawImage bg;
    public RawImage txtInfo;
    [HideInInspector]
    public string bgUrl;
    [HideInInspector]
    public string txtInfoUrl;
    [HideInInspector]
    public string sound;
    [HideInInspector]
    public float soundTime;

    /// <summary>
    /// This is not an iterator itself, so its body runs at once when Unity calls Start. The fields
    /// ShowStoyBoard sets right after Show are therefore already in place, and the returned base
    /// enumerator does the rest.
    /// </summary>
    protected override IEnumerator Start()
    {
        var listp = new List<BasePageManager.Asset>(preLoadTextures);
        BasePageManager.Asset temp;
        temp = new BasePageManager.Asset();
        temp.path = bgUrl;
        temp.type = BasePageManager.AssetType.Texture2D;
        listp.Add(temp);
        temp = new BasePageManager.Asset();
        temp.path = txtInfoUrl;
        temp.type = BasePageManager.AssetType.Texture2D;
        listp.Add(temp);
        preLoadTextures = listp.ToArray();
        return base.Start();
    }

    protected override void OnStart()
    {
        if (loadedTexture2D.ContainsKey(bgUrl))
        {
            bg.texture = loadedTexture2D[bgUrl];
        }
        else
        {
            // The background falls back to loading from StreamingAssets if it was not preloaded;
            // the text overlay has no such fallback.
            StartCoroutine(
                SpriteLoader.LoadTexture(SpriteLoader.ResourceType.StreamingAssets, bgUrl, (Texture2D tex) => { bg.texture = tex; }));
        }
        if (loadedTexture2D.ContainsKey(txtInfoUrl))
        {
            txtInfo.texture = loadedTexture2D[txtInfoUrl];
        }

        base.OnStart();
    }

    protected override void OnShow()
    {
        base.OnShow();
        AudioManager.Instance.PlayMusic(sound, 1f, false, false);
        // Closes automatically after soundTime seconds.
        Invoke("Close", soundTime);
    }

    public static StoryBoardPopup ShowStoyBoard(string bgurl, string txtInfoUrl, string sounds, float soundTime)
    {
        StoryBoardPopup storyBoard = StoryBoardPopup.Show<StoryBoardPopup>("StoryBoardPopup");
        storyBoard.bgUrl = bgurl;
        storyBoard.txtInfoUrl = txtInfoUrl;
        storyBoard.sound = sounds;
        storyBoard.soundTime = soundTime;
        return storyBoard;
    }

    public override void Close()
    {
        // Cancels the pending timed Close so that a manual close does not run it a second time.
        CancelInvoke("Close");
        base.Close();
        AudioManager.Instance.StopMusicByPath(sound);
    }
}
