/*
 * A borderless 400 by 200 form, centred on screen and left out of the taskbar, filled by one label
 * that shows the product name and version on two lines in 16-point type.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIUtils
{
    public class SplashScreenWindow : Form
    {
        public SplashScreenWindow()
        {
            Label label = new Label();
            label.Dock = DockStyle.Fill;
            label.TextAlign = ContentAlignment.MiddleCenter;
            label.Font = new Font(Font.FontFamily, 16);
            label.Text = Application.ProductName + "\n" + Application.ProductVersion;
            Controls.Add(label);
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            ClientSize = new Size(400, 200);
        }
    }
}
