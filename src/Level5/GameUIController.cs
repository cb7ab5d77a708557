using UnityEngine;

namespace Level5
{
    // Level 5 scenes hold the tap hand as a GameObject.
    public class GameUIController : global::GameUIController
    {
        public new GameObject handClickTip;

        protected override Transform Hand
        {
            get { return handClickTip != null ? handClickTip.transform : null; }
        }
    }
}
