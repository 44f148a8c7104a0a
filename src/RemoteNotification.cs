using UnityEngine;

public class RemoteNotification
{
    private static string fullClassName = "notification.UnityNotificationManager";
    private static string mainActivityClassName = "com.unity3d.player.UnityPlayerNativeActivity";

    public RemoteNotification()
    {
    }

    public static void SetToggle(int status)
    {
        AndroidJavaClass jc = new AndroidJavaClass(fullClassName);
        if (jc != null)
        {
            // The key, with its spelling, must match the key the native side reads.
            jc.CallStatic("SetToggle", Constants.PLAYER_PRERS_TOOGLE, status);
            jc.Dispose();
        }
    }
}
