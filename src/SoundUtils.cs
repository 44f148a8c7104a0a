/*
 * Switches audio output to or from the earpiece through the native Android notification class.
 */
using UnityEngine;

public class SoundUtils
{
    private static string fullClassName = "notification.UnityNotificationManager";
    private static string mainActivityClassName = "com.unity3d.player.UnityPlayerNativeActivity";
    
    public static void playFromEarPiece(bool enabled)
    {
        AndroidJavaClass jc = new AndroidJavaClass(fullClassName);
        if(jc != null) 
        {
            // Passes the flag unchanged to the native PlayAudioFromEarPiece method.
            jc.CallStatic("PlayAudioFromEarPiece", enabled);
            jc.Dispose();
        }
    }
}
