/*
 * Logs 1 whenever a trigger collider on an object named Lamp enters.
 */
using UnityEngine;

public class IsEnter : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.name == "Lamp")
        {
            Debug.Log(1);
        }
    }
}
