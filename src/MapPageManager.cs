/*
 * Runs the map page. It initializes the view and UI controllers, and once loading is removed it
 * starts both show animations. It may also open the rating popup.
 */
using DG.Tweening;
using UnityEngine;

public class MapPageManager : GamePageManager
{
    public static MapPageManager Instance;

    [Space]
    public MapPageViewController viewController;
    public MapUIController uiController;
    public ParticleSystem togetherParticle;

    private void Awake()
    {
        Instance = this;
    }

    protected override void Init()
    {
        viewController.Init();
        uiController.Init();
    }

    protected override void OnLoadingRemoved()
    {
        viewController.StartCoroutine(viewController.ShowAnim());
        uiController.StartCoroutine(uiController.ShowUI());

        var count = UnlockManager.instance.GetLvCompleteCount();
        // The popup appears at counts 3, 6, 9 and so on, and only while rating has not been used.
        // A count of 0 never triggers it.
        if (count > 0 && count % 3 == 0 && !UnlockManager.instance.GetRateused())
        { 
            BasePopUp.Show<RateUsPopUp>("RateUsPopUp");
        }
    }
}
