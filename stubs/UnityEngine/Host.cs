// Stand-in for the Unity player's runtime, driven by the host: scenes, assets, the frame loop, lifecycle messages, coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine;

// A set of roots: a loaded scene, the untitled start scene, the kept roots or the assets.
internal sealed class SceneData(string name)
{
    private static long s_Order;
    public readonly string name = name;
    public readonly List<GameObject> roots = new();

    public void Add(GameObject root)
    {
        root.m_Scene = this;
        root.m_RootOrder = ++s_Order;
        roots.Add(root);
    }

    public void Remove(GameObject root) => roots.Remove(root);
}

public static class Host
{
    private static readonly Dictionary<string, Action> s_Builders = new();
    private static readonly Dictionary<string, Object> s_Resources = new();
    private static readonly Dictionary<(Type, string), MethodInfo> s_Messages = new();
    private static readonly SceneData s_Assets = new("(assets)");
    private static readonly object s_PrintGate = new();
    private static List<SceneData> s_Loaded = new();
    private static SceneData s_Untitled = new("(untitled)");
    private static SceneData s_Kept = new("DontDestroyOnLoad");
    private static SceneData s_Active = s_Untitled;
    private static SceneData s_Building;
    private static List<Coroutine> s_Coroutines = new();
    private static List<Object> s_Doomed = new();
    private static List<Action> s_SceneOps = new();
    private static string s_PrefsFile;
    private static int s_Frame;

    public static event Action<string> Output;
    public static List<string> NativeCalls { get; } = new();
    public static List<string> OpenedUrls { get; } = new();
    public static int VibrateCount { get; set; }
    public static string LaunchCharId { get; set; }
    public static IReadOnlyList<string> LoadedScenes => s_Loaded.Select(scene => scene.name).ToList();

    // Setting it loads the file (no prefs when there is none); null keeps the prefs in memory only.
    public static string PrefsFile
    {
        get => s_PrefsFile;
        set
        {
            s_PrefsFile = value;
            if (value != null)
            {
                PlayerPrefs.Load(value);
            }
        }
    }

    public static void RegisterScene(string name, Action build) => s_Builders[name] = build;
    public static void RegisterResource(string path, Object asset) => s_Resources[path] = asset;
    public static GameObject CreatePrefab(string name) => new(name, s_Assets);

    // Live roots of the loaded scenes, the untitled one and the kept ones, oldest first.
    public static IEnumerable<GameObject> Roots()
        => s_Loaded.Append(s_Untitled).Append(s_Kept).SelectMany(scene => scene.roots).OrderBy(root => root.m_RootOrder).ToList();

    public static void Step()
    {
        s_Frame++;
        Time.Tick();
        List<MonoBehaviour> live = StartPending();
        SendAll(live, "Update");
        RunCoroutines(false);
        SendAll(live, "LateUpdate");
        RunCoroutines(true);
        List<Object> doomed = s_Doomed;
        s_Doomed = new();
        doomed.ForEach(DestroyNow);
        List<Action> ops = s_SceneOps;
        s_SceneOps = new();
        ops.ForEach(op => op());
        StartPending();
    }

    public static void Reset()
    {
        foreach (GameObject root in Roots())
        {
            Kill(root, false);
        }
        s_Loaded = new();
        s_Untitled = new("(untitled)");
        s_Kept = new("DontDestroyOnLoad");
        s_Active = s_Untitled;
        s_Building = null;
        s_Coroutines = new();
        s_Doomed = new();
        s_SceneOps.Clear();
        NativeCalls.Clear();
        OpenedUrls.Clear();
        VibrateCount = 0;
        s_Frame = 0;
        Time.Restart();
        Application.targetFrameRate = -1;
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
    }

    internal static void Print(string line)
    {
        lock (s_PrintGate)
        {
            Output?.Invoke(line);
        }
    }

    internal static void LogException(Exception e)
    {
        string at = e.StackTrace?.Split('\n')[0].Trim();
        Print("[log] exception " + e.GetType().Name + ": " + e.Message + (at != null ? " (" + at + ")" : string.Empty));
    }

    internal static Object Resource(string path) => s_Resources.TryGetValue(path, out Object asset) ? asset : null;

    // Scenes

    internal static SceneData SceneForNewRoot() => s_Building ?? s_Active;

    internal static void QueueScene(string name, Action op)
    {
        if (s_Builders.ContainsKey(name))
        {
            s_SceneOps.Add(op);
        }
        else
        {
            Print("[scene] error: no scene named " + name);
        }
    }

    // Awake for the objects made during the build comes after it, as Unity loads a whole scene first.
    internal static void Load(string name, LoadSceneMode mode)
    {
        SceneData scene = new(name);
        if (mode == LoadSceneMode.Single)
        {
            s_Loaded.Append(s_Untitled).SelectMany(old => old.roots).ToList().ForEach(DestroyNow);
            s_Loaded.Clear();
            s_Active = scene;
        }
        s_Loaded.Add(scene);
        Print("[scene] load " + name + " (" + mode + ")");
        s_Building = scene;
        try
        {
            s_Builders[name]();
        }
        catch (Exception e)
        {
            LogException(e);
        }
        s_Building = null;
        foreach (GameObject root in Roots())
        {
            AwakeTree(root);
        }
    }

    internal static void Unload(string name)
    {
        SceneData scene = s_Loaded.FindLast(s => s.name == name);
        if (scene == null)
        {
            Print("[scene] error: " + name + " is not loaded");
            return;
        }
        Print("[scene] unload " + name);
        scene.roots.ToList().ForEach(DestroyNow);
        s_Loaded.Remove(scene);
        if (s_Active == scene)
        {
            s_Active = s_Loaded.LastOrDefault() ?? s_Untitled;
        }
    }

    internal static void Keep(Object target)
    {
        // Here a child or its component moves its whole root into the kept set. Unity's
        // DontDestroyOnLoad works only on root objects and warns for others.
        GameObject root = (target as GameObject ?? (target as Component)?.gameObject)?.Root();
        if (root?.m_Scene != null && root.m_Scene != s_Assets && root.m_Scene != s_Kept)
        {
            root.m_Scene.Remove(root);
            s_Kept.Add(root);
        }
    }

    // Lifecycle

    // Start for live behaviours not yet started: at the start of a Step for things made between Steps,
    // and at its end for things made during it, so the host never sees a scene before its Start.
    private static List<MonoBehaviour> StartPending()
    {
        List<MonoBehaviour> live = new();
        foreach (GameObject root in Roots())
        {
            Collect(root, live);
        }
        foreach (MonoBehaviour b in live)
        {
            if (!b.m_Started && b.m_Awoken && !b.m_Destroyed && b.isActiveAndEnabled)
            {
                b.m_Started = true;
                Send(b, "Start");
            }
        }
        return live;
    }

    private static void Collect(GameObject go, List<MonoBehaviour> live)
    {
        if (go.m_ActiveSelf)
        {
            live.AddRange(go.m_Components.OfType<MonoBehaviour>().Where(b => b.enabled));
            foreach (Transform child in go.m_Transform.m_Children)
            {
                Collect(child.gameObject, live);
            }
        }
    }

    private static void SendAll(List<MonoBehaviour> live, string message)
    {
        foreach (MonoBehaviour b in live)
        {
            if (b.m_Started && !b.m_Destroyed && b.isActiveAndEnabled)
            {
                Send(b, message);
            }
        }
    }

    // Calls a message declared on the type or a base, private ones too; an exception is printed.
    private static void Send(MonoBehaviour b, string message)
    {
        Type type = b.GetType();
        if (!s_Messages.TryGetValue((type, message), out MethodInfo method))
        {
            for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            }
            s_Messages[(type, message)] = method;
        }
        try
        {
            // The return value is dropped, so an IEnumerator Start or Awake never runs its body
            // here. Unity runs such a Start as a coroutine.
            method?.Invoke(b, null);
        }
        catch (TargetInvocationException e)
        {
            LogException(e.InnerException);
        }
    }

    // Never during a build, on an asset or on an object inactive in the hierarchy.
    private static bool CanAwake(GameObject go)
        => s_Building == null && !go.m_Destroyed && go.activeInHierarchy && go.Root().m_Scene is SceneData scene && scene != s_Assets;

    internal static void TryAwake(MonoBehaviour b)
    {
        if (!b.m_Awoken && CanAwake(b.gameObject))
        {
            b.m_Awoken = true;
            // Only Awake is sent at this point. Unity calls OnEnable right after it.
            Send(b, "Awake");
        }
    }

    internal static void AwakeTree(GameObject go)
    {
        if (CanAwake(go))
        {
            go.m_Components.OfType<MonoBehaviour>().ToList().ForEach(TryAwake);
            go.m_Transform.m_Children.ConvertAll(child => child.gameObject).ForEach(AwakeTree);
        }
    }

    internal static void DestroyLater(Object obj)
    {
        if (obj is not null && !obj.m_Destroyed && !s_Doomed.Contains(obj))
        {
            s_Doomed.Add(obj);
        }
    }

    internal static void DestroyNow(Object obj)
    {
        // A Transform is skipped silently in this stub, where Unity logs an error for it.
        if (obj is null || obj.m_Destroyed || obj is Transform)
        {
            return;
        }
        if (obj is GameObject go)
        {
            go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
            go.Root().m_Scene?.Remove(go);
            Kill(go, true);
            return;
        }
        (obj as Component)?.gameObject?.m_Components.Remove((Component) obj);
        if (obj is MonoBehaviour b && b.m_Awoken)
        {
            Send(b, "OnDestroy");
        }
        obj.m_Destroyed = true;
    }

    private static void Kill(GameObject go, bool sendOnDestroy)
    {
        foreach (Component c in go.m_Components.ToList())
        {
            if (sendOnDestroy && c is MonoBehaviour b && b.m_Awoken)
            {
                Send(b, "OnDestroy");
            }
            c.m_Destroyed = true;
        }
        go.m_Transform.m_Children.ToList().ForEach(child => Kill(child.gameObject, sendOnDestroy));
        go.m_Destroyed = true;
    }

    // Coroutines

    internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
    {
        Coroutine c = new(owner);
        c.m_Stack.Push(routine ?? throw new ArgumentNullException(nameof(routine)));
        s_Coroutines.Add(c);
        Advance(c);
        return c;
    }

    // Runs to the next yield, entering nested IEnumerators; an exception is printed and ends it.
    private static void Advance(Coroutine c)
    {
        while (!c.m_Done)
        {
            IEnumerator top = c.m_Stack.Peek();
            bool more;
            try
            {
                more = top.MoveNext();
            }
            catch (Exception e)
            {
                LogException(e);
                c.m_Done = true;
                return;
            }
            if (!more)
            {
                c.m_Stack.Pop();
                c.m_Done = c.m_Stack.Count == 0;
            }
            else if (top.Current is IEnumerator nested)
            {
                c.m_Stack.Push(nested);
            }
            else
            {
                c.m_Wait = top.Current;
                c.m_Frame = s_Frame;
                c.m_ResumeAt = c.m_Wait is WaitForSeconds seconds ? Time.time + seconds.m_Seconds : 0f;
                return;
            }
        }
    }

    // Not in the frame it yielded in, except WaitForEndOfFrame.
    private static bool Ready(Coroutine c, bool endOfFrame)
    {
        if (c.m_Wait is WaitForEndOfFrame)
        {
            return endOfFrame;
        }
        if (endOfFrame || c.m_Frame >= s_Frame)
        {
            return false;
        }
        return c.m_Wait switch
        {
            WaitForSeconds => Time.time >= c.m_ResumeAt,
            CustomYieldInstruction instruction => !instruction.keepWaiting,
            Coroutine other => other.m_Done,
            _ => true,
        };
    }

    // A coroutine dies with the behaviour that started it.
    private static void RunCoroutines(bool endOfFrame)
    {
        foreach (Coroutine c in s_Coroutines.ToList())
        {
            // Only the owner's destruction ends a coroutine here. Unity also stops a behaviour's
            // coroutines when its GameObject is deactivated.
            c.m_Done |= c.m_Owner.m_Destroyed;
            try
            {
                if (!c.m_Done && Ready(c, endOfFrame))
                {
                    Advance(c);
                }
            }
            catch (Exception e)
            {
                LogException(e);
                c.m_Done = true;
            }
        }
        s_Coroutines.RemoveAll(c => c.m_Done);
    }
}
