/*
 * Shared state for running commands: the number format, the compliance user, a flag set while a
 * command executes, and listeners told of each command after it succeeds. Invoke is the path that
 * runs a command and notifies them.
 */
using System.Collections.Generic;
using Agilent.MassSpectrometry.CommandModel;
using Agilent.MassSpectrometry.CommandModel.Model;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.Compliance;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    public class AppCommandContext
    {
        private NumericFormat m_numberFormat;
        private IComplianceLight m_complianceLight;
        private bool m_isCommandRunning;
        /// <summary>
        /// A plain list, so a listener registered twice logs each command twice, and Revoke removes
        /// one occurrence.
        /// </summary>
        private List<ILogListener> m_logListeners = new List<ILogListener>();

        public NumericFormat NumberFormat
        {
            get { return m_numberFormat; }
            set { m_numberFormat = value; }
        }

        public IComplianceLight ComplianceLight
        {
            get { return m_complianceLight; }
            set { m_complianceLight = value; }
        }

        public bool IsCommandRunning
        {
            get { return m_isCommandRunning; }
        }

        public void RegisterLogListener(ILogListener listener)
        {
            m_logListeners.Add(listener);
        }

        public void RevokeLogListener(ILogListener listener)
        {
            m_logListeners.Remove(listener);
        }

        /// <summary>
        /// If Execute throws, the flag is still cleared but no listener sees the command. Listeners
        /// must not register or revoke from inside Log, because that changes the list being
        /// enumerated.
        /// </summary>
        public object Invoke(ICommand command)
        {
            object result;
            m_isCommandRunning = true;
            try
            {
                result = command.Execute();
            }
            finally
            {
                m_isCommandRunning = false;
            }

            foreach (ILogListener listener in m_logListeners)
                listener.Log(command);
            return result;
        }
    }
}
