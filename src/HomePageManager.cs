/*
 * Runs the home screen: Init hides and disables the play button, and once the loading overlay is
 * removed ShowAnim plays the intro sounds and Spine animation, shows the logo armature, reveals
 * the secondary buttons, then scales in the play button and makes it clickable. LoadAssetx
 * coroutines, started per asset by preload, fill the base class's cached/loaded texture and sprite
 * dictionaries and count finished assets in loadIndex. Click handlers start the story page, reset
 * progress, show the rate-us popup or open a privacy page, and Update asks for confirmation before
 * quitting on Escape.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.IO;
using DG.Tweening;

public class HomePageManager : GamePageManager {

    [Space]
    public RawImage btnPrivacy;
    [Space]
    public RawImage btnRateUs;
    [Space]
    public RawImage btnPlay;
    [Space]
    public RawImage btnStore;
    [Space]
    public RawImage btnReset;
    [Space]
    public RawImage btnMore;


    public SpriteRenderer bg;

    public string iosPrivacyUrl;
    public string androidPrivacyUrl;
    public GameObject logo, cryAudio;

    Texture m_logoTex;

    Texture m_cacheStartpageTex;
    private bool loaded;
    /// <summary>
    /// Count of LoadAssetx runs that have finished, whether they loaded an asset or skipped one
    /// already stored; displayTextures is called when it reaches preLoadTextures.Length.
    /// </summary>
    int loadIndex;

    public Spine.Unity.SkeletonAnimation anim;

    private void Awake () {
    }


    protected override void Init () {
        // Scale zero plus a disabled Button keeps the play button invisible and unclickable until
        // ShowAnim tweens it in and re-enables it.
        btnPlay.transform.localScale = Vector3.zero;
        btnPlay.GetComponent<Button> ().enabled = false;
    }

    /// <summary>
    /// Shifts rather than sets the position, e.g. anchoredPosition (10, 5) with offset (0, -20)
    /// becomes (10, -15).
    /// </summary>
    public void SetAnchorPosOffset (RectTransform rt, Vector2 offset) {
        Vector2 anchorPos = rt.anchoredPosition;
        anchorPos += offset;
        rt.anchoredPosition = anchorPos;
    }

    public void displayTextures () {
    }

    protected override void PreLoadComplete () {
        base.PreLoadComplete ();
        displayTextures ();
    }

    /// <summary>
    /// One coroutine per asset runs concurrently; with no assets PreLoadComplete is called at once,
    /// since no coroutine would ever reach the completion check.
    /// </summary>
    void preload () {
        if (preLoadTextures != null && preLoadTextures.Length > 0) {
            foreach (Asset asset in preLoadTextures) {
                StartCoroutine (LoadAssetx (asset));
            }
        } else {
            PreLoadComplete ();
        }
    }

    /// <summary>
    /// The asset's cache flag chooses the store: cachedTexture2D/cachedSprite when set,
    /// loadedTexture2D/loadedSprite otherwise. A path already present in the chosen store is not
    /// loaded again, but still counts toward loadIndex.
    /// </summary>
    IEnumerator LoadAssetx (Asset asset) {
        if (asset.folder == AssetPath.Resources) {
            switch (asset.type) {
                case AssetType.Texture2D:
                    if (asset.cache) {
                        if (!cachedTexture2D.ContainsKey (asset.path)) {
                            ResourceRequest rr = Resources.LoadAsync<Texture2D> (asset.path);
                            yield return rr;
                            if (rr.isDone) {
                                cachedTexture2D[asset.path] = rr.asset as Texture2D;
                            }
                        }
                    } else {
                        if (!loadedTexture2D.ContainsKey (asset.path)) {
                            ResourceRequest rr = Resources.LoadAsync<Texture2D> (asset.path);
                            yield return rr;
                            if (rr.isDone) {
                                loadedTexture2D[asset.path] = rr.asset as Texture2D;
                            }
                        }
                    }
                    break;
                case AssetType.Sprite:
                    if (asset.cache) {
                        if (!cachedSprite.ContainsKey (asset.path)) {
                            ResourceRequest rr = Resources.LoadAsync<Sprite> (asset.path);
                            yield return rr;
                            if (rr.isDone) {
                                cachedSprite[asset.path] = rr.asset as Sprite;
                            }
                        }
                    } else {
                        if (!loadedSprite.ContainsKey (asset.path)) {
                            ResourceRequest rr = Resources.LoadAsync<Sprite> (asset.path);
                            yield return rr;
                            if (rr.isDone) {
                                loadedSprite[asset.path] = rr.asset as Sprite;
                            }
                        }
                    }
                    break;
                // A sprite sheet: each sprite is stored under path + "/" + its name, e.g. path
                // "UI/icons" with sprites "a" and "b" gives keys "UI/icons/a" and "UI/icons/b",
                // and the first sprite's texture goes into the texture store under the plain path,
                // which also serves as the already-loaded test.
                case AssetType.Sprites:
                    if (asset.cache) {
                        if (!cachedTexture2D.ContainsKey (asset.path)) {
                            Sprite[] sprites = Resources.LoadAll<Sprite> (asset.path);
                            for (int index = 0; index < sprites.Length; index++) {
                                cachedSprite[asset.path + "/" + sprites[index].name] = sprites[index];
                            }

                            cachedTexture2D[asset.path] = sprites[0].texture;
                        }
                    } else {
                        if (!loadedTexture2D.ContainsKey (asset.path)) {
                            Sprite[] sprites = Resources.LoadAll<Sprite> (asset.path);
                            for (int index = 0; index < sprites.Length; index++) {
                                loadedSprite[asset.path + "/" + sprites[index].name] = sprites[index];
                            }

                            loadedTexture2D[asset.path] = sprites[0].texture;
                        }
                    }
                    break;
            }
            loadIndex++;
        }
        else {
            // Only Texture2D and Sprite types are checked for an existing entry; any other type
            // leaves check true and is fetched.
            bool check = true;
            if (asset.cache) {
                if (asset.type == AssetType.Texture2D) {
                    if (cachedTexture2D.ContainsKey (asset.path)) {
                        check = false;
                    }
                }
                else if (asset.type == AssetType.Sprite) {
                    if (cachedSprite.ContainsKey (asset.path)) {
                        check = false;
                    }
                }
            } else {
                if (asset.type == AssetType.Texture2D) {
                    if (loadedTexture2D.ContainsKey (asset.path)) {
                        check = false;
                    }
                }
                else if (asset.type == AssetType.Sprite) {
                    if (loadedSprite.ContainsKey (asset.path)) {
                        check = false;
                    }
                }
            }
            if (check) {
                // Reads from the streaming assets location, so asset.path here is relative to
                // ResManager.streamingAssetPath rather than a Resources path.
                WWW www = new WWW (ResManager.streamingAssetPath + asset.path);
                yield return www;
                // A null or empty error string is treated as success; on failure the error is
                // printed and nothing is stored.
                if (www.error == null || www.error.Length == 0) {
                    switch (asset.type) {
                        case AssetType.Texture2D:
                        case AssetType.Sprite:
                            Texture2D tex = null;
                            // readable selects the CPU-readable texture copy, otherwise the
                            // non-readable one is used.
                            if (asset.readable) {
                                tex = www.texture;
                            }
                            else {
                                tex = www.textureNonReadable;
                            }
                            // warpMode 0 gives Clamp, any other value gives Repeat.
                            tex.wrapMode = asset.warpMode == 0 ? TextureWrapMode.Clamp : TextureWrapMode.Repeat;
                            tex.filterMode = FilterMode.Bilinear;
                            if (asset.cache) {
                                cachedTexture2D[asset.path] = tex;
                            }
                            else {
                                loadedTexture2D[asset.path] = tex;
                            }
                            if (asset.type == AssetType.Sprite) {
                                // The sprite covers the whole texture at 100 pixels per unit with
                                // no extrusion, using the asset's pivot and mesh type; the texture
                                // itself is also stored under the same path.
                                Sprite sprite = Sprite.Create (tex, new Rect (0, 0, tex.width, tex.height), asset.pivot, 100, 0, asset.meshType);
                                if (asset.cache) {
                                    cachedSprite[asset.path] = sprite;
                                }
                                else {
                                    loadedSprite[asset.path] = sprite;
                                }
                            }
                            break;
                    }
                }
                else {
                    print (www.error);
                }
                // Disposed on both the success and error paths once the texture has been taken
                // out.
                www.Dispose ();
            }
            loadIndex++;
        }
        // Whichever coroutine finishes last brings the count to the total and triggers display;
        // e.g. with 3 assets, the third completion makes loadIndex 3.
        if (loadIndex == preLoadTextures.Length) {
            displayTextures ();
        }
        else {
            yield return new WaitForEndOfFrame ();
        }
    }

    protected override void OnLoadingRemoved () {
        StartCoroutine (ShowAnim ());

    }

    /// <summary>
    /// The steps run strictly in sequence through the yields, so button reveal always follows the
    /// intro and logo animations.
    /// </summary>
    IEnumerator ShowAnim () {
        AudioManager.Instance.PlaySoundEffect ("Vo/73", 1, 0f);
        AudioManager.Instance.PlaySoundEffect ("Sounds/LV4/swipe", 1, 0.5f);
        AudioManager.Instance.PlaySoundEffect ("Sounds/LV4/swipe", 1, 1f);
        AudioManager.Instance.PlaySoundEffect ("Sounds/LV4/swipe", 1, 1.8f);

        // Track 0 plays "startpage" once; after the fixed wait the same track switches to the
        // looping "startpagestandby".
        anim.AnimationState.SetAnimation (0, "startpage", false);
        yield return new WaitForSeconds (3.834f);
        anim.AnimationState.SetAnimation (0, "startpagestandby", true);
        cryAudio.SetActive (true);
        yield return new WaitForSeconds (1f);

        AudioManager.Instance.PlaySoundEffect ("Sounds/Home/logo", 1, 1f);


        logo.gameObject.SetActive (true);
        // Starts the child armature's animation 0 and passes a callback that plays animation 1 on
        // the same armature.
        logo.transform.GetChild (0).GetComponent<Bone2D.Armature> ().PlayAnimationByIndex (0, () => {
            logo.transform.GetChild (0).GetComponent<Bone2D.Armature> ().PlayAnimationByIndex (1);
        }, 0f);

        // Two end-of-frame yields before the 3.5-second wait, so the logo's activation has been
        // rendered before the timer starts.
        yield return new WaitForEndOfFrame ();
        yield return new WaitForEndOfFrame ();
        yield return new WaitForSeconds (3.5f);

        btnPrivacy.GetComponent<UIEffect> ().show ();
        btnReset.GetComponent<UIEffect> ().show ();
        btnRateUs.GetComponent<UIEffect> ().show ();
        btnStore.GetComponent<UIEffect> ().show ();
        btnMore.GetComponent<UIEffect> ().show ();

        yield return new WaitForSeconds (1.5f);

        // Waits for the 0.5-second OutBack grow from zero (set in Init) to finish before enabling
        // the Button, so it cannot be clicked mid-tween.
        yield return btnPlay.transform.DOScale (Vector3.one * 1f, 0.5f).SetEase (Ease.OutBack).WaitForCompletion ();
        btnPlay.GetComponent<Button> ().enabled = true;
        // Loops forever between scale 1 and 1.1, 0.8 seconds each way, as an idle pulse.
        btnPlay.transform.DOScale (Vector3.one * 1.1f, 0.8f).SetLoops (-1, LoopType.Yoyo).SetEase (Ease.InOutSine);

    }

    public void OnClickPlay () {
        AudioManager.Instance.PlaySoundEffect ("Sounds/Home/play", 1, 0f);

        btnPlay.GetComponentInChildren<ParticleSystem> ().Play ();
        Loading.Create ("StoryPage", 1.2f);
        // The interstitial is requested only when the ad-removal purchase is not owned.
        if (!PluginManager.Instance.IsAdRemovedByIAP)
            AdsManager.Instance.ShowAds (AdType.Interstitial);
    }

    public void OnClickReset () {
        var confirm = AlertPopUpController.Create ();
        confirm.txtInfo.fontSize += 5;
        // Progress is reset only when the callback reports true; any other answer does nothing.
        confirm.Show ("Reset all progress?", (obj) => {
            if (obj) {
                UnlockManager.instance.ResetMapLevel ();
            }
        });
    }

    public void OnClickRateus () {
        BasePopUp.Show<RateUsPopUp> ("RateUsPopUp", null);
    }

    public void OnClickPrivacy () {
        // Any platform other than the iPhone player, including the editor, opens the Android URL.
        Application.OpenURL (Application.platform == RuntimePlatform.IPhonePlayer ? iosPrivacyUrl : androidPrivacyUrl);
    }
    void OnDisable () {
    }

    void Update () {
        // Escape is ignored while a Loading transition exists or an alert is already open, so quit
        // prompts never stack.
        if (Loading.current == null) {
            if (Input.GetKeyDown (KeyCode.Escape)) {
                if (AlertPopUpController.instance == null) {
                    var confirm = AlertPopUpController.Create ();
                    confirm.Show ("Are you sure you want to quit this game?", (bool result) => {
                        if (result) {
                            PluginManager.Instance.QuitGame ();
                        }
                    });
                }
            }
        }
    }
}
