/*
 * Runs a cupcake-baking sequence as chained DOTween callbacks and coroutines. A hand hint points
 * from the bowl to the tin. Dropping the bowl on the tin plays the pour, then the tin slides away
 * and the oven slides in. Dropping the baking tool on the oven starts StartOven, which bakes on
 * fixed waits, swaps in the finished cupcake and reveals the cream icons. ChangeCream loads a
 * cream sprite and marks the done button. OnClickClose reports completion to the game view only
 * after a cream has been chosen.
 */
using UnityEngine;
using System.Collections;
using System;
using DG.Tweening;
using UnityEngine.UI;
using Level5;

public class MakeCupcakePopupController : BasePopUp
{
 //////////////////////////////
  public RectTransform handTip; 

 public Bone2D.Armature oven;

 public Bone2D.Armature cupcakeBake;

 public Bone2D.Armature cupcakeDone;
 public Bone2D.Armature bowl;

 public Transform toolCupcakeBake;

 public RectTransform secondContent,creamIcons,bottomUI;

 public SpriteRenderer cupcakeCream;

 public DisplaySpriteFrames doneButton;
/// <summary>
/// The first cream choice plays a voice line and clears this flag, and every later choice plays a
/// random sound instead.
/// </summary>
bool once = true;
void Awake()
{
	// The cream icons stay hidden until the oven sequence calls ShowCreamIconBottomUI.
	creamIcons.gameObject.SetActive(false);
}
 //////////////////////////
 //run
 protected override IEnumerator Start()
 {
  // checkViewLoaded is assigned before the base coroutine is returned, so the base start logic
  // runs with it already set.
  checkViewLoaded = LevelPageManager.Instance.gameViewController;
  return base.Start();
 }
 protected override void OnUnlockContents()
 {
  UnlockToolIcons(creamIcons);
 }
 protected override void OnStart()
 {
   base.OnStart();
 }
 ///////////////////////////////////////////

 private void ClearSecondBarContent()
 {
  // Only the first child is parked. It is moved under this transform, pushed to (2000, 2000) and
  // deactivated so it can be shown again later.
  if (secondContent.childCount > 0)
  {
   RectTransform currentBar = secondContent.GetChild(0) as RectTransform;
   currentBar.SetParent(transform);
   currentBar.anchoredPosition = new Vector2(2000, 2000);
   currentBar.gameObject.SetActive(false);
  }
 }
 //显示第二级ToolBar
 public void ShowSecondBar(RectTransform bar)
 {
  ClearSecondBarContent();
  bar.gameObject.SetActive(true);
  bar.SetParent(secondContent);
  bar.localScale =  Vector3.one;
  bar.anchoredPosition = new Vector2 (bar.sizeDelta.x * 0.3f, 0);
  secondContent.sizeDelta = new Vector2(bar.sizeDelta.x, secondContent.sizeDelta.y);
  secondContent.anchoredPosition = Vector2.zero;
  bar.DOKill();
  bar.DOAnchorPosX(0, 1f).SetDelay(0.1f).SetEase(Ease.OutBack);
 }

////DOTween  tools Controll

 public void OnBowlHoverCupcake(CollisionTriggerTool tool)
 {
  handTip.gameObject.SetActive(false);

  tool.enabled = false;
  tool.SetDragEnable(false);
  Transform target = tool.currentCollider.transform;
 
  // The bowl moves to 0.5 right and 2.2 above the target collider. The pour animation then runs,
  // and the dough loop starts 0.5 s later and stops in the animation's completion callback.
  tool.transform.DOMove(target.position + new Vector3(0.5f, 2.2f, 0), 0.5f)
 .OnComplete(()=>{bowl.PlayAnimationByIndex(1);
 StartCoroutine(delayCallFunc(0.5f,()=>{
		  AudioManager.Instance.PlayMusic("Sounds/LV3/dough", 1, true, false);
 }));
  cupcakeBake.PlayAnimationByIndex(2,()=>{
	  AudioManager.Instance.StopMusicByPath("Sounds/LV3/dough");
	  	  cupcakeBake.transform.DOScale(Vector3.one*1.1f,0.3f).OnComplete(()=>{
                       cupcakeBake.transform.DOScale(Vector3.one,0.2f);
			// The used tool slides 7.68 units right, relative to where it is, and is destroyed
			// when that slide ends.
			tool.transform.DOMoveX(7.68f, 0.5f).SetEase(Ease.InBack).SetRelative().OnComplete(()=>{
			 
			Destroy(tool.gameObject);}); //destory cupcake bake
			toolCupcakeBake.DOMoveY(-0.3f,0.3f).SetRelative();

			oven.gameObject.SetActive(true);
			// Dragging the baking tool is re-enabled only after the oven has slid 768 local units
			// left. The hint then bobs up by 180 four times.
			oven.transform.DOLocalMoveX(-768, 0.5f).SetEase(Ease.OutBack).SetRelative().OnComplete(()=>{


			toolCupcakeBake.GetComponent<CollisionTriggerTool>().enabled = true;
  				toolCupcakeBake.GetComponent<UGUIDrag>().enabled = true;


 				handTip.gameObject.SetActive(true);
				   	handTip.transform.position = toolCupcakeBake.transform.position;
			      	handTip.DOAnchorPos(handTip.anchoredPosition + new Vector2(0, 180), 1f).SetLoops(4).OnComplete(()=>
                        	{
					    handTip.gameObject.SetActive(false);
				    });
			});//show oven bake
  		
	});
  },0);});

 }

 public void OnCupcakeToolHoverOven(CollisionTriggerTool tool)
 {
  handTip.gameObject.SetActive(false);

    tool.enabled = false;
    tool.SetDragEnable(false);
    Transform target = tool.currentCollider.transform;
    // Only the tool's first child goes into the oven. It is reparented to the collider and jumps
    // to world position (-0.2, 0.2, 0), and only then does baking start.
    Transform _tool = tool.transform.GetChild(0);
    _tool.parent = target;
    _tool.DOScale(Vector3.one * 0.8f, 0.5f);
    _tool.DOJump(new Vector3(-0.2f,0.2f,0), 1.2f, 1, 0.75f).OnComplete(() => {
     StartCoroutine(StartOven());
    });
   
   }
   /// <summary>
   /// The bake runs on timed waits: 1 s, then the oven works with looping music; 4 s, then the
   /// cupcake bakes; 5 s, then the sounds and particles play; 1 s, then the finished cupcake is
   /// swapped in. That is about 11 s in all.
   /// </summary>
   IEnumerator StartOven()
   {
    yield return new WaitForSeconds(1f);
    oven.animator.Play("work");
AudioManager.Instance.PlayMusic("Sounds/LV3/ovenbake", 1, true, false);
    yield return new WaitForSeconds(4f);

    cupcakeBake.animator.Play("cupcake_bake_bake");

yield return new WaitForSeconds(5f);

AudioManager.Instance.StopMusicByPath("Sounds/LV3/ovenbake");
 AudioManager.Instance.PlaySoundEffect("Sounds/LV3/ding",1,0);//play special sound
 LevelPageManager.Instance.quanpingsmallParticle. transform.position = cupcakeBake.transform.position;
LevelPageManager.Instance.quanpingsmallParticle.Play();

AudioManager.Instance.PlaySoundEffect("UI/shiny",1,0);//play UI sound   
yield return new WaitForSeconds(1f);

cupcakeBake.gameObject.SetActive(false);
   	cupcakeDone.gameObject.SetActive(true);

	// The finished cupcake is moved under the oven's parent, so it is not a child of the oven when
	// the oven is destroyed below.
	cupcakeDone.transform.parent = oven.transform.parent;
	cupcakeDone.transform.DOJump(new Vector3(0,0,0), 2, 1, 0.5f);
cupcakeDone.transform.DOScale(cupcakeDone.transform.localScale*1.3f,0.5f);

	oven.transform.DOLocalMoveX(768, 0.5f).SetEase(Ease.InBack).SetRelative().OnComplete(()=> {

		// The cream icons are shown in the same callback, just before the oven object is
		// destroyed.
		ShowCreamIconBottomUI();
	Destroy(oven.gameObject);});//oven move away
   }
  ///////////////////////////////////////////////////////bottom UI 

  void ShowCreamIconBottomUI()
  {
 bottomUI.gameObject.SetActive(true);
   ShowSecondBar(creamIcons);
  }
 public void ChangeCream (GameObject go)
 {
	 // A displayIndex of 1 is what OnClickClose reads to decide that a cream was chosen.
	 doneButton.displayIndex = 1;
	 if(!once)
	 {
		GamePageManager.gamePageInstance.PlayRandomSound();
	 }
	  if(once)
	 {
	  AudioManager.Instance.PlaySoundEffect("Vo/59" , 1f, 0);
	  once = false;
	 }
  string cakeIndex = go.name.Substring(go.name.LastIndexOf("_")+1);

  // A name such as "cream_4" gives "4", so the path is "Level3/cake/cake_4.png". Without an
  // underscore, the whole name is used.
  string path = "Level3/cake/"+"cake_"+cakeIndex+".png";

  StartCoroutine(LoadSpriteAndReplace(path,cupcakeCream,null));

 }
//oven touch
 public void OnCupcakeToolTouchBegin()
  {
 AudioManager.Instance.PlaySoundEffect("Sounds/LV3/ovenopen" , 1f, 0);
   // Touch begin opens the oven door and touch end closes it, and both play the same sound.
   oven.animator.Play("open_door");
  }
  public void OnCupcakeToolTouchEnd()
  {
 AudioManager.Instance.PlaySoundEffect("Sounds/LV3/ovenopen" , 1f, 0);
    oven.animator.Play("close_door");
  }
  /////////////
 IEnumerator delayCallFunc(float delay, Action callBack)
 {
  // The wait uses scaled time, so the callback is held back while the time scale is 0.
  yield return new WaitForSeconds(delay);
  callBack();
 }
 protected override void OnShow()
 {
  base.OnShow();
handTip.transform.position = bowl.transform.position;
	    handTip.gameObject.SetActive(true);
      // The hint moves from the bowl to just above the cupcake tin four times and then hides
      // itself.
      handTip.transform.DOMove(cupcakeBake.transform.position + new Vector3(0,0.1f,0), 1f).SetLoops(4).OnComplete(()=>
                        {
					    handTip.gameObject.SetActive(false);
				    });
 }
 /////////////////////////////////
 public void OnClickClose()
 {
   // An index of 0 means no cream was picked, so the popup closes without reporting that the
   // cupcake is done.
   if(doneButton.displayIndex == 0){
   Close();}
   else{
	 LevelPageManager.Instance.gameViewController.OnMakeCupcakeDone(this);
	   Close();
   }
 }

 protected override void OnClose()
 {
  base.OnClose();
 }
}
