// The start: plays the Unity player's part. `dotnet run --project player -- HOST PORT` opens
// LoaderScene and runs frames until the game quits, reading a person's commands from standard input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// Starts the game from the command line and then runs a fixed-step frame loop until
    /// Engine.QuitRequested is set. First it parses the host and port, resets the engine, registers
    /// the scene builders and loads LoaderScene. A background thread moves each line of standard
    /// input into a thread-safe queue. Each frame does at most one thing before stepping the
    /// engine: it runs a queued gesture step if there is one, and otherwise takes one command once
    /// the previous command's wait has passed.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // With anything other than exactly two arguments, the usage line is printed and the
            // program returns exit code 2 before the engine is touched.
            if (args.Length != 2)
            {
                System.Console.Error.WriteLine("usage: player HOST PORT");
                return 2;
            }
            Engine.Reset(Application.persistentDataPath);
            // The port is parsed with the invariant culture, so a port that is not a number throws
            // FormatException before any scene loads.
            Scenes.Register(args[0], int.Parse(args[1], CultureInfo.InvariantCulture));
            UnityEngine.SceneManagement.SceneManager.LoadScene("LoaderScene");

            BlockingCollection<string> commands = new BlockingCollection<string>();
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = System.Console.ReadLine()) != null)
                {
                    commands.Add(line);
                }
                // When input ends, ReadLine returns null and a final quit is queued, so the game
                // quits after the commands that came before it.
                commands.Add("quit");
            });
            // As a background thread, the reader does not keep the process alive while it is
            // blocked in ReadLine.
            reader.IsBackground = true;
            reader.Start();

            Stopwatch clock = Stopwatch.StartNew();
            double waitUntil = 0;
            while (!Engine.QuitRequested)
            {
                string command;
                // Gesture steps come ahead of commands. For example, a touch through three points
                // queues a press, two moves and a lift, which take four frames, and no command
                // runs during them.
                if (Gesture.Count > 0)
                {
                    Gesture.Dequeue()();
                }
                else if (clock.Elapsed.TotalSeconds >= waitUntil && commands.TryTake(out command))
                {
                    // Only wait returns a nonzero delay. At 3.0 s, "wait 1.5" sets waitUntil to
                    // 4.5, and the next command is taken on the first frame at or after 4.5 s of
                    // real time.
                    waitUntil = clock.Elapsed.TotalSeconds + Run(command);
                }
                // The engine always advances 0.02 s per frame, while waits are measured on the
                // real-time stopwatch; each frame also sleeps 20 ms on top of its own work.
                Engine.Step(Player.FrameTime);
                Thread.Sleep((int)(Player.FrameTime * 1000));
            }
            return 0;
        }

        // A touch's steps, one a frame.
        private static readonly Queue<Action> Gesture = new Queue<Action>();

        // Runs one command; returns how long to wait before the next one.
        private static double Run(string command)
        {
            // The command is split into at most three words, so the text given to type keeps its
            // spaces: "type Name hello world" gives Name and "hello world".
            string[] words = command.Trim().Split(new[] { ' ' }, 3);
            switch (words[0])
            {
                case "touch":
                    // The coordinates can run past three words, so the command is split again in
                    // full. "touch 1 2 3 4" gives xy = [1, 2, 3, 4], which is two points.
                    float[] xy = command.Trim().Split(' ').Skip(1).Select(word => float.Parse(word, CultureInfo.InvariantCulture)).ToArray();
                    if (xy.Length < 2 || xy.Length % 2 != 0)
                    {
                        Say("touch X Y [X Y ...]");
                        break;
                    }
                    // Each x, y pair becomes a Vector3 with z = 0.
                    foreach (Action step in Player.Touch(Enumerable.Range(0, xy.Length / 2).Select(i => new Vector3(xy[2 * i], xy[2 * i + 1])).ToArray()))
                    {
                        Gesture.Enqueue(step);
                    }
                    Say("touched");
                    break;
                case "flip":
                    Say(words.Length > 1 ? Player.Flip(int.Parse(words[1], CultureInfo.InvariantCulture)) : "flip COUNT");
                    break;
                case "click":
                    Say(words.Length > 1 ? Player.Click(words[1]) : "click NAME");
                    break;
                case "type":
                    Say(words.Length > 2 ? Player.Type(words[1], words[2]) : "type NAME TEXT");
                    break;
                case "show":
                    Say(Player.Show());
                    break;
                case "tutorial":
                    Say(words.Length > 1 ? Player.Tutorial(words[1]) : "tutorial TRIGGER");
                    break;
                case "wait":
                    return words.Length > 1 ? double.Parse(words[1], CultureInfo.InvariantCulture) : 1;
                case "pause":
                case "resume":
                    // Pause passes true and resume passes false to the same call.
                    Engine.Pause(words[0] == "pause");
                    break;
                case "quit":
                    Application.Quit();
                    break;
                // A blank line trims to an empty first word and is ignored without a reply.
                case "":
                    break;
                default:
                    Say("commands: click NAME, type NAME TEXT, touch X Y [X Y ...], flip COUNT, show, tutorial TRIGGER, wait SECONDS, pause, resume, quit");
                    break;
            }
            return 0;
        }

        private static void Say(string text)
        {
            System.Console.WriteLine("> " + text);
        }
    }
}
