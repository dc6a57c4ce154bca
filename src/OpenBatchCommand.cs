/*
 * Wraps PresentationState.OpenBatch as a command, so AppCommandContext.Invoke can run it and hand
 * it to log listeners.
 */
using Agilent.MassSpectrometry.CommandModel.Model;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    public class OpenBatchCommand : ICommand
    {
        private PresentationState m_state;
        private string m_folder;
        private string m_file;

        public OpenBatchCommand(PresentationState state, string folder, string file)
        {
            m_state = state;
            m_folder = folder;
            m_file = file;
        }

        /// <summary>
        /// Together with Name and Parameters, describes the call for listeners; Parameters builds a
        /// new array on each read.
        /// </summary>
        public string ObjectName
        {
            get { return "UIState"; }
        }

        public string Name
        {
            get { return "OpenBatch"; }
        }

        public object[] Parameters
        {
            get { return new object[] { m_folder, m_file }; }
        }

        /// <summary>
        /// Errors from reading the batch propagate to Invoke, so listeners are not told.
        /// </summary>
        public object Execute()
        {
            m_state.OpenBatch(m_folder, m_file);
            return null;
        }
    }
}
