/*
 * Keeps one BindingSource pointed at the first table of the batch PresentationState last opened,
 * so controls bound to it follow batch changes.
 */
using System;
using System.Windows.Forms;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    public class DataNavigator : IDisposable
    {
        private PresentationState m_state;
        private BindingSource m_bindingSource = new BindingSource();

        public DataNavigator(PresentationState state)
        {
            m_state = state;
            m_state.BatchOpened += OnBatchOpened;
        }

        public PresentationState PresentationState
        {
            get { return m_state; }
        }

        public BindingSource BindingSource
        {
            get { return m_bindingSource; }
        }

        private void OnBatchOpened(object sender, EventArgs e)
        {
            // A batch with no tables clears the binding instead of failing on Tables[0].
            m_bindingSource.DataSource = 0 < m_state.Batch.Tables.Count ? m_state.Batch.Tables[0] : null;
        }

        /// <summary>
        /// Unsubscribes first, so a later BatchOpened cannot reach the disposed BindingSource.
        /// </summary>
        public void Dispose()
        {
            m_state.BatchOpened -= OnBatchOpened;
            m_bindingSource.Dispose();
        }
    }
}
