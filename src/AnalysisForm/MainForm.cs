/*
 * Shows the opened batch's first table in a read-only grid, with a menu bar and a status label for
 * the user name. The grid is bound through the DataNavigator's BindingSource. When
 * PresentationState raises BatchOpened, the form retitles itself and rebinds the grid so its
 * columns are regenerated, and each double column then takes the context's number format. Menus
 * are read from an XML file by InitTools, and their items go through RunTool, which closes the
 * form or raises HandleAboutBox.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIScriptIF;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.AnalysisForm
{
    public class MainForm : Form
    {
        private DataNavigator m_dataNavigator;
        /// <summary>
        /// Only stored and handed back through UIState; the form itself never reads it.
        /// </summary>
        private IUIState m_uiState;
        private MenuStrip m_menuStrip = new MenuStrip();
        private DataGridView m_grid = new DataGridView();
        private ToolStripStatusLabel m_userLabel = new ToolStripStatusLabel();

        /// <summary>
        /// Raised by the About tool; with no handler attached, choosing About does nothing.
        /// </summary>
        public event EventHandler HandleAboutBox;

        public MainForm(DataNavigator dataNavigator)
        {
            m_dataNavigator = dataNavigator;
            // Unsubscribed in Dispose, since the presentation state can outlive the form.
            m_dataNavigator.PresentationState.BatchOpened += OnBatchOpened;

            m_grid.Dock = DockStyle.Fill;
            m_grid.ReadOnly = true;
            m_grid.AllowUserToAddRows = false;
            m_grid.AllowUserToDeleteRows = false;
            m_grid.ColumnAdded += OnGridColumnAdded;
            m_grid.DataSource = m_dataNavigator.BindingSource;
            StatusStrip statusStrip = new StatusStrip();
            statusStrip.Items.Add(m_userLabel);
            // The grid is added before the strips so that, under docking, the menu and status
            // strips claim their edges and the grid fills what is left.
            Controls.Add(m_grid);
            Controls.Add(statusStrip);
            Controls.Add(m_menuStrip);
            MainMenuStrip = m_menuStrip;

            Text = Application.ProductName;
            Icon = QuantAnalysis.Properties.Resources.QuantitativeAnalysisDeskTop;
            ClientSize = new Size(800, 500);
        }

        public IUIState UIState
        {
            get { return m_uiState; }
            set { m_uiState = value; }
        }

        public PresentationState PresentationState
        {
            get { return m_dataNavigator.PresentationState; }
        }

        /// <summary>
        /// Expects the file name + ".xml" beside the application's assembly. Each Menu element
        /// under the Tools root becomes a top-level menu titled by its Text attribute, and each
        /// Tool inside it becomes an item whose click passes its Id to RunTool. A missing file or
        /// malformed XML throws from Load.
        /// </summary>
        public void InitTools(string name)
        {
            XmlDocument tools = new XmlDocument();
            tools.Load(Path.Combine(Path.GetDirectoryName(typeof(MainForm).Assembly.Location), name + ".xml"));
            foreach (XmlElement menu in tools.SelectNodes("/Tools/Menu"))
            {
                ToolStripMenuItem menuItem = new ToolStripMenuItem(menu.GetAttribute("Text"));
                foreach (XmlElement tool in menu.SelectNodes("Tool"))
                {
                    // Declared inside the loop so each click handler captures its own Id rather
                    // than the last one read.
                    string id = tool.GetAttribute("Id");
                    menuItem.DropDownItems.Add(tool.GetAttribute("Text"), null, delegate { RunTool(id); });
                }
                m_menuStrip.Items.Add(menuItem);
            }
        }

        /// <summary>
        /// Call only after the context's ComplianceLight has been set, or this throws.
        /// </summary>
        public void ComplianceInitialized()
        {
            m_userLabel.Text = PresentationState.Context.ComplianceLight.UserName;
        }

        /// <summary>
        /// Ids other than Exit and About are accepted and ignored.
        /// </summary>
        private void RunTool(string id)
        {
            switch (id)
            {
                case "Exit":
                    Close();
                    break;
                case "About":
                    if (null != HandleAboutBox)
                        HandleAboutBox(this, EventArgs.Empty);
                    break;
            }
        }

        /// <summary>
        /// DataNavigator subscribed to BatchOpened before this form could, so its handler has
        /// already pointed the BindingSource at the new table by the time this one rebinds.
        /// </summary>
        private void OnBatchOpened(object sender, EventArgs e)
        {
            Text = Application.ProductName + " - " + PresentationState.BatchFile;
            // Mono's grid builds its columns only when its data source is set.
            m_grid.DataSource = null;
            m_grid.DataSource = m_dataNavigator.BindingSource;
        }

        /// <summary>
        /// Reads Context.NumberFormat for every column added, so it must be set before a batch
        /// opens; with "0.####", 1.23456 shows as 1.2346.
        /// </summary>
        private void OnGridColumnAdded(object sender, DataGridViewColumnEventArgs e)
        {
            if (typeof(double) == e.Column.ValueType)
                e.Column.DefaultCellStyle.Format = PresentationState.Context.NumberFormat.DoubleFormat;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_dataNavigator.PresentationState.BatchOpened -= OnBatchOpened;
            base.Dispose(disposing);
        }
    }
}
