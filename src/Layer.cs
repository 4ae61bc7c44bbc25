using System.Drawing;
using System.Windows.Forms;

namespace SyviMex
{
    /// <summary>
    /// A borderless status strip with no taskbar entry, placed by its bottom-left corner.
    /// </summary>
    public class Layer : Form
    {
        #region VARIABLES

        public const int FormWidth = 600;
        private const int FormHeight = 90;

        public Label StatusControl { get; } = new Label { Bounds = new Rectangle(16, 14, 520, 28), ForeColor = Color.White };
        public Label VersionControl { get; } = new Label { Bounds = new Rectangle(16, 66, 200, 18), ForeColor = Color.Gray };
        /// <summary>
        /// Values are percentages; setting Value above 100 throws ArgumentOutOfRangeException.
        /// </summary>
        public ProgressBar ProgressControl { get; } = new ProgressBar { Bounds = new Rectangle(16, 44, 568, 16), Maximum = 100 };
        //Falta la animación del loader: queda un espacio en blanco
        public PictureBox LoaderControl { get; } = new PictureBox { Bounds = new Rectangle(548, 12, 32, 32) };
        /// <summary>
        /// Sits in the same top-right corner as LoaderControl.
        /// </summary>
        public Button ExitControl { get; } = new Button { Bounds = new Rectangle(548, 12, 36, 32), Text = "X", ForeColor = Color.White, FlatStyle = FlatStyle.Flat };
        #endregion

        public Layer(int left, int bottom)
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            BackColor = Color.FromArgb(40, 44, 52);
            StartPosition = FormStartPosition.Manual;
            // The strip is raised by FormHeight from the given bottom, e.g. bottom 800 puts its
            // top at 710.
            Bounds = new Rectangle(left, bottom - FormHeight, FormWidth, FormHeight);
            Controls.AddRange(new Control[] { StatusControl, VersionControl, ProgressControl, LoaderControl, ExitControl });
        }
    }
}
