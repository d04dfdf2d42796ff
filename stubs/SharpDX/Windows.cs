// Stand-in for SharpDX.Desktop (namespace SharpDX.Windows): a plain WinForms form and a loop that
// pumps window messages and calls the game's callback until the form is closed.
using System.Windows.Forms;

namespace SharpDX.Windows
{
    public class RenderForm : Form
    {
    }

    public static class RenderLoop
    {
        public delegate void RenderCallback();

        public static void Run(Control form, RenderCallback renderCallback)
        {
            var closed = false;
            form.Disposed += (s, e) => closed = true;
            if (form is Form f)
                f.FormClosed += (s, e) => closed = true;
            form.Show();
            while (!closed)
            {
                Application.DoEvents();
                if (!closed)
                    renderCallback();
            }
        }
    }
}
