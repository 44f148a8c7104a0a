// Stand-in for the Unity engine's services and the phone: Time, Application, Screen, Input, Debug, Handheld, AndroidJavaClass, Resources, attributes.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine;

// Real time: time is the start of the current frame, deltaTime its distance from the one before.
public static class Time
{
    private static readonly Stopwatch s_Clock = Stopwatch.StartNew();

    public static float time { get; private set; }
    public static float deltaTime { get; private set; }
    internal static float now => (float) s_Clock.Elapsed.TotalSeconds;

    internal static void Tick()
    {
        float t = now;
        deltaTime = t - time;
        time = t;
    }

    internal static void Restart()
    {
        s_Clock.Restart();
        time = deltaTime = 0f;
    }
}

public enum NetworkReachability
{
    NotReachable,
    ReachableViaCarrierDataNetwork,
    ReachableViaLocalAreaNetwork
}

public static class Application
{
    public static int targetFrameRate { get; set; } = -1;
    /// <summary>
    /// Settable in this stub, while Unity's internetReachability is read-only.
    /// </summary>
    public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
    public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

    public static void OpenURL(string url)
    {
        Host.OpenedUrls.Add(url);
        Host.Print("[url] " + url);
    }
}

// A portrait phone.
public static class Screen
{
    public static int width => 1080;
    public static int height => 1920;
    /// <summary>
    /// A fixed 480 dpi, so BaseUtils.getDeviceDensity gives 480 / 160 = 3; Unity reports the
    /// device's real dpi, or 0 when it is unknown.
    /// </summary>
    public static float dpi => 480f;
}

// Nobody touches the screen: the host presses buttons directly.
public static class Input
{
    public static int touchCount => 0;
    public static bool GetMouseButton(int button) => false;
}

public static class Debug
{
    public static void Log(object message) => Host.Print("[log] " + message);
    /// <summary>
    /// Warnings and errors print with the same "[log]" prefix as Log here, while Unity's console
    /// marks each with its own level.
    /// </summary>
    public static void LogWarning(object message) => Host.Print("[log] " + message);
    public static void LogError(object message) => Host.Print("[log] " + message);
}

public static class Handheld
{
    public static void Vibrate()
    {
        Host.VibrateCount++;
        Host.Print("[vibrate]");
    }
}

// The phone's native side: each call is recorded and printed; getCharId answers Host.LaunchCharId.
public class AndroidJavaClass(string className)
{
    public void CallStatic(string methodName, params object[] args) => Record(methodName, args);

    public T CallStatic<T>(string methodName, params object[] args)
    {
        Record(methodName, args);
        return methodName == "getCharId" && Host.LaunchCharId is T id ? id : default;
    }

    // No native reference is held here, so there is nothing to release.
    public void Dispose() { }

    private void Record(string methodName, object[] args)
    {
        string call = className + "." + methodName + "(" + string.Join(", ", args.Select(arg => arg == null ? "null" : Convert.ToString(arg, CultureInfo.InvariantCulture))) + ")";
        Host.NativeCalls.Add(call);
        Host.Print("[native] " + call);
    }
}

public static class Resources
{
    public static Object Load(string path) => Host.Resource(path);
    public static T Load<T>(string path) where T : Object => Host.Resource(path) as T;
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute
{
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class HeaderAttribute(string header) : Attribute
{
    public readonly string header = header;
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class RangeAttribute(float min, float max) : Attribute
{
    public readonly float min = min;
    public readonly float max = max;
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class RequireComponent(params Type[] types) : Attribute
{
    internal readonly Type[] m_Types = types;
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class ExecuteInEditModeAttribute : Attribute
{
}
