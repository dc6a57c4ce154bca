/*
 * Holds the open batch as a DataSet and raises BatchOpened whenever a new one is loaded. It also
 * compiles a script at run time into a method that takes IUIState, runs it off the calling thread,
 * and reports completion on the thread that created this object, through a hidden control.
 * BeginRunScript and EndRunScript follow the Begin/End pattern: the callback passed in is raised
 * on that thread, and EndRunScript collects the outcome there.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Windows.Forms;
using Agilent.MassSpectrometry.CommandModel;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIScriptIF;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIUtils;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    public class PresentationState : IDisposable
    {
        private AppCommandContext m_context;
        private InstrumentType m_instrumentType;
        /// <summary>
        /// Never shown; used only to marshal calls through SynchronizeInvoke and the script
        /// callback.
        /// </summary>
        private Control m_invoker = new Control();
        private DataSet m_batch;
        private string m_batchFolder;
        private string m_batchFile;

        public event EventHandler BatchOpened;

        public PresentationState(AppCommandContext context, InstrumentType instrumentType)
        {
            m_context = context;
            m_instrumentType = instrumentType;
            // The handle binds the invoker to this thread, so calls are marshalled before any form
            // is shown, and in console mode, where none is.
            m_invoker.CreateControl();
        }

        public AppCommandContext Context
        {
            get { return m_context; }
        }

        public InstrumentType InstrumentType
        {
            get { return m_instrumentType; }
        }

        public ISynchronizeInvoke SynchronizeInvoke
        {
            get { return m_invoker; }
        }

        public DataSet Batch
        {
            get { return m_batch; }
        }

        public string BatchFolder
        {
            get { return m_batchFolder; }
        }

        public string BatchFile
        {
            get { return m_batchFile; }
        }

        /// <summary>
        /// The file is read into a new DataSet first, so a read that throws leaves the previous
        /// batch, folder and file in place. BatchOpened handlers run synchronously on the caller's
        /// thread before this returns.
        /// </summary>
        public void OpenBatch(string folder, string file)
        {
            DataSet batch = new DataSet();
            batch.ReadXml(FileUtilities.GetBatchFilePath(folder, file), XmlReadMode.ReadSchema);
            m_batch = batch;
            m_batchFolder = folder;
            m_batchFile = file;
            if (null != BatchOpened)
                BatchOpened(this, EventArgs.Empty);
        }

        public IAsyncResult BeginRunScript(string[] references, string[] imports, string language, TextReader reader, MarshalByRefObject scriptInterface, AsyncCallback callback, object state)
        {
            // The rest of the reader's text becomes the method body verbatim, so a script is a
            // list of statements, not a class.
            CodeSnippetStatement body = new CodeSnippetStatement(reader.ReadToEnd());
            // Compiler error lines are then counted from 1 at the script's first line, and the
            // error message reports that number.
            body.LinePragma = new CodeLinePragma("Script", 1);
            CodeMemberMethod run = new CodeMemberMethod();
            run.Name = "Run";
            run.Attributes = MemberAttributes.Public | MemberAttributes.Static;
            // The script reaches the interface through the parameter name UIState.
            run.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IUIState), "UIState"));
            run.Statements.Add(body);
            CodeTypeDeclaration type = new CodeTypeDeclaration("Script");
            type.Members.Add(run);
            CodeNamespace ns = new CodeNamespace();
            ns.Imports.Add(new CodeNamespaceImport("System"));
            foreach (string import in imports)
                ns.Imports.Add(new CodeNamespaceImport(import));
            ns.Types.Add(type);
            CodeCompileUnit unit = new CodeCompileUnit();
            unit.Namespaces.Add(ns);

            CompilerParameters parameters = new CompilerParameters(references);
            parameters.GenerateInMemory = true;
            parameters.ReferencedAssemblies.Add("System.dll");
            // References this application's assembly so the script can use its types, alongside
            // System.dll and the references passed in.
            parameters.ReferencedAssemblies.Add(typeof(PresentationState).Assembly.Location);
            CompilerResults results;
            using (CodeDomProvider provider = CodeDomProvider.CreateProvider(language))
                results = provider.CompileAssemblyFromDom(parameters, unit);
            // Warnings are dropped; each error becomes a line such as "(3): message", and the
            // joined text is thrown.
            if (results.Errors.HasErrors)
            {
                StringBuilder message = new StringBuilder();
                foreach (CompilerError error in results.Errors)
                    if (!error.IsWarning)
                        message.AppendLine(string.Format("({0}): {1}", error.Line, error.ErrorText));
                throw new ApplicationCommandException(message.ToString().TrimEnd());
            }

            // Run is public, static and takes a single IUIState, so it binds to Action<IUIState>
            // without a target object.
            Action<IUIState> script = (Action<IUIState>)Delegate.CreateDelegate(typeof(Action<IUIState>), results.CompiledAssembly.GetType("Script").GetMethod("Run"));
            // The callback is handed to the UI thread: an ApplicationContext ends its message
            // loop only when asked from that thread under Mono.
            AsyncCallback uiCallback = delegate(IAsyncResult result) { m_invoker.BeginInvoke(callback, result); };
            // The delegate runs on a thread-pool thread; scriptInterface must implement IUIState,
            // or the cast throws here before the script starts.
            return script.BeginInvoke((IUIState)scriptInterface, uiCallback, state);
        }

        /// <summary>
        /// Expects the IAsyncResult returned by BeginRunScript; EndInvoke waits if needed and
        /// rethrows any exception the script raised.
        /// </summary>
        public void EndRunScript(IAsyncResult result)
        {
            ((Action<IUIState>)((AsyncResult)result).AsyncDelegate).EndInvoke(result);
        }

        /// <summary>
        /// Disposes the hidden control, then the batch if one was opened.
        /// </summary>
        public void Dispose()
        {
            m_invoker.Dispose();
            if (null != m_batch)
                m_batch.Dispose();
        }
    }
}
