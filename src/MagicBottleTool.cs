using DG.Tweening;
using UnityEngine;

public class MagicBottleTool : MonoBehaviour {

    public Transform pourParticle;

	// Start is called before the first frame update
	void Start() {
		
	}

	public void PourTo(Vector3 position, System.Action callback)
	{
		AudioManager.Instance.PlayMusic("Sounds/LV1/drink", 1f, true, false);

		pourParticle.gameObject.SetActive(true);
		pourParticle.GetComponent<ParticleSystem>().Play();
		pourParticle.transform.DOScale(new Vector3(2, 0.8f, 0.8f), 1.5f).OnComplete(() => {
			pourParticle.GetComponent<ParticleSystem>().Stop();
			AudioManager.Instance.StopMusicByPath("Sounds/LV1/drink");
			callback();
		});

		pourParticle.DOJump(position, 1, 1, 0.7f);
	}

	// Update is called once per frame
	void Update() {
		
	}
}
