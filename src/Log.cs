/*
 * Writes ">>> "-prefixed debug lines only when the app runs in development mode.
 */
using UnityEngine;

public class Log : MonoBehaviour
{
    private static readonly string PREFIX = ">>> ";

    public static void show(string message)
    {
        if (AppConfig.mode == AppConfig.MODE.DEVELOPMENT)
        {
            Debug.Log(PREFIX + message);
        }
    }
}
