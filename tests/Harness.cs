/*
 * Provides the base for every test. The first constructor starts the server replacement on a free
 * loopback port, routes all HTTP through it as a proxy, captures Host output lines and registers
 * the scene builders. Every constructor then resets the host, phone storage and static scene
 * state. Frame helpers advance real time by calling Host.Step and sleeping 5 ms, polling a
 * condition until a deadline and reporting the screen dump on timeout. Server helpers reach the
 * same replacement through one shared HttpClient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using AppServer;
using Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the app as the Player joins it: the server replacement in-process on a loopback port
/// reached through the default proxy, the Player's scene builders, frames in real time.
/// Each test starts from a fresh engine, phone storage and app state.
/// </summary>
public abstract class AppTest : IDisposable
{
    /// <summary>
    /// Guards the one-time startup so only one constructor performs it.
    /// </summary>
    private static readonly object s_Lock = new object();
    private static bool s_Started;
    protected static int s_Port;
    protected static readonly List<string> s_Output = new List<string>();
    protected static HttpClient s_Http;

    protected readonly Commands m_Commands = new Commands();

    protected AppTest()
    {
        lock (s_Lock)
        {
            if (!s_Started)
            {
                // Binding to port 0 lets the OS choose a free port. The number is read, the probe
                // is released, and the server is started on it.
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                s_Port = ((IPEndPoint) probe.LocalEndpoint).Port;
                probe.Stop();
                AppServerHost.Start(s_Port);
                // Every host name used by the tests, such as the api and img domains, is sent
                // through this proxy to the in-process server.
                WebProxy proxy = new WebProxy("http://127.0.0.1:" + s_Port);
                HttpClient.DefaultProxy = proxy;
                WebRequest.DefaultWebProxy = proxy;
                s_Http = new HttpClient(new HttpClientHandler { Proxy = proxy });
                // Lines are appended under the list's own lock, the same lock that output() and
                // the constructor take.
                Host.Output += line => { lock (s_Output) { s_Output.Add(line); } };
                Scenes.registerAll();
                s_Started = true;
            }
        }
        // Static scene fields live for the whole process, so each test clears the ones the scenes
        // read before it starts.
        Host.Reset();
        PlayerPrefs.DeleteAll();
        lock (s_Output) { s_Output.Clear(); }
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Host.LaunchCharId = null;
        ChatScene.s_Character = null;
        FriendListScene.s_Characters.Clear();
        DialScene.s_IsInDialScene = false;
        LocalPushNotification.s_CheckingCharId = true;
    }

    public void Dispose()
    {
        Host.Reset();
    }

    #region Frames and screen

    protected static void frames(double seconds)
    {
        // Each pass steps one frame and then sleeps 5 ms, so 0.5 s runs at most about 100 frames.
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (DateTime.Now < end)
        {
            Host.Step();
            Thread.Sleep(5);
        }
    }

    protected static void until(Func<bool> condition, double seconds = 15)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        bool met;
        // The condition is checked before each step, so one that is already true returns without
        // stepping. met keeps the last result, so a condition that turns true on the final check
        // still passes.
        while (!(met = condition()) && DateTime.Now < end)
        {
            Host.Step();
            Thread.Sleep(5);
        }
        // On timeout the failure message carries the screen dump and all captured output.
        Assert.True(met, "timed out; screen:\n" + Commands.screen() + "\noutput:\n" + output());
    }

    protected static string output()
    {
        lock (s_Output) { return string.Join("\n", s_Output); }
    }

    protected static string screen()
    {
        return Commands.screen();
    }

    protected static void untilShown(string text, double seconds = 15)
    {
        until(() => screen().Contains(text), seconds);
    }

    protected static List<T> all<T>() where T : Component
    {
        List<T> found = new List<T>();
        // Walks every root depth first, adding each GameObject's first T before visiting its
        // children.
        foreach (GameObject root in Host.Roots().ToList())
        {
            collect(root.transform, found);
        }
        return found;
    }

    private static void collect<T>(Transform parent, List<T> found) where T : Component
    {
        T component = parent.GetComponent<T>();
        if (component != null)
        {
            found.Add(component);
        }
        for (int i = 0; i < parent.childCount; i++)
        {
            collect(parent.GetChild(i), found);
        }
    }

    protected static bool loaded(string scene)
    {
        return Host.LoadedScenes.Contains(scene);
    }

    protected void tap(string name)
    {
        // Keeps retrying for up to 5 s, stepping frames until Commands.tap reports success,
        // because the target may not be built yet.
        until(() => m_Commands.tap(name), 5);
    }

    protected void type(string field, string text)
    {
        // Typing is not retried: the field must already exist.
        Assert.True(m_Commands.type(field, text));
    }

    #endregion

    #region Server and phone storage

    private static int s_UserCount;

    /// <summary>
    /// A user registered on the server replacement, saved on the phone as the app saves it.
    /// </summary>
    protected static string[] registerUser(string name = "テスト")
    {
        // A counter plus the current seconds and milliseconds keep login ids distinct across tests
        // and runs, for example user3 followed by five digits.
        string id = "user" + Interlocked.Increment(ref s_UserCount) + DateTime.Now.ToString("ssfff");
        string password = "password1";
        // Registration has no token yet, so post adds no token header.
        string json = post("/api/v1/user-entry", null, "login_id", id, "password", password, "full_name", name);
        RegisterResultEntity entity = JsonUtility.FromJson<RegisterResultEntity>(json);
        DBManager.prepareDbForTheFirstTime();
        DBManager.setValue(Constants.PLAYER_PREFS_READ_TERMS_OF_USE, Constants.Completion.TRUE);
        DBManager.setValue(Constants.PLAYER_PREFS_LOGGED_IN, Constants.Completion.TRUE);
        DBManager.saveUserInfo(entity, password);
        // Returns the login id, the password and the server's token, in that order.
        return new[] { id, password, entity.data.result.token_id };
    }

    protected static string get(string path, string token)
    {
        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, "http://api.chatapp.example" + path);
        request.Headers.Add("token-id", token);
        // Send and .Result block the test thread until the in-process server replies.
        return s_Http.Send(request).Content.ReadAsStringAsync().Result;
    }

    protected static string post(string path, string token, params string[] fields)
    {
        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, "http://api.chatapp.example" + path);
        if (token != null)
        {
            request.Headers.Add("token-id", token);
        }
        Dictionary<string, string> form = new Dictionary<string, string>();
        // Fields pair up as name then value. A trailing unpaired name is dropped, and a repeated
        // name keeps its last value.
        for (int i = 0; i + 1 < fields.Length; i += 2)
        {
            form[fields[i]] = fields[i + 1];
        }
        request.Content = new FormUrlEncodedContent(form);
        return s_Http.Send(request).Content.ReadAsStringAsync().Result;
    }

    /// <summary>
    /// Starts the app at Home and waits for the scene it routes to.
    /// </summary>
    protected static void start(string expectedScene)
    {
        // Loading Home lets the app's own routing pick the scene, which depends on the storage
        // flags set beforehand.
        SceneManager.LoadScene(Constants.SCENE_HOME);
        until(() => loaded(expectedScene));
    }

    /// <summary>
    /// さくら's greeting and notices already seen, so the chat opens quiet.
    /// </summary>
    protected void openQuietChat()
    {
        registerUser("太郎");
        markChatSeen();
        start(Constants.SCENE_FRIEND_LIST);
        tap("さくら");
        until(() => loaded(Constants.SCENE_CHAT));
    }

    protected static void markChatSeen()
    {
        DBManager.setValue(Constants.PLAYER_PREFS_CHARACTER_FIRST_CHAT + "1", Constants.Completion.TRUE);
        // Marks notices 1 to 4 of character 1 as read; the friend list tests expect four notices
        // for it.
        for (int id = 1; id <= 4; id++)
        {
            MessageQueueHelper.getInstance().addReadNotification("1", id);
        }
    }

    #endregion
}
