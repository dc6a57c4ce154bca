/*
 * Entry point. It parses the arguments into a CommandLine object and applies its UI culture. It
 * then runs CommandLine's process steps and, whatever happens, its cleanup steps, each with one
 * shared AppCommandContext, and returns CommandLine.ExitCode.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.CommandLineParse;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIUtils;

using Trace = System.Diagnostics.Trace;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    public static class Program
    {
        private const string CatError = "[ERROR] Program";

        [STAThread]
        public static int Main(string[] args)
        {
            Application.EnableVisualStyles();
            CommandLine commandLine = new CommandLine();
            try
            {
                new CommandLineParser().Parse(args, commandLine);
                // Applied only after every argument has parsed, so parse errors are reported in
                // the default culture.
                if (null != commandLine.Culture)
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(commandLine.Culture);
            }
            catch (Exception ex) when (ex is CommandLineException || ex is CultureNotFoundException)
            {
                Trace.WriteLineIf(TraceSwitches.TraceError, ex, CatError);
                // Console reflects only the switches parsed before the error, so if that switch
                // came later the message appears in a message box.
                if (commandLine.Console)
                    Console.Error.WriteLine(QuantAnalysis.Properties.Resources.ErrMsg_Error, ex.Message);
                else
                    Utilities.ShowMessage(null, ex.Message, null, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return CommandLine.ExitCodeErrorCommandLine;
            }

            AppCommandContext context = new AppCommandContext();
            try
            {
                foreach (EventHandler step in commandLine.GetProcessList())
                    step(context, EventArgs.Empty);
            }
            finally
            {
                // Cleanup runs even when a step throws; that exception then leaves Main once
                // cleanup is done.
                foreach (EventHandler step in commandLine.GetCleanupList())
                    step(context, EventArgs.Empty);
            }
            // Read after cleanup, so both process and cleanup steps can affect it.
            return CommandLine.ExitCode;
        }
    }
}
