using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    /// <summary>
    /// The start: registers the scenes, loads Home and runs the frames in real time, taking the
    /// user's touches as commands from standard input. Options: --alarm CHARID, --prefs FILE, --offline.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--offline")
                {
                    Application.internetReachability = NetworkReachability.NotReachable;
                }
                else if (i + 1 == args.Length)
                {
                    break;
                }
                else if (args[i] == "--alarm")
                {
                    Host.LaunchCharId = args[i + 1];
                }
                else if (args[i] == "--prefs")
                {
                    Host.PrefsFile = args[i + 1];
                }
            }
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            Host.Output += Console.WriteLine;
            Scenes.registerAll();
            SceneManager.LoadScene(Constants.SCENE_HOME);

            BlockingCollection<string> lines = new BlockingCollection<string>();
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                lines.CompleteAdding();
            });
            reader.IsBackground = true;
            reader.Start();

            Commands commands = new Commands();
            Stopwatch clock = Stopwatch.StartNew();
            while (true)
            {
                long frameStart = clock.ElapsedMilliseconds;
                Host.Step();
                if (!commands.IsWaiting)
                {
                    string line;
                    if (lines.TryTake(out line))
                    {
                        if (!commands.execute(line))
                        {
                            break;
                        }
                    }
                    else if (lines.IsCompleted)
                    {
                        break;
                    }
                }
                int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                int rest = (int) (1000 / rate - (clock.ElapsedMilliseconds - frameStart));
                if (rest > 0)
                {
                    Thread.Sleep(rest);
                }
            }
            return 0;
        }
    }
}
