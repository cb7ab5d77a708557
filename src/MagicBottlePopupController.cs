/*
 * Runs a potion-mixing popup: tool bottles hovered over the bowl are poured one at a time, then a
 * spoon stirs the bowl and the popup closes. A hover reads a colour index from the bottle's name,
 * fills the next target slot, moves the bottle to the pour point and runs a coroutine. That
 * coroutine opens the bottle, advances the bowl animation, sends a particle to the bowl, tints the
 * shared water material and returns the bottle. _isPouring blocks overlapping pours,
 * _bowlAnimationIndex steps through the bowl armature's animations, and pourIndex counts filled
 * target slots. When the bowl animation that ends with the index at 3 finishes, the spoon slides
 * in; its hover plays the last animation and closes the popup with _isFinished set.
 */
using DG.Tweening;
using Level2;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class MagicBottlePopupController : BasePopUp {
	#region Propertys

	//targetBottles
	[Space]
	public RectTransform targetBottlesParent;
	//toolBottles
	public RectTransform toolBottlesParent;
	//step hint
	public RectTransform handTip;

	//bowl
	[Space]
	public Bone2D.Armature bowlArmature;
	//spoon
	public RectTransform toolSpoon;
	//bowl center position
	public Transform bowlCenter;
	//pourPosition
	public RectTransform pourPosition;

	//bowl
	[Space]
	public Material waterMat;
	/// <summary>
	/// Indexed by the number after the last underscore in a tool's name, minus one; for example,
	/// "Bottle_2" gives index 1.
	/// </summary>
	public Color[] waterColors;

	[Space]
	public GameObject stirMagicEffect;

	public ParticleSystem spoonPourParticle;

	//是否已经开始倒药水
	private bool _isPouring;

	//碗的动画起始
	private int _bowlAnimationIndex;

	//所有药水瓶子
	private List<RectTransform> _allTools;

	/// <summary>
	/// Next target child to fill; once it equals the target count, the tool bottles stop receiving
	/// raycasts.
	/// </summary>
	int pourIndex = 0;

	#endregion

	#region BasePopup function

	void Awake() {

	}

	// Use this for initialization
	protected override IEnumerator Start() {
		checkViewLoaded = LevelPageManager.Instance.gameViewController;

		return base.Start();
	}

	protected override void OnUnlockContents() {
		
	}

	protected override void OnStart() {
		base.OnStart();

		InitAllTarget();

		//consume bottles
		bowlArmature.animIndex = _bowlAnimationIndex;
		// Speed 0 holds the bowl on animation 0 until PlayBowlAnimation sets the speed back to 1.
		bowlArmature.animator.speed = 0;
	}

	#endregion

	//初始化药水瓶指示
	private void InitAllTarget() {
		_allTools = new List<RectTransform>();
		// Iterates direct children in order, so _allTools[0], where the hand hint points, is the
		// first child.
		foreach (Transform t in toolBottlesParent) {
			t.GetComponent<CollisionTriggerTool>().enabled = true;
			_allTools.Add(t.GetComponent<RectTransform>());
		}

		ShowRandomTips();
	}

	//初始化药水瓶指示
	private void InitRandomTarget() {
		// Builds a random permutation of 0..8 by repeatedly removing a random remaining entry; for
		// example, picks 4, 0, 8 and so on until the source list is empty.
		List<int> _allIndex = new List<int>();
		for (int i = 0; i < 9; i++) {
			_allIndex.Add(i);
		}
		List<int> _currentRandomIndex = new List<int>();
		while (_allIndex.Count != 0) {
			int index = UnityEngine.Random.Range(0, _allIndex.Count);
			_currentRandomIndex.Add(_allIndex[index]);
			_allIndex.RemoveAt(index);
		}

		//随机排列 紫绿红顺序
		for (int i = 0; i < targetBottlesParent.childCount; i++) {
			Transform child = targetBottlesParent.GetChild(i);
			DisplaySpriteFrames display = child.GetComponent<DisplaySpriteFrames>();
			display.displayIndex = _currentRandomIndex[i];
		}

		_allTools = new List<RectTransform>();
		for (int i = 0; i < _currentRandomIndex.Count; i++) {
			Transform child = toolBottlesParent.GetChild(_currentRandomIndex[i]);
			// Only the first childCount permuted bottles become active tools, but every bottle
			// gets the drag handlers.
			if (i < targetBottlesParent.childCount) {
				CollisionTriggerTool tool = child.GetComponent<CollisionTriggerTool>();
				tool.enabled = true;
				_allTools.Add(tool.GetComponent<RectTransform>());
			}

			UGUIDrag drag = child.GetComponent<UGUIDrag>();
			drag.OnPrevBeginDragAction += OnBottleBeginDrag;
			drag.OnEndDragAction += OnBottleEngDrag;
		}

		//move hand
		if (handTip) {
			handTip.gameObject.SetActive(true);
			handTip.anchoredPosition = _allTools[0].anchoredPosition;
			handTip.DOAnchorPos(new Vector2(0, -175), 1.6f).SetLoops(-1, LoopType.Restart);
		}
	}

	private void ShowRandomTips() {
		if (handTip) {
			handTip.gameObject.SetActive(true);
			// Kills the previous looping tween first so repeated calls do not stack movement
			// tweens.
			handTip.DOKill();
			handTip.anchoredPosition = _allTools[0].anchoredPosition;
			handTip.DOAnchorPos(new Vector2(0, -175), 1.6f).SetLoops(-1, LoopType.Restart);
		}
	}

	private void OnBottleBeginDrag(UGUIDrag tool, PointerEventData data) {
		
	}

	private void OnBottleEngDrag(UGUIDrag tool, PointerEventData data) {
		tool.transform.GetChild(0).GetComponent<Animator>().Play("1default");
	}

	//药水瓶子移动到碗上
	public void OnBottleHover(CollisionTriggerTool tool) {
		// Ignores hovers while a pour is running; the flag clears only when the bowl animation
		// ends.
		if (_isPouring) {
			return;
		}

		LevelPageManager.Instance.PlayRandomSoundImmediately();
		AudioManager.Instance.PlaySoundEffect("Sounds/LV4/open_bottle", 1, 0.7f);
		//open. pour.  empty. return
		var index = int.Parse(tool.name.Substring(tool.name.LastIndexOf("_") + 1)) - 1;
		Color color = waterColors[index];

		//fade in each target bottle
		Color32 targetColor = new Color(color.r, color.g, color.b, color.a);
		// Forces the target colour to be fully opaque, whatever alpha waterColors holds.
		targetColor.a = 255;

		// Removing the bottle keeps the hint pointing at a bottle that has not been poured yet.
		_allTools.Remove(tool.GetComponent<RectTransform>());

		ShowTargetBottle(index);

		tool.enabled = false;
		tool.SetDragEnable(false);

		// The colour tween starts 2 seconds after arrival and lasts 0.7 seconds, overlapping the
		// pour coroutine.
		tool.transform.DOMove(pourPosition.position, 0.5f).OnComplete(() => {
			var animator = tool.transform.GetChild(0).GetComponent<Animator>();
			StartCoroutine(Pour(animator, tool));

			DOTween.To(() => GetWaterColor(), o => SetWaterColor(o), targetColor, .7f).SetDelay(2);
		});
	}

	private void HideTargetBottle(int index) {
		for (int i = 0; i < targetBottlesParent.childCount; i++) {
			Transform child = targetBottlesParent.GetChild(i);
			DisplaySpriteFrames display = child.GetComponent<DisplaySpriteFrames>();
			if (display.displayIndex == index) {
				child.GetComponent<Image>().DOColor(Color.gray, 0.5f);
			}
		}
	}

	private void ShowTargetBottle(int index) {
		// The post-increment fills target slots in child order, whatever colour is poured.
		Transform child = targetBottlesParent.GetChild(pourIndex++);

		DisplaySpriteFrames display = child.GetComponent<DisplaySpriteFrames>();
		display.displayIndex = index;
		child.GetComponent<Image>().DOFade(1f, 0.3f);
		if (pourIndex == targetBottlesParent.childCount) {
			foreach (Transform t in toolBottlesParent) {
				t.GetComponent<Image>().raycastTarget = false;
			}
		}
	}


	private Color GetWaterColor() {
		// Reads and writes the material asset itself, so every renderer sharing waterMat changes
		// colour.
		return waterMat.GetColor("_Color");
	}

	private void SetWaterColor(Color color) {
		waterMat.SetColor("_Color", color);
	}

	private IEnumerator Pour(Animator animator, CollisionTriggerTool tool) {
		_isPouring = true;
		animator.Play("2open");
		

		// Waits while the current state is named 4empty, then waits a fixed second before the bowl
		// reacts.
		while (animator.GetCurrentAnimatorStateInfo(0).IsName("4empty")) {
			yield return null;
		}

		yield return new WaitForSeconds(1);

		// The post-increment plays the current bowl animation, then advances; the index reaches 3
		// after three pours.
		PlayBowlAnimation(_bowlAnimationIndex++);

		ShowPourParticle(tool);

		yield return new WaitForSeconds(2.7f);

		// Passes once the animator is transitioning into 1default, then sends the bottle back to
		// where it was.
		while (!animator.GetNextAnimatorStateInfo(0).IsName("1default")) {
			yield return null;
		}

		tool.GetComponent<UGUIDrag>().BackPosition();
	}

	//药水颜色
	private void ShowPourParticle(CollisionTriggerTool tool) {
		AudioManager.Instance.PlaySoundEffect("Sounds/LV4/pouring", 1, 0);

		var magicBottle = tool.transform.GetChild(0).GetComponent<MagicBottle>();
		// The bottle's fourth slot marks where the pour particle spawns.
		Transform bottleParticle = magicBottle.slots[3].transform;

		Transform particleRes = Resources.Load<Transform>("BottlePour");
		Transform particle = GameObject.Instantiate(particleRes);
		particle.transform.position = bottleParticle.transform.position + new Vector3(0.5f, 0.7f, 0);

		// The particle flies to the bowl centre over 2 seconds and is then stopped, but it is not
		// destroyed.
		particle.DOMove(bowlCenter.position, 2).OnComplete(() => {
			particle.GetComponent<ParticleSystem>().Stop();
		});
	}

	//move spoon to bowl
	public void OnSpoonHover(CollisionTriggerTool tool) {
		//remove spoon
		GameObject.Destroy(tool.gameObject);

		PlayBowlAnimation(_bowlAnimationIndex++);

		//sounds
		AudioManager.Instance.PlaySoundEffect("Sounds/LV4/water_splash", 1, 0);

		//play animation finally tornado
		stirMagicEffect.gameObject.SetActive(true);

		// Timeline: the spoon particle plays from 5.5 to 6.5 seconds, and the popup closes at 9.5
		// seconds.
		StartCoroutine(delayCallFunc(5.5f, () => {
			AudioManager.Instance.PlaySoundEffect("Sounds/LV4/pouring", 1, 0);
			spoonPourParticle.Play();
			StartCoroutine(delayCallFunc(1, () => {
				spoonPourParticle.Stop();
			}));
		}));

		StartCoroutine(delayCallFunc(9.5f, () => {
			// Set before Close so that OnClose reports completion to the game view.
			_isFinished = true;
			Close();
		}));
	}

	IEnumerator delayCallFunc(float delay, System.Action callBack) {
		yield return new WaitForSeconds(delay);
		callBack();
	}



	protected override void OnShow() {
		base.OnShow();
	}


	#region bowlAnimation

	private void PlayBowlAnimation(int index) {
		StartCoroutine(BowlAnimation(index));
	}

	private IEnumerator BowlAnimation(int index) {
		bowlArmature.animator.Play(bowlArmature.anims[index]);
		bowlArmature.animator.speed = 1;

		while (true) {
			// Waits until the state has played through once and no transition is running.
			if (bowlArmature.animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1 &&
				!bowlArmature.animator.IsInTransition(0)) {
				break;
			}
			yield return null;
		}
		OnBowlAnimationDone();
	}

	private void OnBowlAnimationDone() {
		_isPouring = false;

		Debug.Log("OnBowlAnimationDone: " + _bowlAnimationIndex);

		// True when the bowl animation started by the third pour finishes, because each pour
		// advanced the index beforehand.
		if (_bowlAnimationIndex == 3) {
			toolSpoon.gameObject.SetActive(true);
			// Slides the spoon 768 units left after a 4-second delay, then points the hint at it.
			toolSpoon.DOAnchorPosX(-768, 0.5f).SetRelative().SetDelay(4).OnComplete(() => {
				if (handTip) {
					handTip.DOKill();
					handTip.gameObject.SetActive(true);
					handTip.anchoredPosition = toolSpoon.GetComponent<RectTransform>().anchoredPosition;
					handTip.DOAnchorPos(new Vector2(0, -175), 1.6f).SetLoops(-1, LoopType.Restart);
				}
			});

		}
	}

	#endregion

	float intervalTick = 0;
	void Update() {
		// Holding any left click resets the idle timer.
		if (Input.GetMouseButton(0)) {
			intervalTick = 0;
		}
		// Re-shows the hint after 8 idle seconds while it is hidden and fewer than three slots are
		// filled.
		if (!handTip.gameObject.activeSelf && pourIndex < 3) {
			intervalTick += Time.deltaTime;
			if (intervalTick > 8) {
				intervalTick = 0;
				ShowRandomTips();
			}
		}
	}

	#region Override HelpDetail

	private bool _isFinished;
	protected override void OnClose() {
		base.OnClose();
		// Only a popup closed by the spoon sequence reports completion; other closes do nothing
		// extra.
		if (_isFinished) {
			LevelPageManager.Instance.gameViewController.OnMagicBottleDone();
		}
	}

	#endregion
}
