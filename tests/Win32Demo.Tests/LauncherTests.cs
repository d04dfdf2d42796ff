/*
 * Drives the launcher dialog from start to finish. Each test stores known settings in the registry
 * through Saved, then opens the dialog modally with Show. Show's timer dismisses any other window
 * that appears and, once a readiness check passes, performs the test's actions on the launcher.
 * After the dialog closes, a fresh Settings reads back what the launcher stored, so each check
 * covers both the visible texts or dialog result and the saved values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Miko2.Interfaces;
using Miko2.Win32Demo;
using Miko2.Win32Demo.Game;
using Xunit;

namespace Win32Demo.Tests
{
    public class LauncherTests
    {
        /// <summary>
        /// Clears the stored key before saving, so a test sees only what its setup sets and nothing
        /// left by an earlier test; with Updates set to No, no first-run question opens.
        /// </summary>
        private static void Saved(Action<Settings> setup)
        {
            TestRegistry.Clear();
            var settings = new Settings();
            setup(settings);
            settings.SaveSettings();
        }

        /// <summary>
        /// Shows the launcher as Program does. A timer answers every message box with the given
        /// button and records its title, then acts on the launcher once it is ready.
        /// </summary>
        private static DialogResult Show(Func<LoaderForm, bool> ready, Action<LoaderForm> act, List<string> boxes, string answer = "No")
        {
            var form = new LoaderForm();
            var clock = Stopwatch.StartNew();
            var done = false;
            // A Windows Forms timer ticks on this thread through the message loop that ShowDialog
            // runs, and it keeps ticking while a nested modal window runs its own loop, so the
            // handler can answer boxes the launcher opens.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList())
                {
                    boxes.Add(box.Text);
                    // First throws if the box has no button with the answer text, so every box
                    // must offer that button.
                    box.Controls.OfType<Button>().First(b => b.Text == answer).PerformClick();
                    // Only one window is answered per tick, and the actions run only on a tick
                    // that finds no other window open.
                    return;
                }
                // The actions run once, either when the readiness check passes or after 20 seconds
                // whatever it says, so a check that never passes still lets the dialog close.
                if (!done && form.Visible && (ready(form) || clock.Elapsed.TotalSeconds > 20))
                {
                    done = true;
                    act(form);
                }
            };
            timer.Start();
            var result = form.ShowDialog();
            timer.Stop();
            return result;
        }

        private static T Control<T>(LoaderForm form, string name)
        {
            // Looks the member up by its field name, so renaming a control's field breaks these
            // tests.
            return Game.Private<T>(form, name);
        }

        [Fact]
        public void LanguageChoiceSwitchesTheTextsAndIsSaved()
        {
            Saved(s => { s.Updates = Settings.UpdatesType.No; s.Language = UILanguage.Japanese; });
            var titles = new List<string>();

            // f => true acts on the first tick with the launcher visible and no other window open.
            Show(f => true, form =>
            {
                titles.Add(form.Text);
                Control<RadioButton>(form, "radioButtonEnglish").PerformClick();
                // Right after the click, both the form title and the cancel button's caption must
                // already be English.
                titles.Add(form.Text + "/" + Control<Button>(form, "buttonCancel").Text);
                Control<Button>(form, "buttonCancel").PerformClick();
            }, new List<string>());

            Assert.Equal(new[] { "巫女学校～２年生(体験版)", "Miko Gakkou: Second Year (demo)/Exit" }, titles);
            // The choice is stored even though the launcher was left with the cancel button.
            Assert.Equal(UILanguage.English, new Settings().Language);
        }

        [Theory]
        [InlineData("buttonStartFullScreen", DialogResult.OK, Settings.WindowModeType.FullScreen)]
        [InlineData("buttonStartWide", DialogResult.OK, Settings.WindowModeType.Wide)]
        [InlineData("buttonStartSquare", DialogResult.OK, Settings.WindowModeType.Square)]
        [InlineData("buttonCancel", DialogResult.Cancel, Settings.WindowModeType.Square)]
        public void StartButtonsSaveTheirModeAndCloseWithOKWhileExitCancels(string button, DialogResult result, Settings.WindowModeType mode)
        {
            Saved(s => { s.Updates = Settings.UpdatesType.No; s.WindowMode = Settings.WindowModeType.Square; });

            // Each start button closes with OK and stores its mode; cancel closes with Cancel and
            // leaves the stored Square untouched, which is why that row expects Square.
            Assert.Equal(result, Show(f => true, form => Control<Button>(form, button).PerformClick(), new List<string>()));
            Assert.Equal(mode, new Settings().WindowMode);
        }

        [Fact]
        public void TheFirstRunQuestionIsAskedOnceAndSavedAndTheCheckboxTogglesIt()
        {
            // NotSet makes the launcher ask the first-run question as it opens, and Show answers
            // it with the default No.
            Saved(s => { s.Updates = Settings.UpdatesType.NotSet; s.Language = UILanguage.English; });
            var boxes = new List<string>();
            var saved = new List<Settings.UpdatesType>();

            Show(f => true, form =>
            {
                // Read before any toggle, the No answer is already saved; each toggle is saved at
                // once, giving No, Yes, No.
                saved.Add(new Settings().Updates);
                var checkBox = Control<CheckBox>(form, "checkBoxCheckUpdates");
                checkBox.Checked = !checkBox.Checked;
                saved.Add(new Settings().Updates);
                checkBox.Checked = !checkBox.Checked;
                saved.Add(new Settings().Updates);
                form.Close();
            }, boxes);

            Assert.Equal(new[] { "Updates" }, boxes);
            Assert.Equal(new[] { Settings.UpdatesType.No, Settings.UpdatesType.Yes, Settings.UpdatesType.No }, saved.ToArray());

            boxes.Clear();
            // With No now stored, a second launch asks nothing.
            Show(f => true, form => form.Close(), boxes);
            Assert.Empty(boxes);
        }

        [Theory]
        [InlineData("1.05_demo", true)]
        [InlineData("1.04_demo", false)]
        public void AnUpdateReplyOfOneWithALinkAsksToOpenTheDownloadPage(string latestVersion, bool asks)
        {
            Saved(s => { s.Updates = Settings.UpdatesType.Yes; s.Language = UILanguage.English; });
            // The server is stopped in the finally block so its port is released even when the
            // launcher throws.
            var server = UpdateServer.Program.Start(18093, latestVersion, "http://127.0.0.1:18093/download");
            var boxes = new List<string>();
            try
            {
                // Acts once the launcher's private updateConfirmed flag is set, or after the
                // 20-second fallback, then closes the launcher.
                Show(form => Game.Private<bool>(form, "updateConfirmed"), form => form.Close(), boxes);
            }
            finally
            {
                server.Stop();
            }

            // With 1.05_demo exactly one box titled Update opens and is answered No; with
            // 1.04_demo none opens.
            Assert.Equal(asks ? new[] { "Update" } : new string[0], boxes);
        }
    }
}
