// Stand-in for the Android local-notification plugin: hands each alarm to the phone's native side.
using UnityEngine;

public static class LocalNotification
{
    public enum NotificationExecuteMode
    {
        ExactAndAllowWhileIdle
    }

    private const string NATIVE_CLASS = "notification.UnityNotificationManager";

    // delay is in seconds; the native side takes milliseconds.
    public static void SendNotification(int id, long delay, string title, string message, Color32 bgColor,
        bool sound, bool vibrate, bool lights, string bigIcon, string charId, NotificationExecuteMode mode)
    {
        new AndroidJavaClass(NATIVE_CLASS).CallStatic("SetNotification", id, delay * 1000, title, message, charId, sound, vibrate, lights, bigIcon, mode.ToString());
    }

    public static void CancelNotification(int id, long delay, string title, string message, Color32 bgColor,
        bool sound, bool vibrate, bool lights, string bigIcon, string charId, NotificationExecuteMode mode)
    {
        new AndroidJavaClass(NATIVE_CLASS).CallStatic("CancelNotification", id, delay * 1000, title, message, charId, sound, vibrate, lights, bigIcon, mode.ToString());
    }
}
