using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using backend;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The game as the player starts it, against the game server stand-in on a free port.
    public abstract class GameTest : EngineTest
    {
        protected readonly GameServer.Server Server;
        protected readonly List<string> Requests = new List<string>();

        protected GameTest() : this(null)
        {
        }

        // The game server with that game data file (null: the stand-in's own), which it reads and deletes.
        protected GameTest(string gameData)
        {
            Server = new GameServer.Server(gameData);
            if (gameData != null)
            {
                System.IO.File.Delete(gameData);
            }
            Server.Log = line =>
            {
                lock (Requests)
                {
                    if (line.StartsWith("-> "))
                    {
                        Requests.Add(line.Substring(3));
                    }
                }
            };
            Server.Start(0);
        }

        public override void Dispose()
        {
            Application.Quit();
            Engine.Step(Player.Player.FrameTime);
            Facebook.Unity.FB.LogOut();
            Server.Stop();
            base.Dispose();
        }

        protected static User User { get { return UserManager.Instance.User; } }

        // The Main of this start (an earlier start's is destroyed) has an account signed in.
        protected static bool LoggedIn { get { return Main.Instance && Main.Instance.AccountLogin; } }

        protected int Sent(string action)
        {
            lock (Requests)
            {
                return Requests.Count(r => r == action);
            }
        }

        // A start of the game with the data folder as the last run left it: a new process, so
        // the singletons made on first use and the caps' texture cache are gone too.
        protected void StartGame()
        {
            PogsSpawner.ClearTextureFromCache();
            typeof(GlobalDataManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(FacebookManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Engine.Reset(DataPath);
            Player.Scenes.Register("127.0.0.1", Server.Port);
            UnityEngine.SceneManagement.SceneManager.LoadScene("LoaderScene");
        }

        // Runs frames, paced so that the server's answers arrive in game time, until the condition holds.
        protected void Until(Func<bool> condition, string what, float frameTime = Player.Player.FrameTime)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed.TotalSeconds < 60, "timed out waiting for " + what);
                Engine.Step(frameTime);
                Thread.Sleep(5);
            }
        }

        // A person clicks what has been on screen for a frame, so its Start has run.
        protected void Click(string name)
        {
            Engine.Step(Player.Player.FrameTime);
            Assert.Equal("clicked " + name, Player.Player.Click(name));
        }

        protected void UntilMainScreen()
        {
            Until(() => PogsManager.Instance != null && PogsManager.Instance.MatchStarted && MainSceneUIManager.Instance.Inited, "the main screen");
        }

        // The text of the last active Text of that name.
        protected static string TextOf(string name)
        {
            return UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>().Last(t => t.name == name).text;
        }

        // The person's finger, pressed and lifted at a screen point, one frame each.
        protected static void Touch(float x, float y)
        {
            foreach (Action step in Player.Player.Touch(new[] { new Vector3(x, y) }))
            {
                step();
                Engine.Step(Player.Player.FrameTime);
            }
        }

        protected bool Shows(string name)
        {
            return UnityEngine.Object.FindObjectsOfType<GameObject>().Any(o => o.name == name);
        }

        protected void RegisterGuest()
        {
            StartGame();
            Until(() => Shows("GuestButton"), "the welcome popup");
            Click("GuestButton");
            Until(() => Shows("ContinueButton"), "the guest account popup");
            Click("ContinueButton");
            Until(() => LoggedIn, "the guest's registration");
        }
    }
}
