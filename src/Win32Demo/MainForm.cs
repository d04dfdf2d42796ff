/*
 * Top-level render window. Initialize applies the settings to its title, border, size, icon and
 * placement.
 */
using SharpDX.Windows;
using SharpDX.Direct3D9;
using SharpDX.DirectInput;

using Miko2.Interfaces;
using Miko2.Win32Demo.Input;
using Miko2.Core.Texture;
using Miko2.Game;
using Miko2.Win32Demo.Game;
using SharpDX;
using Miko2.Core;
using Miko2.Core.Audio;

namespace Miko2.Win32Demo
{
    public partial class MainForm : RenderForm
    {
        public MainForm()
        {
        }

        public void Initialize(Settings settings)
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            //window
            Text = settings.Language == UILanguage.Japanese ? "巫女学校～2年生（体験版）" : "Miko Gakkou: Second Year (demo)";
            MaximizeBox = false;
            // Windowed mode uses a fixed, non-resizable dialog border; otherwise the form has no
            // border.
            FormBorderStyle = settings.Windowed ? System.Windows.Forms.FormBorderStyle.FixedDialog : System.Windows.Forms.FormBorderStyle.None;
            // ClientSize sets only the drawable area, excluding border and title bar, to the
            // device resolution from the settings.
            ClientSize = new System.Drawing.Size(settings.DeviceWidth, settings.DeviceHeight);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        }

        public void Release()
        {
        }
    }
}
