using UnityEngine;
using System.Collections;

public class BaseUtils
{
    private static readonly float DEFAULT_DPI = 160.0f;

    public static IEnumerator RunAction(float seconds, System.Action action)
    {
        yield return new WaitForSeconds(seconds);
        action();
    }

    /// <summary>
    /// 160 dpi is density 1. A device that reports no dpi (0) counts as density 1.
    /// </summary>
    public static float getDeviceDensity()
    {
        if (Screen.dpi <= 0.0f)
        {
            return 1.0f;
        }
        return Screen.dpi / DEFAULT_DPI;
    }
}
