using UnityEngine;

public class DisplayIcon : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {

    }

    void OnBecameVisible()
    { 
        DebugConsole.Log("OnBecameVisible");
    }
	void OnBecameInvisible()
    { 
        DebugConsole.Log("OnBecameInvisible");
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 pos = transform.localPosition;

        pos.x -= Time.deltaTime*2;

        transform.localPosition = pos;
    }
}
