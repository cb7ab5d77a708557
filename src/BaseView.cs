using System;
using System.Collections;
using UnityEngine;

// Base of a page's game view: StartPreLoad lets the view start, then raises OnPreloaded
public class BaseView : MonoBehaviour
{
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
