/*
 * Asks for a user name and a masked password and passes them to the ICompliance set through
 * Compliance. An empty name, or a Win32Exception from Logon, shows a warning and leaves the dialog
 * open for another try. Only a successful Logon closes it with OK, while Cancel closes it at any
 * time.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.Compliance;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIUtils;

using Resources = QuantAnalysis.Properties.Resources;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.Dialogs
{
    public class LogonUserDialog : Form
    {
        private ICompliance m_compliance;
        private TextBox m_userBox = new TextBox();
        private TextBox m_passwordBox = new TextBox();

        public LogonUserDialog()
        {
            AddField(Resources.Label_UserName, m_userBox, 12);
            AddField(Resources.Label_Password, m_passwordBox, 42);
            m_passwordBox.UseSystemPasswordChar = true;

            Button okButton = new Button();
            okButton.Text = Resources.Label_OK;
            okButton.Location = new System.Drawing.Point(110, 76);
            // OK has no DialogResult of its own, so clicking it does not close the form; OnOK sets
            // the result only after Logon succeeds.
            okButton.Click += OnOK;
            Button cancelButton = new Button();
            cancelButton.Text = Resources.Label_Cancel;
            cancelButton.Location = new System.Drawing.Point(195, 76);
            cancelButton.DialogResult = DialogResult.Cancel;
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            AcceptButton = okButton;
            CancelButton = cancelButton;

            Text = Resources.Title_Logon;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(285, 112);
        }

        public ICompliance Compliance
        {
            get { return m_compliance; }
            set { m_compliance = value; }
        }

        /// <summary>
        /// Puts the label at x 12, three pixels below the box's top, and the box at x 110 with a
        /// width of 160.
        /// </summary>
        private void AddField(string text, TextBox box, int top)
        {
            Label label = new Label();
            label.Text = text;
            label.SetBounds(12, top + 3, 95, 20);
            box.SetBounds(110, top, 160, 20);
            Controls.Add(label);
            Controls.Add(box);
        }

        /// <summary>
        /// Compliance must be set before OK is clicked. An empty password is passed through, and
        /// exception types other than Win32Exception are not caught here.
        /// </summary>
        private void OnOK(object sender, EventArgs e)
        {
            if (0 == m_userBox.Text.Length)
            {
                Utilities.ShowMessage(this, Resources.ErrMsg_SpecifyUserName, null, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                m_compliance.Logon(m_userBox.Text, m_passwordBox.Text);
                // Setting DialogResult on a modal form closes it.
                DialogResult = DialogResult.OK;
            }
            catch (Win32Exception ex)
            {
                Utilities.ShowMessage(this, ex.Message, null, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
