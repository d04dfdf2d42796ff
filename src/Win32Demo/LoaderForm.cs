/*
 * Runs the launcher dialog where the user picks the interface language and a screen mode, and
 * where an optional update check happens. Loader_Load loads Settings, shows the stored language
 * and asks about updates once. The start buttons save the chosen mode and set DialogResult, which
 * closes the form when it is shown modally. CheckForUpdates sends an asynchronous GET;
 * FinishedReading runs on a callback thread and stores the reply in updateString under
 * updateStringLock. timerUpdate_Tick polls that string on the UI thread and may offer a download
 * page.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows.Forms;

using Miko2.Interfaces;
using Miko2.Win32Demo.Game;

namespace Miko2.Win32Demo
{
    public partial class LoaderForm : Form
    {
        /// <summary>
        /// Set before the request is sent, so at most one request is made per form instance, even
        /// if it fails.
        /// </summary>
        private bool   updateChecked;
        /// <summary>
        /// Set once a non-empty reply is seen; the next tick then stops the timer.
        /// </summary>
        private bool   updateConfirmed;
        /// <summary>
        /// Written by the response callback and read by the timer, always under updateStringLock;
        /// empty means no reply has been stored.
        /// </summary>
        private string updateString;
        private object updateStringLock;
        /// <summary>
        /// Cleared when the user picks a button, so the timer shows no update prompt after a choice
        /// is made.
        /// </summary>
        private bool formActive;

        private Settings settings;

        public LoaderForm()
        {
            InitializeComponent();
            this.updateChecked = false;
            this.updateConfirmed = false;
            this.formActive = true;

            this.updateString = "";
            this.updateStringLock = new object();
        }

        private void Loader_Load( object sender, EventArgs e )
        {
            // Must exist before the radio buttons below are checked, because their CheckedChanged
            // handlers write to settings.
            this.settings = new Settings();

            // Determine which of the radio buttons to select.
            if( settings.Language == UILanguage.English )
            {
                // Setting Checked raises radioButtonEnglish_CheckedChanged, which saves the same
                // language again and refreshes the texts.
                this.radioButtonEnglish.Checked = true;
            }
            else
            {
                this.radioButtonJapanese.Checked = true;
            }

            // Applies the stored language directly rather than relying on a CheckedChanged event
            // having fired.
            this.UpdateUILanguage();

            // NotSet means the user has not been asked yet. The answer is saved, so the question
            // is asked only once.
            if( settings.Updates == Settings.UpdatesType.NotSet )
            {
                // Ask the user if they want to enable updates or not.
                if( settings.Language != UILanguage.Japanese )
                {
                    // English
                    if( MessageBox.Show( "Automatically check for updates?", "Updates", MessageBoxButtons.YesNo, MessageBoxIcon.Question ) == DialogResult.Yes )
                    {
                        settings.Updates = Settings.UpdatesType.Yes;
                    }
                    else
                    {
                        settings.Updates = Settings.UpdatesType.No;
                    }
                }
                else
                {
                    // Japanese
                    if( MessageBox.Show( "アップデートを自動的にチェック？", "アップデート", MessageBoxButtons.YesNo, MessageBoxIcon.Question ) == DialogResult.Yes )
                    {
                        settings.Updates = Settings.UpdatesType.Yes;
                    }
                    else
                    {
                        settings.Updates = Settings.UpdatesType.No;
                    }
                }
                // Saving here makes the stored answer no longer NotSet, so this prompt is skipped
                // on later runs.
                settings.SaveSettings();
            }

            if( settings.Updates == Settings.UpdatesType.Yes )
            {
                // Checking the box raises checkBoxCheckUpdates_CheckedChanged, which also calls
                // CheckForUpdates; the call that follows then returns at once because
                // updateChecked is already true.
                this.checkBoxCheckUpdates.Checked = true;
                this.CheckForUpdates();
            }
        }

        private void UpdateUILanguage()
        {
            if( settings.Language == UILanguage.English )
            {
                this.Text = "Miko Gakkou: Second Year (demo)";

                this.groupBoxLanguage.Text = "Language";
                this.groupBoxScreen.Text = "Screen mode";
                this.buttonStartFullScreen.Text = "Full screen";
                this.buttonStartWide.Text = "Window (wide)";
                this.buttonStartSquare.Text = "Window (square)";
                this.checkBoxCheckUpdates.Text = "Automatically check for updates";

                this.buttonCancel.Text = "Exit";
            }
            else
            {
                // Japanese
                this.Text = "巫女学校～２年生(体験版)";

                this.groupBoxLanguage.Text = "言語";
                this.groupBoxScreen.Text = "ゲームモード選択";
                this.buttonStartFullScreen.Text = "フルスクリーン";
                this.buttonStartWide.Text = "ウィンドウ(ワイド)";
                this.buttonStartSquare.Text = "ウィンドウ(四角)";
                this.checkBoxCheckUpdates.Text = "アップデートを自動的にチェック";
                this.buttonCancel.Text = "終了";
            }
        }

        private void buttonStartFullScreen_Click( object sender, EventArgs e )
        {
            settings.WindowMode = Settings.WindowModeType.FullScreen;
            settings.SaveSettings();
            DialogResult = DialogResult.OK;
            this.formActive = false;
        }

        private void buttonStartWide_Click( object sender, EventArgs e )
        {
            settings.WindowMode = Settings.WindowModeType.Wide;
            settings.SaveSettings();
            DialogResult = DialogResult.OK;
            this.formActive = false;
        }

        private void buttonStartSquare_Click( object sender, EventArgs e )
        {
            settings.WindowMode = Settings.WindowModeType.Square;
            settings.SaveSettings();
            DialogResult = DialogResult.OK;
            this.formActive = false;
        }

        private void checkBoxCheckUpdates_CheckedChanged( object sender, EventArgs e )
        {
            // Unchecking saves No but does not stop a request already sent; timerUpdate_Tick tests
            // settings.Updates again before prompting, so the prompt is still suppressed.
            settings.Updates = checkBoxCheckUpdates.Checked ? Settings.UpdatesType.Yes : Settings.UpdatesType.No;
            settings.SaveSettings();

            if( settings.Updates == Settings.UpdatesType.Yes )
            {
                // The box is already checked here, so this assignment raises no further event and
                // does not recurse.
                this.checkBoxCheckUpdates.Checked = true;
                this.CheckForUpdates();
            }
        }

        private void buttonCancel_Click( object sender, EventArgs e )
        {
            DialogResult = DialogResult.Cancel;
            this.formActive = false;
        }

        private void CheckForUpdates()
        {
            // Any failure, such as a missing or invalid UpdateAddress value, is swallowed, and
            // updateString stays empty.
            try
            {
                // Only read once per run.
                if( this.updateChecked )
                {
                    return;
                }
                this.updateChecked = true;

                var request = (HttpWebRequest) WebRequest.Create( ConfigurationManager.AppSettings["UpdateAddress"] );

                request.Method = "get";

                // FinishedReading is invoked on a thread-pool thread, so it touches no controls
                // and only writes the shared string under the lock.
                request.BeginGetResponse( FinishedReading, request );
            }
            catch( Exception )
            {
            }
        }

        private void FinishedReading( IAsyncResult result )
        {
            try
            {
                var request = (HttpWebRequest) result.AsyncState;

                // Any HTTP or network error is thrown here and swallowed below, leaving
                // updateString empty.
                var response = request.EndGetResponse( result );

                using( var stream = new StreamReader( response.GetResponseStream() ) )
                {
                    lock( this.updateStringLock )
                    {
                        this.updateString = stream.ReadToEnd();
                    }
                }
            }
            catch( Exception )
            {
            }
        }

        /// <summary>
        /// The designer enables the timer from the start with its default interval, so it polls
        /// even when updates are off, until a reply arrives.
        /// </summary>
        private void timerUpdate_Tick( object sender, EventArgs e )
        {
            if( this.updateConfirmed )
            {
                this.timerUpdate.Enabled = false;
                return;
            }

            try
            {
                string localString;
                lock( this.updateStringLock )
                {
                    localString = this.updateString;
                }

                // With no reply yet, or a failed or empty one, the method returns and the next
                // tick tries again.
                if( localString == "" )
                {
                    return;
                }
                else
                {
                    // Set before parsing, so a malformed reply is handled only once; any exception
                    // it causes is caught and the next tick disables the timer.
                    this.updateConfirmed = true;
                }

                // The reply is split on spaces: a first field of "1" flags an update and the
                // second field is the address. For example "1 <address>" gives data[0] = "1" and
                // data[1] = "<address>"; a reply of just "1" makes data[1] throw, which is caught.
                string[] data = localString.Split( " ".ToCharArray() );

                if( data[0] == "1" )
                {
                    // Check the user settings.
                    if( settings.Updates == Settings.UpdatesType.Yes )
                    {
                        string message, title;
                        var updateLink = data[1];
                        if( settings.Language == UILanguage.Japanese )
                        {
                            message = "巫女学校～２年生（体験版）のアップデートはあります！ダウンロードページに移動？";
                            title = "アップデート";
                        }
                        else
                        {
                            message = "There is an update available for this demo. Go to download page?";
                            title = "Update";
                        }
                        Uri updateUri;
                        // The && chain short-circuits, so the question is shown only while the
                        // form is active and the address parses as an absolute http or https URI.
                        if( this.formActive
                            && Uri.TryCreate( updateLink, UriKind.Absolute, out updateUri )
                            && ( updateUri.Scheme == Uri.UriSchemeHttp || updateUri.Scheme == Uri.UriSchemeHttps )
                            && MessageBox.Show( message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question ) == DialogResult.Yes )
                        {
                            // The normalised absolute URI is passed to the shell to open, not the
                            // raw reply text.
                            Process.Start( updateUri.AbsoluteUri );
                        }
                    }
                }
            }
            catch( Exception )
            {
            }
        }

        private void radioButtonJapanese_CheckedChanged( object sender, EventArgs e )
        {
            // Saves the choice at once and relabels every control through UpdateUILanguage.
            settings.Language = UILanguage.Japanese;
            settings.SaveSettings();
            this.UpdateUILanguage();
        }

        private void radioButtonEnglish_CheckedChanged( object sender, EventArgs e )
        {
            settings.Language = UILanguage.English;
            settings.SaveSettings();
            this.UpdateUILanguage();
        }
    }
}
