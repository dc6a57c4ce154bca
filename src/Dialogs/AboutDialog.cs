/*
 * A fixed-size dialog that shows the product name in bold, its version and an optional
 * sub-application line, and closes through a single OK button.
 */
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using Resources = QuantAnalysis.Properties.Resources;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.Dialogs
{
    public class AboutDialog : Form
    {
        /// <summary>
        /// Empty until SubApp is set; kept as a field so that property can read and write its text.
        /// </summary>
        private Label m_subAppLabel = new Label();

        public AboutDialog()
        {
            Label productLabel = new Label();
            productLabel.Text = Application.ProductName;
            productLabel.Font = new Font(Font, FontStyle.Bold);
            productLabel.SetBounds(12, 12, 300, 20);
            Label versionLabel = new Label();
            // The version fills the resource format's placeholder and is formatted for the current
            // UI culture.
            versionLabel.Text = string.Format(CultureInfo.CurrentUICulture, Resources.Label_Version, Application.ProductVersion);
            versionLabel.SetBounds(12, 36, 300, 20);
            m_subAppLabel.SetBounds(12, 60, 300, 20);
            Button okButton = new Button();
            okButton.Text = Resources.Label_OK;
            okButton.DialogResult = DialogResult.OK;
            okButton.Location = new Point(125, 90);
            Controls.AddRange(new Control[] { productLabel, versionLabel, m_subAppLabel, okButton });
            // The one button serves as both accept and cancel, so Enter and Esc each close the
            // dialog with OK.
            AcceptButton = okButton;
            CancelButton = okButton;

            Text = Resources.Title_About;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(324, 125);
        }

        public string SubApp
        {
            get { return m_subAppLabel.Text; }
            set { m_subAppLabel.Text = value; }
        }
    }
}
