/*
 * Lets the player pick a pattern texture from a toggle list and paint it onto a hand mask, then
 * closes and reports back to the game view. On show, the canvas is cleared and the icon list
 * slides in. ChangePattern gives the same texture to both the roller and the painter and reveals
 * the hand. ToolPre then locks the toggles while painting. OnHandMaskPaintDone sends the tool back
 * and finishes once its return tween ends. ClearAll, after confirmation, restores the first
 * texture, wipes the canvas and unlocks the toggles.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;
namespace Level5{
public class Plate: BasePopUp {
public RectTransform secondContent;
public RectTransform IconList;
public Texture2D[] maskPaper;
public PaintCompleteChecker handMaskChecker;
public RenderTexturePainter handMaskPainter;
public ScribbleTool roller;
public GameObject hand;
public string index;
 void Awake()
 {
 }
public void ChangePattern(GameObject go)
{
// The suffix after the last underscore picks the texture, so a toggle named "x_3" selects
// maskPaper[2]. If there is no underscore, the whole name is parsed, and int.Parse throws on
// non-digit text.
index = go.name.Substring(go.name.LastIndexOf("_")+1);

 roller.sourceTex = maskPaper[int.Parse(index)-1];
 handMaskPainter.sourceTexture=maskPaper[int.Parse(index)-1];
 hand.SetActive(true);
}
public void ToolPre()
{
	// The loop starts at child 1, so child 0 of the list is left untouched.
	for (int i = 1; i < IconList.childCount; i++)
        {
             
               IconList.GetChild(i).GetComponent<Toggle>().enabled =false;
        }
	hand.SetActive(false);
}
 public void OnHandMaskPaintDone(ScribbleTool tool)
 {
  tool.SetDragEnable(false);
  tool.drager.BackPosition();
  // The handler runs only when the drag's return tween finishes, so hiding the tool and closing
  // wait until the tool is back in place.
  tool.drager.OnTweenOverAction += (UGUIDrag drager) =>
  {
   tool.gameObject.SetActive(false);

   handMaskChecker.Reset();
   Finsh();
	   AudioManager.Instance.PlaySoundEffect("UI/shiny", 1, 0);
  };
 }
 /////////////////////////////////////////////////////////////
 //显示第二级ToolBar
 public void ShowSecondBar(RectTransform bar)
 {

  bar.gameObject.SetActive(true);
  bar.SetParent(secondContent);
  bar.localScale =  Vector3.one;
  // The bar starts 30% of its width to the right and then eases to x 0 with an overshoot. For
  // example, a width of 600 starts it at 180.
  bar.anchoredPosition = new Vector2 (bar.sizeDelta.x * 0.3f, 0);
  secondContent.sizeDelta = new Vector2(bar.sizeDelta.x, secondContent.sizeDelta.y);
  secondContent.anchoredPosition = Vector2.zero;
  // DOKill stops any earlier tween on the bar, so a repeat call does not fight a running slide.
  bar.DOKill();
  bar.DOAnchorPosX(0, 1f).SetDelay(0.1f).SetEase(Ease.OutBack);
 }
//////////////////
public void ClearAll()
{
ConfirmPopUpController confirmPop = ConfirmPopUpController.CreateAlert();
 
 confirmPop.txtInfo.fontSize += 5;
 confirmPop.Show("Delete it?", (bool obj) =>
 {
  if (obj)
  {
    /////////////

     roller.sourceTex = maskPaper[0];
 handMaskPainter.sourceTexture=maskPaper[0];
   handMaskPainter.ClearCanvas();
   ////////////
        for (int i = 1; i < IconList.childCount; i++)
        {
             
               IconList.GetChild(i).GetComponent<Toggle>().enabled =true;
        }

  }
 });
}
 /////////////////////////////////////////////////////////////////////////
 protected override void OnShow()
 {
  base.OnShow();
  handMaskPainter.ClearCanvas();//clear your draw

   ShowSecondBar(IconList);
  
 }
 

 /////////////////////////////////////////////////////////////////////////
 //切换场景
 public void Finsh()
 {
  Close();
  // Close runs before the game view is told that this popup is done.
  LevelPageManager.Instance.gameViewController.OnTool4ClickEnd(this);
 }
}
}
