/*
 * Sends a message to the Unity console through Debug.Log.
 */
using UnityEngine;

public static class DebugConsole
{
    public static void Log(string msg)
    {
        Debug.Log(msg);
    }
}
