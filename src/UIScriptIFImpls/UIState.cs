/*
 * Serves scripts and add-ins on behalf of the main form: constants go into a name-to-value table,
 * batch openings run as commands through the form's presentation state, and add-ins named in the
 * configuration are created, kept and later disposed. InitAddIns must run before CleanAddIns,
 * which disposes only the add-ins collected by the earlier call. As a MarshalByRefObject it is
 * reached by reference from other application domains.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.AnalysisForm;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIScriptIF;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIScriptIFImpls
{
    public class UIState : MarshalByRefObject, IUIState
    {
        private MainForm m_form;
        private Dictionary<string, string> m_constants = new Dictionary<string, string>();
        private List<IAddIn> m_addIns = new List<IAddIn>();

        public UIState(MainForm form)
        {
            m_form = form;
        }

        public object ScriptInterface
        {
            get { return this; }
        }

        public void SetConstant(string name, string value)
        {
            // A repeated name overwrites the earlier value.
            m_constants[name] = value;
        }

        public string GetConstant(string name)
        {
            string value;
            // A missing name leaves value null, so unknown constants read as null instead of
            // throwing.
            m_constants.TryGetValue(name, out value);
            return value;
        }

        public void OpenBatch(string folder, string file)
        {
            PresentationState state = m_form.PresentationState;
            // The command is wrapped in a delegate and handed to SynchronizeInvoke instead of
            // being run on the calling thread; its result is discarded.
            Func<object> invoke = delegate { return state.Context.Invoke(new OpenBatchCommand(state, folder, file)); };
            state.SynchronizeInvoke.Invoke(invoke, null);
        }

        public void InitAddIns()
        {
            string addIns = ConfigurationManager.AppSettings["AddIns"];
            if (string.IsNullOrEmpty(addIns))
                return;

            // AddIns holds type names separated by semicolons: "A.X, Lib; B.Y, Lib" gives two
            // trimmed names, and empty entries are skipped.
            foreach (string typeName in addIns.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // An unknown type throws because throwOnError is true, and a type that is not an
                // IAddIn fails the cast.
                IAddIn addIn = (IAddIn)Activator.CreateInstance(Type.GetType(typeName.Trim(), true));
                // Listed before Initialize, so an add-in whose Initialize throws is still disposed
                // by CleanAddIns.
                m_addIns.Add(addIn);
                addIn.Initialize(this);
            }
        }

        public void CleanAddIns()
        {
            foreach (IAddIn addIn in m_addIns)
                addIn.Dispose();
            // Clearing makes a second call do nothing.
            m_addIns.Clear();
        }
    }
}
