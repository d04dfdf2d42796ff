/*
 * Runs the real game from tests: GameManager is built and initialized against a pack made once
 * from the data folder, its private form and state are pulled out by reflection, and each Frame
 * pumps window messages and calls the private GameLoop once. Tests wait on the menu section
 * derived from the timeline's frame and tags, and press keys through the form's protected key
 * handlers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Miko2.Game;
using Miko2.Win32Demo;
using Miko2.Win32Demo.Game;

namespace Win32Demo.Tests
{
    /// <summary>
    /// The program as Program.Main joins it (GameManager with its window, devices and the built
    /// pack), stepped one GameLoop at a time, with keys sent to the window's KeyDown and KeyUp.
    /// </summary>
    public sealed class Game : IDisposable
    {
        /// <summary>
        /// Built once per test run, when the class is first used, into a fresh temporary folder
        /// that every Game then shares.
        /// </summary>
        public static readonly string PackFolder = BuildPack();

        public readonly GameManager Manager;
        public readonly MainForm Form;
        public readonly GameState State;
        private readonly MethodInfo gameLoop = typeof(GameManager).GetMethod("GameLoop", BindingFlags.NonPublic | BindingFlags.Instance);

        public Game(Action<Settings> setup = null)
        {
            TestRegistry.Clear();
            var settings = new Settings { WindowMode = Settings.WindowModeType.Wide, Language = Miko2.Interfaces.UILanguage.English };
            // Runs after the defaults so it can override them, and before saving so its changes
            // are what gets saved.
            setup?.Invoke(settings);
            settings.SaveSettings();
            settings.SaveScores();

            // Set before GameManager is created so its files resolve against the built pack.
            Environment.CurrentDirectory = PackFolder;
            Manager = new GameManager();
            Manager.Initialize();
            Form = Private<MainForm>(Manager, "MainForm");
            State = Private<GameState>(Manager, "GameState");
            Form.Show();
        }

        public static string DataFolder
        {
            get
            {
                var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                // Walks up from the test binaries to the first folder holding data/levels; if
                // there is none, Parent becomes null past the root and this throws.
                while (!Directory.Exists(Path.Combine(folder.FullName, "data", "levels")))
                    folder = folder.Parent;
                return Path.Combine(folder.FullName, "data");
            }
        }

        private static string BuildPack()
        {
            var folder = Path.Combine(Path.GetTempPath(), "win32demo-pack-" + Guid.NewGuid().ToString("N"));
            Miko2.DataBuilder.Program.Build(DataFolder, folder);
            return folder;
        }

        public static T Private<T>(object owner, string name)
        {
            var flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
            var field = owner.GetType().GetField(name, flags);
            // A field wins over a property of the same name; private members of base classes
            // aren't found, and a name matching neither throws NullReferenceException.
            return (T)(field != null ? field.GetValue(owner) : owner.GetType().GetProperty(name, flags).GetValue(owner));
        }

        public bool Closed => Form.IsDisposed;

        /// <summary>The menu tag whose section the menu timeline is in.</summary>
        public string Tag
        {
            get
            {
                var frame = Private<int>(State, "currentMenuFrameNumber");
                var tags = Private<System.Collections.Generic.Dictionary<string, int>>(State, "menuTags");
                // The tag with the largest frame not past the current one: title at 0 and m_start
                // at 100 give m_start at frame 150 and title at 99; no tags give an empty string.
                return tags == null ? "" : tags.Where(t => t.Value <= frame).OrderBy(t => t.Value).Select(t => t.Key).LastOrDefault() ?? "";
            }
        }

        public void Frame()
        {
            // Messages first, so key events and window-state changes reach their handlers before
            // the loop runs; the sleep lets clock-driven stubs advance.
            Application.DoEvents();
            if (!Closed)
                gameLoop.Invoke(Manager, null);
            Thread.Sleep(4);
        }

        public void RunUntil(Func<bool> done, double seconds = 15, Action eachFrame = null)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                if (clock.Elapsed.TotalSeconds > seconds)
                    throw new TimeoutException("still at " + Tag + ", holding " + string.Join(",", Manager.CurrentResources.Keys) + (State.MenuTimingProvider.IsPlaying ? "" : ", paused"));
                eachFrame?.Invoke();
                Frame();
            }
        }

        public void Press(Keys key)
        {
            // Each edge gets its own frame, so the game sees the key held in one frame and
            // released in the next.
            Send("OnKeyDown", key);
            Frame();
            Send("OnKeyUp", key);
            Frame();
        }

        /// <summary>Presses a key once the menu waits in the given section, then waits for the next.</summary>
        public void Step(string at, Keys key, string next)
        {
            At(at);
            Press(key);
            RunUntil(() => Tag == next);
        }

        /// <summary>Waits for the title, then goes on to the main menu.</summary>
        public void ToMainMenu()
        {
            RunUntil(() => Tag.StartsWith("title"));
            // The current title tag is passed as the section to wait in, so the press waits until
            // the title has stopped playing.
            Step(Tag, Keys.Return, "m_start");
        }

        /// <summary>Waits until the menu rests in the given section, its events run.</summary>
        public void At(string tag)
        {
            RunUntil(() => Tag == tag && !State.MenuTimingProvider.IsPlaying);
        }

        private void Send(string method, Keys key)
        {
            // Calls Control's protected OnKeyDown or OnKeyUp, which raise the KeyDown and KeyUp
            // events the keyboard stub listens to.
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, new object[] { new KeyEventArgs(key) });
        }

        public void Dispose()
        {
            if (!Closed)
                Form.Close();
            Manager.Release();
        }
    }
}
