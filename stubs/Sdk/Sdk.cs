// Stand-in for the ads, billing and platform SDK: logs what it is asked; billing answers unpaid and a rewarded video grants nothing unless a test sets them.
using System;
using UnityEngine;

public class PluginManager
{
    public static PluginManager Instance => Fresh<PluginManager>.Instance;

    public bool IsAdRemovedByIAP { get; set; }
    public AdsPlugin adsPlugin { get; } = new AdsPlugin();
    public InternalSdk internalSDk { get; } = new InternalSdk();
    public IapPlugin iapPlugin { get; } = new IapPlugin();

    public void QuitGame() => Debug.Log("PluginManager.QuitGame");
}

public class AdsPlugin
{
    public bool rewarded;
    public void ShowAd(int id) => Debug.Log("AdsPlugin.ShowAd " + id);
    public void ShowRewardedVideo(Action<bool> done)
    {
        Debug.Log("AdsPlugin.ShowRewardedVideo " + rewarded);
        done?.Invoke(rewarded);
    }
}

public class IapPlugin
{
    public bool paid;
    public void Purchase(string productId, Action<bool> done)
    {
        Debug.Log("IapPlugin.Purchase " + productId + " " + paid);
        done?.Invoke(paid);
    }
}

public class InternalSdk
{
    public void rateUs() => Debug.Log("InternalSdk.rateUs");
}

public enum AdType { Interstitial }

public class AdsManager
{
    public static AdsManager Instance => Fresh<AdsManager>.Instance;
    public void ShowAds(AdType type) => Debug.Log("AdsManager.ShowAds " + type);
}

public class ModuleManager
{
    public static ModuleManager Instance => Fresh<ModuleManager>.Instance;
    public void EnterModule(string module, bool showAds) => Debug.Log("ModuleManager.EnterModule " + module + " " + showAds);
}

public static class AndroidHelper
{
    // com.iap.IapManager on Android
    public static AndroidJavaObject getIapManagerAndroidObject() => new AndroidJavaObject();
}

// A lazily made instance, made anew after Player.Reset.
static class Fresh<T> where T : class, new()
{
    static T s_Instance;
    static Fresh() { Player.Cleared += () => s_Instance = null; }
    internal static T Instance => s_Instance ?? (s_Instance = new T());
}
