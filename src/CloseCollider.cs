using UnityEngine;

public class CloseCollider : MonoBehaviour
{
    float time;
    int num;
    public bool _beggin;
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        time += Time.deltaTime;
        if (time >= 0.2f)
        {
            time = 0f;
            num++;
            GetComponent<Collider2D>().enabled = false;
            if (num == 2)
            {
                num = 0;
                GetComponent<Collider2D>().enabled = true;
            }
        }
    }
    private void OnTriggerEnter2D(Collider2D other)
    {
    
    }
}
