using UnityEngine;

[ExecuteInEditMode]
public class MagicBottles : MonoBehaviour {

	public bool updateNames;

    // Start is called before the first frame update
    void Start() {
        
    }

    // Update is called once per frame
    void Update() {
		if (updateNames) {
			updateNames = false;
			for (int i = 0; i < transform.childCount; i++) {
				var child = transform.GetChild(i);

				MagicBottle t = child.GetComponent<MagicBottle>();
				t.displayIndex = i;
			}
		}
	}
}
