using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Base of a page's game view: preloads its own assets when asked (StartPreLoad), then raises OnPreloaded
public class BaseView : MonoBehaviour
{
    public BasePageManager.Asset[] preLoadTextures = new BasePageManager.Asset[0];

    protected Dictionary<string, Texture2D> loadedTexture2D = new Dictionary<string, Texture2D>();
    protected Dictionary<string, Sprite> loadedSprite = new Dictionary<string, Sprite>();

    public bool isPreLoaded { get; private set; }

    public event Action OnPreloaded;

    public void StartPreLoad()
    {
        StartCoroutine(PreLoad());
    }

    IEnumerator PreLoad()
    {
        // let the view's own Start run first
        yield return null;
        if (preLoadTextures != null)
        {
            foreach (var asset in preLoadTextures)
                yield return BasePageManager.LoadAsset(asset, loadedTexture2D, loadedSprite);
        }
        PreLoadComplete();
    }

    protected virtual void PreLoadComplete()
    {
        isPreLoaded = true;
        if (OnPreloaded != null) OnPreloaded();
    }

    protected IEnumerator DelayCallBack(float delay, Action callBack)
    {
        yield return new WaitForSeconds(delay);
        if (callBack != null) callBack();
    }
}
