// Stand-in for the ads, billing and platform SDK: logs what it is asked; billing answers unpaid and a rewarded video grants nothing unless a test sets them.
using System;
using UnityEngine;

public class PluginManager
{
    static PluginManager s_Instance;
    static PluginManager() { Player.Cleared += () => s_Instance = null; }
    public static PluginManager Instance => s_Instance ?? (s_Instance = new PluginManager());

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

public enum AdType { Interstitial, RewardedVideo }

public class AdsManager
{
    static AdsManager s_Instance;
    static AdsManager() { Player.Cleared += () => s_Instance = null; }
    public static AdsManager Instance => s_Instance ?? (s_Instance = new AdsManager());
    public void ShowAds(AdType type) => Debug.Log("AdsManager.ShowAds " + type);
}

public class ModuleManager
{
    static ModuleManager s_Instance;
    static ModuleManager() { Player.Cleared += () => s_Instance = null; }
    public static ModuleManager Instance => s_Instance ?? (s_Instance = new ModuleManager());
    public void EnterModule(string module, bool showAds) => Debug.Log("ModuleManager.EnterModule " + module + " " + showAds);
}

public static class AndroidHelper
{
    public static AndroidJavaObject getIapManagerAndroidObject() => new AndroidJavaObject("com.iap.IapManager");
}
