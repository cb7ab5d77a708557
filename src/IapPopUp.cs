/*
 * Shows the small shop popup for one offer. The buy button purchases the product picked from
 * shopType through the billing plugin. The video button is shown only when an unlock id and
 * callback were given; it plays a rewarded video and then runs that callback. A shared busy flag
 * stops either button from starting a second request while one is pending, and a paid purchase is
 * saved and broadcast before the popup closes.
 */
using System;
using UnityEngine;

// The small shop ("MiniIapPopup"): buy the offer of shopType, or watch a video to unlock one item.
public class IapPopUp : BasePopUp
{
    public enum IapShopType
    {
        Full_Version,
        Full_Decora,
        Full_Level,
        No_Ads
    }

    public IapShopType shopType = IapShopType.Full_Version;

    // shown only when a video can unlock something
    public GameObject videoButton;

    private string m_unlockId;
    private Action m_onVideoUnlocked;
    /// <summary>
    /// Set while a purchase or video is pending and cleared in its callback, whether it succeeded
    /// or not; both buttons ignore clicks meanwhile.
    /// </summary>
    private bool m_busy;

    // opens the shop for a locked icon, sprite or tool
    public static IapPopUp Open(IapShopType type, string unlockId, Action onUnlocked)
    {
        // May be null, in which case nothing is set and null is returned to the caller.
        IapPopUp popUp = Show<IapPopUp>("MiniIapPopup");
        if (popUp != null)
        {
            popUp.shopType = type;
            popUp.SetVideoUnlockCallback(unlockId, onUnlocked);
        }
        return popUp;
    }

    public void SetVideoUnlockCallback(string unlockId, Action onUnlocked)
    {
        m_unlockId = unlockId;
        m_onVideoUnlocked = onUnlocked;
    }

    private bool CanUnlockByVideo
    {
        // Both are required: an empty id or a null callback hides the video button in OnStart and
        // makes OnClickVideo return at once.
        get { return m_onVideoUnlocked != null && !string.IsNullOrEmpty(m_unlockId); }
    }

    protected override void OnStart()
    {
        base.OnStart();
        if (videoButton != null)
            videoButton.SetActive(CanUnlockByVideo);
    }

    public void OnClickBuy()
    {
        if (!enabled || m_busy)
            return;
        m_busy = true;
        AudioManager.Instance.PlaySoundEffect("UI/button_common");
        // Copied so that the product bought and the unlock saved stay the same even if shopType
        // changes before the billing answers.
        IapShopType type = shopType;
        PluginManager.Instance.iapPlugin.Purchase(ProductId(type), (paid) =>
        {
            m_busy = false;
            if (!paid)
                return;
            // Runs before the destroyed check and is static, so the unlock is kept even if the
            // popup was destroyed while waiting.
            SavePurchase(type);
            // Unity's null comparison is true for a destroyed object, so Close is skipped when the
            // popup no longer exists.
            if (this != null)
                Close();
        });
    }

    public void OnClickVideo()
    {
        if (!enabled || m_busy || !CanUnlockByVideo)
            return;
        m_busy = true;
        AudioManager.Instance.PlaySoundEffect("UI/button_common");
        PluginManager.Instance.adsPlugin.ShowRewardedVideo((rewarded) =>
        {
            m_busy = false;
            if (!rewarded)
                return;
            m_onVideoUnlocked();
            if (this != null)
                Close();
        });
    }

    public void OnClickClose()
    {
        if (enabled)
        {
            AudioManager.Instance.PlaySoundEffect("UI/button_common");
            Close();
        }
    }

    private static string ProductId(IapShopType type)
    {
        switch (type)
        {
            case IapShopType.Full_Decora: return UnlockManager.all_content;
            case IapShopType.Full_Level: return UnlockManager.all_level;
            case IapShopType.No_Ads: return UnlockManager.no_ads;
            // Full_Version, and any value outside the enum, maps to the full version product.
            default: return UnlockManager.full_version;
        }
    }

    // the billing answered paid: keep it and tell the open pages (no_ads is kept by the billing itself)
    private static void SavePurchase(IapShopType type)
    {
        // No_Ads matches no case, so it saves nothing and dispatches no event; Full_Version
        // dispatches both events.
        bool content = false, level = false;
        switch (type)
        {
            case IapShopType.Full_Version:
                UnlockManager.instance.SaveUnlockFullVersion();
                content = level = true;
                break;
            case IapShopType.Full_Decora:
                UnlockManager.instance.SaveUnlockAllContent();
                content = true;
                break;
            case IapShopType.Full_Level:
                UnlockManager.instance.SaveUnlockAllLevel();
                level = true;
                break;
        }
        if (content)
            Messenger.DispatchEvent("event_unlock_content");
        if (level)
            Messenger.DispatchEvent("event_unlock_level");
    }
}
