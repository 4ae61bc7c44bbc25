using System.Drawing;
using System.Windows.Forms;

namespace SyviMex
{
    public class Main : Form
    {
        public Main()
        {
            Text = "Talrefen - Agent";
            FormBorderStyle = FormBorderStyle.None;
            BackColor = Color.FromArgb(24, 26, 32);
            // Shares Layer's 600-pixel width.
            Size = new Size(Layer.FormWidth, 360);
            StartPosition = FormStartPosition.Manual;
            var screen = Screen.PrimaryScreen.WorkingArea;
            // Centers in the primary screen's working area, which excludes the taskbar; Left and
            // Top handle a non-zero origin.
            Location = new Point(screen.Left + (screen.Width - Width) / 2, screen.Top + (screen.Height - Height) / 2);
        }
    }
}
