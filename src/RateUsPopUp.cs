/*
 * Rating popup. Rate Us records the rating and opens the SDK rating flow. Why closes this popup
 * and then shows a second alert, whose answer either rates or resets the level-complete count.
 */
using UnityEngine;
using UnityEngine.UI;

public class RateUsPopUp : BasePopUp
{
    public Image bg;
    public Image btnRateus;
    public Image btnNotNow;
    public Image btnClose;

    protected override void OnStart()
    {
        base.OnStart();
    }

    public void OnClickRateUs()
    {
        // Rating happens only while this component is enabled.
        if (enabled)
        {
            UnlockManager.instance.SaveRateused();

            PluginManager.Instance.internalSDk.rateUs();
        }
    }

    public override void Close()
    {
        base.Close();
    }

    public void OnClickWhy()
    {
        // The listener is registered before Close() so the follow-up alert is created from the
        // close event.
        onCloseEvent.AddListener(() =>
        {
            var popUp = AlertPopUpController.Create("ReteUsSecondPopUp");
            popUp.Show("Your suggestion and comments will be taken into consideration for our next app.", (obj) =>
            {
                if (obj)
                {
                    UnlockManager.instance.SaveRateused();
                    PluginManager.Instance.internalSDk.rateUs();
                }
                else
                {
                    // A negative answer resets the level-complete counter instead of saving a
                    // rating.
                    UnlockManager.instance.ResetLvCompleteCount();
                }
            });
        });
        Close();
    }
}
