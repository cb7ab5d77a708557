/*
 * Runs in edit mode as well; on wake it gathers the child Bone2D slots and copies the first slot's
 * displayIndex.
 */
using UnityEngine;
[ExecuteInEditMode]
public class MagicBottle : MonoBehaviour {
	public int displayIndex;
	private int _diplayIndex;

	[HideInInspector]
	public Bone2D.Slot[] slots;

	// Use this for initialization
	void Awake() {
		slots = GetComponentsInChildren<Bone2D.Slot>();

		displayIndex = slots[0].displayIndex;
	}

	void Start() {

	}
}
