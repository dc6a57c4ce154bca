/*
 * Declares the program's command-line switches as attributed properties and turns the parsed
 * values into an ordered list of start-up delegates plus a matching cleanup list. GetProcessList
 * returns either the help dialog alone or a chain: optional command-log listener, main form
 * creation, compliance setup, optional batch opening, optional script runs, and finally the
 * Windows Forms message loop. The nested process objects share one MainFormProcess, whose Continue
 * and run-loop flags let a failure in an earlier step make later steps and the loop skip their
 * work. Scripts run one at a time, with each completion callback starting the next. Errors are
 * reported through the static ExitCode and through standard error or a message box.
 */
#define TRACE

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Globalization;
using System.Text;
using System.Diagnostics;

using Agilent.MassSpectrometry.DataAnalysis.Quantitative.CommandLineParse;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.Configuration;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.AnalysisForm;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.Dialogs;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIUtils;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIScriptIFImpls;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIScriptIF;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.Compliance;

using Agilent.MassSpectrometry.CommandModel;
using Agilent.MassSpectrometry.CommandModel.Model;

using Trace = System.Diagnostics.Trace;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    /// <summary>
    /// Each public property carries CommandLineSwitch attributes, so a parser can fill it by switch
    /// name and ShowHelp can list it. After parsing, GetProcessList copies the values into the
    /// nested process objects.
    /// </summary>
    public class CommandLine
    {
        /// <summary>
        /// Context name for [ERROR] beginning.
        /// </summary>
        private const String CatError = "[ERROR] CommandLine";

        /// <summary>
        /// Context name for [VERBOSE] beginning.
        /// </summary>
        private const String CatVerbose = "[VERBOSE] CommandLine";

        #region ExitCode

        /// <summary>
        /// Set when a batch or script step fails with a known exception, and when compliance
        /// configuration raises a SecurityException.
        /// </summary>
        public const int ExitCodeErrorGeneral = 0x00010000;

        public const int ExitCodeErrorConfiguration = 0x00010001;

        public const int ExitCodeErrorCommandLine = 0x00010002;

        /// <summary>
        /// Set in _InitCompliance when creating the compliance instance raises a LicenseException.
        /// </summary>
        public const int ExitCodeErrorComplianceLicense = 0x00020001;

        /// <summary>
        /// Set when a user was given, the errorHasUserWhileNotRequired switch is on and the
        /// compliance setup reports that logon is not required.
        /// </summary>
        public const int ExitCodeErrorComplianceLogOnNotRequired = 0x00020002;

        /// <summary>
        /// Set in console mode when logon is required but no user switch was given, since no dialog
        /// can ask for one.
        /// </summary>
        public const int ExitCodeErrorComplianceLogOnRequired = 0x00020003;

        /// <summary>
        /// Set when the logon call fails with a Win32Exception, or when the logon dialog closes
        /// without OK.
        /// </summary>
        public const int ExitCodeErrorComplianceLogOn = 0x00020004;

        #endregion

        /// <summary>
        /// Static so the nested process classes can write it without a reference to the CommandLine
        /// instance; it stays 0 unless one of the error paths assigns a code.
        /// </summary>
        private static int s_exitCode;

        #region Switches

        private bool m_help;
        [CommandLineSwitch("help", Description = "CmdSwitchDesc_Help")]
        [CommandLineSwitchAlias("?")]
        public bool Help
        {
            get { return m_help; }
            set { m_help = value; }
        }

        [CommandLineSwitchAlias("i")]
        [CommandLineSwitch("instrument", Description = "CmdSwitchDesc_Instrument", ParameterName = "Instrument", ParameterType = CommandLineParameterType.String)]
        public string Instrument
        {
            // The getter returns the enum name, so "2d" given on the command line reads back as
            // the Liquid2d name, not as "2d".
            get { return m_instrumentType.ToString(); }
            set
            {
                try
                {
                    // "2d" is matched first because it cannot be an enum member name;
                    // string.Compare returns 0 only on a case-insensitive match, so "2D" also
                    // selects Liquid2d.
                    switch (string.Compare("2d", value, StringComparison.OrdinalIgnoreCase))
                    {
                        case 0:
                            m_instrumentType = InstrumentType.Liquid2d; 
                            break; 
                        default:
                            // Case-insensitive parse, so "liquid" yields InstrumentType.Liquid. A
                            // null value passes the "2d" check (Compare returns non-zero) and
                            // Enum.Parse then throws ArgumentNullException, which this
                            // ArgumentException handler also catches.
                            m_instrumentType = (InstrumentType)Enum.Parse(typeof(InstrumentType), value, true);
                            break;
                    }
                }
                catch (ArgumentException e)
                {
                    Trace.WriteLineIf(TraceSwitches.TraceError, e, CatError);
                    // Builds a comma-separated list of every valid name except Unknown for the
                    // error text, for example "Liquid, Liquid2d" and so on in enum order.
                    StringBuilder s = new StringBuilder();
                    foreach (InstrumentType type in Enum.GetValues(typeof(InstrumentType)))
                        if (type != InstrumentType.Unknown)
                        {
                            if (0 < s.Length)
                                s.Append(", ");
                            s.Append(type.ToString());
                        }

                    // The original parse exception is only traced; the CommandLineException
                    // carries the bad value and the list of accepted names.
                    throw new CommandLineException(string.Format(QuantAnalysis.Properties.Resources.ErrMsg_InvalidInstrumentType, value, s.ToString()));
                }
            }
        }

        /// <summary>
        /// Liquid is used when no instrument switch is given.
        /// </summary>
        private InstrumentType m_instrumentType = InstrumentType.Liquid;

        /// <summary>
        /// The value may name a batch folder or a batch file; _OpenBatch decides which and reports
        /// an error if it is neither.
        /// </summary>
        [CommandLineSwitch(SwitchName.BatchFile, ParameterType = CommandLineParameterType.String)]
        public string BatchFile
        {
            get { return m_batchFile; }
            set { m_batchFile = value; }
        }
        private string m_batchFile;

        /// <summary>
        /// Scripts run in the given order, strictly one after another, each starting only from the
        /// previous one's completion callback.
        /// </summary>
        [CommandLineSwitch("script", ParameterName = "ScriptFile", Description = "CmdSwitchDesc_Script", ParameterType = CommandLineParameterType.StringArray)]
        public string[] ScriptFiles
        {
            get { return m_scriptFiles; }
            set { m_scriptFiles = value; }
        }
        string[] m_scriptFiles;

        /// <summary>
        /// Each entry is expected as key=value; ParseConstants splits it at the first '=' and
        /// silently skips entries with no '='.
        /// </summary>
        [CommandLineSwitch("DefineConstant", ParameterName = "Constant", Description = "CmdSwitchDesc_DefineConstant", ParameterType = CommandLineParameterType.StringArray)]
        public string[] DefineConstants
        {
            get { return m_constants; }
            set { m_constants = value; }
        }
        string[] m_constants;

        /// <summary>
        /// The name is passed to MainForm.InitTools, which loads the tools and builds the UI from
        /// it.
        /// </summary>
        [CommandLineSwitch("tooldefinition", ParameterType = CommandLineParameterType.String, Hidden = true)]
        [CommandLineSwitchAlias("tda")]
        public string ToolDefinition
        {
            get { return m_toolDefinition; }
            set { m_toolDefinition = value; }
        }
        /// <summary>
        /// Default tool definition name used when the switch is absent.
        /// </summary>
        private string m_toolDefinition = "QuantToolDefinitions";


        /// <summary>
        /// Console mode: no splash or window; the program exits once the last script has ended.
        /// </summary>
        [CommandLineSwitch("console", Hidden = true)]
        public bool Console
        {
            get { return m_console; }
            set { m_console = value; }
        }
        private bool m_console;


        /// <summary>
        /// Read after the run to give the process exit code; 0 means no error path set a code.
        /// </summary>
        public static int ExitCode
        {
            get { return s_exitCode; }
            set { s_exitCode = value; }
        }


        [CommandLineSwitch("culture", ParameterName = "Culture", Description = "Specify UI Culture", ParameterType = CommandLineParameterType.String, Hidden=true)]
        public string Culture
        {
            get { return m_culture; }
            set { m_culture = value; }
        }

        private string m_culture;


        /// <summary>
        /// When set, passing a user while the compliance setup does not require logon is an error
        /// instead of an ignored value.
        /// </summary>
        [CommandLineSwitch("errorHasUserWhileNotRequired", Hidden=true)]
        public bool ErrorHasUserWhileNotRequired
        {
            get { return m_errorHasUserWhileNotRequired; }
            set { m_errorHasUserWhileNotRequired = value; }
        }
        
        private bool m_errorHasUserWhileNotRequired;


        /// <summary>
        /// A non-empty user makes _InitCompliance call Logon with this user and Password instead of
        /// showing the logon dialog.
        /// </summary>
        [CommandLineSwitch("user", ParameterName = "User", Description = "User name (ex. user@domain)", ParameterType = CommandLineParameterType.String, Hidden=true)]
        public string User
        {
            get { return m_user; }
            set { m_user = value; }
        }

        private string m_user;


        [CommandLineSwitch("password", ParameterName = "Password", Description = "Password", ParameterType = CommandLineParameterType.String, Hidden=true)]
        public string Password
        {
            get { return m_password; }
            set { m_password = value; }
        }

        private string m_password;

        #endregion

        public CommandLine()
        {
        }


        /// <summary>
        /// Set delegates for all commands
        /// </summary>
        public Delegate[] GetProcessList()
        {
            // The order of this list is the run order: logging, form, compliance, batch, scripts,
            // loop. Later steps read MainFormProcess state that earlier ones set.
            List<Delegate> delegateList = new List<Delegate>();

            // Help short-circuits everything else: no form, compliance or loop is created, so
            // GetCleanupList then returns an empty list.
            if (m_help)
            {
                delegateList.Add(new EventHandler(ShowHelp));
                return delegateList.ToArray();
            }

            // The log step goes first so its listener is registered on the context before any
            // command from the later steps runs.
            if (ScriptConfiguration.CommandLogSwitch)
            {
                m_cmdLogProcess = new CommandLogProcess();
                delegateList.Add(new EventHandler(m_cmdLogProcess.Process));
            }

            // One shared instance: the batch and script processes hold it to reach the form,
            // presentation state and error flags.
            m_mainFormProcess = new MainFormProcess();

            m_mainFormProcess.ToolAssembly = this.ToolDefinition;

            m_mainFormProcess.InstrumentType = m_instrumentType;

            m_mainFormProcess.Console = m_console;
            m_mainFormProcess.Constants = m_constants;
            m_mainFormProcess.ErrorHasUserWhileNotRequired = m_errorHasUserWhileNotRequired;
            m_mainFormProcess.User = m_user;
            m_mainFormProcess.Password = m_password;

            // InitForm must precede InitCompliance because compliance shows its logon dialog over
            // m_form and calls m_form.ComplianceInitialized.
            delegateList.Add(new EventHandler(m_mainFormProcess.InitForm));
            delegateList.Add(new EventHandler(m_mainFormProcess.InitCompliance));

            // A null value means the switch was absent; the batch step is then left out of the
            // list entirely.
            if (null != m_batchFile)
            {
                OpenBatchProcess openBatch = new OpenBatchProcess(m_mainFormProcess, m_batchFile);
                delegateList.Add(new EventHandler(openBatch.OpenBatch));
            }

            if (null != m_scriptFiles)
            {
                // The console flag doubles as exit-on-finish, so in console mode the loop ends
                // after the last script completes or fails.
                RunScriptProcess runScript = new RunScriptProcess(m_mainFormProcess, m_scriptFiles, m_console);
                delegateList.Add(new EventHandler(runScript.RunScript));
            }

            // MainLoop blocks in Application.Run, so it must be last; the script step has only
            // queued its work, which runs once the loop pumps messages.
            delegateList.Add(new EventHandler(m_mainFormProcess.MainLoop));

            return delegateList.ToArray();
        }
        CommandLogProcess m_cmdLogProcess;
        MainFormProcess m_mainFormProcess;

        /// <summary>
        /// Get delegates for cleanup
        /// </summary>
        public Delegate[] GetCleanupList()
		{
			// Only processes that GetProcessList actually created get a cleanup; calling this
			// before GetProcessList, or after help, returns an empty array.
			List<Delegate> delegateList = new List<Delegate>();

            // Main form cleanup comes before the log listener is revoked, so commands issued while
            // tearing down can still reach the log.
            if (null != m_mainFormProcess )
                delegateList.Add(new EventHandler(m_mainFormProcess.Cleanup)); 
            if (null != m_cmdLogProcess)
                delegateList.Add(new EventHandler(m_cmdLogProcess.Cleanup));
            
            return delegateList.ToArray();
        }

        static void ShowHelp(object sender, EventArgs e)
        {
            // The parser here only formats switch descriptions from the CommandLine attributes; it
            // parses no arguments.
            CommandLineParser parser = new CommandLineParser();
            using (StringWriter writer = new StringWriter(CultureInfo.CurrentUICulture))
            {
                // Usage line starts with the running assembly's file name, followed by " [Batch]
                // [Switches]".
                writer.Write(Path.GetFileName(typeof(CommandLine).Assembly.Location));
                writer.Write(" [Batch] [Switches]");
                writer.WriteLine();
                writer.WriteLine();
                writer.WriteLine("Batch:");
                writer.Write(QuantAnalysis.Properties.Resources.CmdSwitchDesc_Batch);
                writer.WriteLine();
                writer.WriteLine();
                writer.WriteLine("Switches:");
                // Descriptions are looked up in the resource manager by the attributes'
                // Description keys and wrapped to 80 columns.
                parser.DisplayOptionDescriptions(typeof(CommandLine), QuantAnalysis.Properties.Resources.ResourceManager, writer, 80);
                // show a help dialog
                using (Form helpForm = new Form())
                using (Font font = new Font(FontFamily.GenericMonospace, SystemInformation.MenuFont.Height - 2))
                {
                    // The label is AutoSize, so its size after layout drives the form size
                    // computed in the Load handler.
                    Label helpLabel = new Label();
                    Button okButton = new Button();
                    helpLabel.AutoSize = true;
                    helpLabel.Text = writer.ToString();
                    helpLabel.Font = font;

                    okButton.Text = QuantAnalysis.Properties.Resources.Label_OK;

                    // Layout runs on Load because the auto-sized label has its final size only
                    // then.
                    EventHandler onHelpFormLoad = delegate
                    {
                        // Client height is the label plus the button plus a 6-pixel gap; the width
                        // follows the label alone.
                        helpForm.ClientSize = new Size(helpLabel.Width, helpLabel.Height + okButton.Height + 6);
                        helpLabel.Left = 0;
                        helpLabel.Top = 0;
                        // Centers the button: with a 600-pixel client width and a 75-pixel button,
                        // Left = 300 - 37 = 263.
                        okButton.Left = helpForm.ClientSize.Width / 2 - okButton.Size.Width / 2;
                        // 6 / 2 is integer division, so the button sits 3 pixels below the label.
                        okButton.Top = helpLabel.Bottom + 6 / 2;
                    };

                    // Making the OK button the CancelButton lets Esc and the button both close the
                    // dialog without a separate click handler.
                    helpForm.CancelButton = okButton;
                    helpForm.Text = QuantAnalysis.Properties.Resources.Title_CmdLineHelp;
                    helpForm.Icon = QuantAnalysis.Properties.Resources.QuantitativeAnalysisDeskTop;
                    helpForm.ShowIcon = false;
                    helpForm.ShowInTaskbar = false;
                    helpForm.MinimizeBox = false;
                    helpForm.MaximizeBox = false;
                    helpForm.FormBorderStyle = FormBorderStyle.FixedDialog;
                    helpForm.Load += onHelpFormLoad;
                    helpForm.Controls.Add(helpLabel);
                    helpForm.Controls.Add(okButton);


                    // Modal and blocking; the help flow ends when the dialog closes.
                    helpForm.ShowDialog();
                    // Detaches the monospace font from the label before the inner using disposes
                    // the font, while the label itself lives on until the form is disposed.
                    helpLabel.Font = null;
                }
            }
        }

        /// <summary>
        /// Writes executed commands to a log file for the run. Process opens the file and registers
        /// the listener on the command context; Cleanup revokes it.
        /// </summary>
        class CommandLogProcess
        {
            /// <summary>
            /// Created and Registered Listener
            /// </summary>
            TextWriterLogListener m_listener;

            /// <summary>
            /// The sender is expected to be the AppCommandContext that owns the listeners.
            /// </summary>
            internal void Process(object sender, EventArgs e)
            {
                AppCommandContext context = sender as AppCommandContext;

                // The configured path may contain "$(time)" and "$(user)" tokens, which are filled
                // in before the file is opened.
                string logFilePath = ScriptConfiguration.CommandLogFilePath;

                //append file name use timestamp
                if (logFilePath.IndexOf("$(time)", StringComparison.OrdinalIgnoreCase) >= 0)
			    {
			        DateTime logTime = DateTime.Now;
                    StringBuilder timeStamp = new StringBuilder();
                    // Produces a sortable stamp: four-digit year, two-digit month and day, an
                    // underscore, then two-digit hour, minute and second, using the invariant
                    // culture so digits never localize.
                    timeStamp.AppendFormat(CultureInfo.InvariantCulture, "{0:0000}{1:00}{2:00}_{3:00}{4:00}{5:00}",
                        logTime.Year, logTime.Month, logTime.Day, logTime.Hour, logTime.Minute, logTime.Second);
			        
			        logFilePath = logFilePath.Replace("$(time)", timeStamp.ToString());
			    }
                
                //append file name use user name
			    if (logFilePath.IndexOf("$(user)", StringComparison.OrdinalIgnoreCase) >= 0)
			    {
			        // Uses the Windows logon name of the current session.
			        logFilePath = logFilePath.Replace("$(user)", SystemInformation.UserName);
			    }

                // Resolves relative paths to a full path before the directory part is taken, so
                // the folder check works on an absolute folder.
                logFilePath = FileUtilities.GetFullPathName(logFilePath);

                try
                {
                    // Creates a missing log folder, so a path to a new folder does not fail on
                    // open.
                    string dir = Path.GetDirectoryName(logFilePath);
                    if (!Directory.Exists(dir) )
                        Directory.CreateDirectory(dir);
                  
                    // Overwrites any existing file of the same name; a timestamp token is what
                    // keeps runs apart.
                    StreamWriter streamWriter = new StreamWriter(logFilePath);
                    m_listener = new TextWriterLogListener(streamWriter, new CodeDomLogFormatter(ScriptConfiguration.CommandLogLanguage));
                                      
                    // Registered only after writer and listener are both built, so a failure
                    // leaves m_listener null or unregistered.
                    context.RegisterLogListener(m_listener);
                }
                catch (ArgumentException ae)
                {
                    // Argument and IO errors on the log path are traced and swallowed: the program
                    // starts without a command log rather than failing.
                    Trace.WriteLineIf(TraceSwitches.TraceError, ae, CatError);
                }
                catch (IOException ioe)
                {
                    Trace.WriteLineIf(TraceSwitches.TraceError, ioe, CatError);
                }
                catch (Exception ex)
                {
                    // Any other exception is traced and rethrown, aborting the start-up chain.
                    Trace.WriteLineIf(TraceSwitches.TraceError, ex, CatError);
                    throw;
                }
            }

            internal void Cleanup(object sender, EventArgs e)
            {
                // Skips revocation when Process never got a listener, for example after a bad
                // path.
                if (null != m_listener)
                {
                    AppCommandContext context = sender as AppCommandContext;
                    context.RevokeLogListener(m_listener); 
                }
            }
        }


        /// <summary>
        /// Owns the main window and the objects behind it, and derives from ApplicationContext so
        /// Application.Run can run the loop on it. m_continue tells later steps to stop, and
        /// m_runloop tells MainLoop not to start.
        /// </summary>
        class MainFormProcess : ApplicationContext
        {
            const string CatError = "[ERROR] CommandLine.MainFormProcess";
            const string CatEnter = "[ENTER] CommandLine.MainFormProcess";
            const string CatLeave = "[LEAVE] CommandLine.MainFormProcess";


            /// <summary>
            /// Status of preceding process, if it has error, the context should stop.
            /// </summary>
            bool m_continue = true;
            /// <summary>
            /// False after any HandleError or HandleException call; the batch and script steps
            /// check it and return without doing work.
            /// </summary>
            internal bool Continue
            {
                get { return m_continue; }
            }


            /// <summary>
            /// Cleared only when an error handler is called with exit true; MainLoop then returns
            /// without running the message loop.
            /// </summary>
            bool m_runloop = true;

            /// <summary>
            /// These three objects are created in _InitForm in the order state, navigator, form,
            /// and _Cleanup disposes them in the reverse order.
            /// </summary>
            PresentationState m_state;
            DataNavigator m_dataNavigator;
            MainForm m_form;

            string m_toolAssembly;
            internal string ToolAssembly 
            {
                set { m_toolAssembly = value; }
            }
            
            bool m_console;
            internal bool Console
            {
                get { return m_console; }
                set { m_console = value; }
            }

            InstrumentType m_instrumentType;
            internal InstrumentType InstrumentType
            {
                set { m_instrumentType = value; }
            }

            string[] m_constants;
            internal string[] Constants
            {
                set { m_constants = value; }
            }

            /// <summary>
            /// Null when compliance is not installed or its creation failed; _Cleanup disposes it
            /// only if set.
            /// </summary>
            ICompliance m_compliance;
            bool m_errorHasUserWhileNotRequired;
            internal bool ErrorHasUserWhileNotRequired
            {
                set { m_errorHasUserWhileNotRequired = value; }
            }

            string m_user;
            internal string User
            {
                set { m_user = value; }
            }

            string m_password;
            internal string Password
            {
                set { m_password = value; }
            }

            internal PresentationState PresentationState
            {
                get { return m_state; }
            }

            internal MainForm MainForm
            {
                get { return m_form; }
            }

            /// <summary>
            /// Traces enter and leave, and rethrows any failure after tracing it.
            /// </summary>
            internal void InitForm(object sender, EventArgs e)
            {
                Trace.WriteLineIf(TraceSwitches.TraceVerbose, "InitForm", CatEnter);
                try
                {
                    AppCommandContext context = sender as AppCommandContext;
                    _InitForm(context);
                }
                catch (Exception ex)
                {
                    Trace.WriteLineIf(TraceSwitches.TraceError, ex, CatError);
                    throw;
                }
                finally
                {
                    Trace.WriteLineIf(TraceSwitches.TraceVerbose, "InitForm", CatLeave);
                }
            }

            /// <summary>
            /// Builds the number formats, presentation state, navigator and form, loads tools,
            /// applies constants, starts add-ins and shows the window unless in console mode.
            /// </summary>
            private void _InitForm(AppCommandContext context)
            {
                // No splash in console mode; sp stays null and the using block below then skips
                // Dispose.
                SplashScreen sp = null;
                if (!m_console)
                {
                    sp = new SplashScreen();
                    sp.Show(typeof(SplashScreenWindow), 3000, TopMostMode.AllowAnyForm);
                }

                // The splash is disposed once the form is built and shown, ending it even if its
                // display time has not run out.
                using (sp)
                {
                    // The number format is set on the context and the core library before
                    // PresentationState is created with the same instrument type.
                    context.NumberFormat = new NumericFormat(m_instrumentType);

                    NumberFormats.InitCoreLibrary(m_instrumentType);
                    
                    m_state = new PresentationState(context, m_instrumentType);

                    m_dataNavigator = new DataNavigator(m_state);

                    // Closing the main form leads to ExitThread, which ends Application.Run in
                    // MainLoop.
                    m_form = new MainForm(m_dataNavigator);
                    // ExitThread rather than OnMainFormClosed, which under Mono needs the base
                    // MainForm that this context never sets.
                    m_form.Closed += delegate { ExitThread(); };
                    m_form.HandleAboutBox += new EventHandler(MainForm_ShowAboutBox);

                    // The UIState must be attached to the form before InitTools, ParseConstants
                    // and InitAddIns, which all work through it.
                    UIState uiState = new UIState(m_form);
                    m_form.UIState = uiState;

                    // tool dynamic loading and UI init.
                    m_form.InitTools(m_toolAssembly);

                    // Constants are applied after the tools load and before the add-ins start.
                    if (null != m_constants)
                        ParseConstants(uiState, m_constants);

                    //add-in init.
                    uiState.InitAddIns();

                    // In console mode the form is built but never shown, so only ExitThread ends
                    // the loop.
                    if (!m_console)
                    {//parameters ready. show form.
                        m_form.Show();
                        m_form.Update();
                    }
                }
            }

            /// <summary>
            /// Splits each entry at its first '=': "a=b=c" sets key "a" to "b=c", "=x" sets key ""
            /// to "x", and "flag" without '=' is ignored.
            /// </summary>
            static void ParseConstants(UIState uiState, string[] constants)
            {
                if (null == constants)
                    return;

                for (int i = 0; i < constants.Length; i++)
                {
                    string constant = constants[i];
                    int index = constant.IndexOf('=');
                    if (0 <= index)
                    {
                        string key = constant.Substring(0, index);
                        // Takes everything after the '='; for "a=" this is an empty string, so the
                        // key is still set.
                        string value = constant.Substring(index + 1, constant.Length - index - 1);
                        uiState.SetConstant(key, value); 
                    }
                }
            }


            /// <summary>
            /// The sender is cast directly to AppCommandContext.
            /// </summary>
            internal void InitCompliance(object sender, EventArgs e)
            {
                Trace.WriteLineIf(TraceSwitches.TraceVerbose, "InitCompliance", CatEnter);
                try
                {
                    AppCommandContext context = (AppCommandContext)sender;
                    _InitCompliance(context);
                }
                catch (Exception ex)
                {
                    Trace.WriteLineIf(TraceSwitches.TraceError, ex, CatError);
                    throw;
                }
                finally
                {
                    Trace.WriteLineIf(TraceSwitches.TraceVerbose, "InitCompliance", CatLeave);
                }
            }

            /// <summary>
            /// Creates the compliance instance, loads its configuration and logs the user on,
            /// either from the user switch or through a dialog. Each failure sets an exit code and
            /// stops the loop; on success the form is told compliance is ready.
            /// </summary>
            void _InitCompliance(AppCommandContext context)
            {
                // Without an installed compliance component the method returns before
                // ComplianceInitialized, and m_compliance stays null.
                if (!ComplianceFactory.IsInstalled)
                    return;
                
                try
                {
                    // The same instance is also exposed to the context through its light
                    // interface.
                    m_compliance = ComplianceFactory.CreateInstance(context);
                    context.ComplianceLight = (IComplianceLight)m_compliance;
                }
                catch (System.ComponentModel.LicenseException ex)
                {
                    Trace.WriteLineIf(TraceSwitches.TraceError, ex, CatError);
                    // License failure: error shown, Continue and run-loop flags cleared, so later
                    // steps and MainLoop do nothing.
                    CommandLine.ExitCode = ExitCodeErrorComplianceLicense;
                    HandleException(ex, true);
                    return;
                }

                try
                {
                    m_compliance.InitConfiguration();
                }
                catch (System.Security.SecurityException ex)
                {
                    Trace.WriteLineIf(TraceSwitches.TraceError, ex, CatError);
                    // A SecurityException while loading the configuration maps to the general
                    // error code.
                    CommandLine.ExitCode = ExitCodeErrorGeneral;
                    HandleException(ex, true);
                    return;
                }

                // An explicit user always takes the non-interactive logon path, in console or
                // window mode.
                if (!string.IsNullOrEmpty(m_user))
                {
                    // Only with the errorHasUserWhileNotRequired switch is a superfluous user an
                    // error; without it the logon below is still attempted.
                    if (m_errorHasUserWhileNotRequired && !m_compliance.LogonRequired)
                    {
                        Trace.WriteLineIf(TraceSwitches.TraceError, QuantAnalysis.Properties.Resources.ErrMsg_LogonNotRequired, CatError);
                        CommandLine.ExitCode = ExitCodeErrorComplianceLogOnNotRequired;
                        HandleError(QuantAnalysis.Properties.Resources.ErrMsg_LogonNotRequired, true);
                        return;
                    }

                    try
                    {
                        // Logon failures are expected as Win32Exception; any other exception type
                        // goes on up to InitCompliance, which traces and rethrows it.
                        m_compliance.Logon(m_user, m_password);
                    }
                    catch (System.ComponentModel.Win32Exception ex)
                    {
                        Trace.WriteLineIf(TraceSwitches.TraceError, ex, CatError);
                        CommandLine.ExitCode = ExitCodeErrorComplianceLogOn;
                        HandleException(ex, true);
                        return;
                    }
                }
                else if (m_compliance.LogonRequired)
                {
                    // Console mode cannot prompt, so a required logon without a user ends the run
                    // with the logon-required code.
                    if (m_console)
                    {
                        if (string.IsNullOrEmpty(m_user))
                        {
                            CommandLine.ExitCode = ExitCodeErrorComplianceLogOnRequired;
                            HandleError(QuantAnalysis.Properties.Resources.ErrMsg_SpecifyUserName, true);
                            return;
                        }
                    }
                    else
                    {
                        using (LogonUserDialog dlg = new LogonUserDialog())
                        {
                            dlg.Compliance = m_compliance;
                            // The dialog is owned by the main form; any result but OK sets the
                            // logon error and clears the run-loop flag, after which the method
                            // still reaches ComplianceInitialized.
                            if (DialogResult.OK != dlg.ShowDialog(m_form))
                            {
                                CommandLine.ExitCode = ExitCodeErrorComplianceLogOn;
                                HandleError(QuantAnalysis.Properties.Resources.ErrMsg_LogonRequired, true);
                            }
                        }
                    }
                }

                m_form.ComplianceInitialized();
            }


            /// <summary>
            /// Flattens the exception chain into one message: each InnerException is visited,
            /// TargetInvocationException wrappers add no text, and at most 100 levels are read. For
            /// a TargetInvocationException wrapping an IOException "Disk full", the text shown is
            /// just "Disk full".
            /// </summary>
            internal void HandleException(Exception ex, bool exit)
            {
                // Continue is cleared on every error; the run loop is cleared only when exit is
                // true.
                m_continue = false;
                if (exit)
                    m_runloop = false;

                int i = 0;
                StringBuilder message = new StringBuilder();
                while (null != ex && 100 > i)
                {
                    i++;
                    if (!(ex is System.Reflection.TargetInvocationException))
                    {
                        if (0 < message.Length)
                            message.AppendLine();
                        message.Append(ex.Message);
                    }

                    ex = ex.InnerException;
                }

                ShowErrorMessage(message.ToString());
            }
            
            /// <summary>
            /// Same flag handling as HandleException, for a message with no exception behind it.
            /// </summary>
            internal void HandleError(string message, bool exit)
            {
                m_continue = false;
                if (exit)
                    m_runloop = false;
                
                ShowErrorMessage(message);
            }

            private void ShowErrorMessage(string message)
            {
                // Console mode writes to standard error through the ErrMsg_Error format; otherwise
                // a warning box is shown over the main form.
                if (m_console)
                    System.Console.Error.WriteLine(QuantAnalysis.Properties.Resources.ErrMsg_Error, message);
                else
                    Utilities.ShowMessage(m_form,
                        message,
                        null,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
            }

            /// <summary>
            /// Static, since everything it needs comes from the sender, the MainForm that raised
            /// HandleAboutBox.
            /// </summary>
            private static void MainForm_ShowAboutBox(object sender, EventArgs e)
            {
                MainForm form = (MainForm)sender;
                using (AboutDialog dlg = new AboutDialog())
                {
                    // The about box shows the instrument type in use, in its display form.
                    string instrumentTypeStr = Utilities.GetInstrumentTypeDisplayName(form.PresentationState.InstrumentType);
                    dlg.SubApp = string.Format(CultureInfo.CurrentUICulture, QuantAnalysis.Properties.Resources.Label_Flavor, instrumentTypeStr);
                    dlg.ShowDialog(form);
                }
            }

            internal void MainLoop(object sender, EventArgs e)
            {
                Trace.WriteLineIf(TraceSwitches.TraceVerbose, "MainLoop", CatEnter);
                try
                {
                    // Skips the loop after a fatal start-up error, so the program proceeds
                    // straight to cleanup.
                    if (!m_runloop)
                        return;

                    // Runs the loop on this ApplicationContext; it ends when ExitThread is called
                    // (also when the main form closes).
                    Application.Run(this);
                }
                catch (Exception ex)
                {
                    Trace.WriteLineIf(TraceSwitches.TraceVerbose, "Exception in MainLoop", CatVerbose);
                    Trace.WriteLineIf(TraceSwitches.TraceError, ex);
                    throw;
                }
                finally
                {
                    Trace.WriteLineIf(TraceSwitches.TraceVerbose, "MainLoop", CatLeave);
                }
            }


            /// <summary>
            /// Traces enter and leave around _Cleanup; exceptions are traced under the verbose
            /// switch and rethrown.
            /// </summary>
            internal void Cleanup(object sender, EventArgs e)
            {
                Trace.WriteLineIf(TraceSwitches.TraceVerbose, "Cleanup", CatEnter);
                try
                {
                    _Cleanup();
                }
                catch (Exception ex)
                {
                    Trace.WriteLineIf(TraceSwitches.TraceVerbose, ex, CatError);
                    throw;
                }
                finally
                {
                    Trace.WriteLineIf(TraceSwitches.TraceVerbose, "Cleanup", CatLeave);
                }
            }

            /// <summary>
            /// Releases add-ins, form, navigator, state and compliance, nulling each field so a
            /// second call finds nothing to do.
            /// </summary>
            private void _Cleanup()
            {
                if (null != m_form && !m_form.IsDisposed)
                {
                    // Add-ins are cleaned while the form and UIState are still alive.
                    UIState uiState = m_form.UIState as UIState;
                    if (null != uiState)
                        uiState.CleanAddIns();

                    m_form.Dispose();
                    m_form = null;
                }

                if (null != m_dataNavigator)
                {
                    m_dataNavigator.Dispose();
                    m_dataNavigator = null;
                }

                if (null != m_state)
                {
                    m_state.Dispose();
                    m_state = null;
                }

                if (null != m_compliance)
                {
                    m_compliance.Dispose();
                    m_compliance = null;
                }
                // Clears m_form for the path where the form was already disposed, for example
                // after the user closed it.
                m_form = null;
            }
        }

        /// <summary>
        /// Start-up step that opens the batch named on the command line in the shared main form.
        /// </summary>
        class OpenBatchProcess
        {
            MainFormProcess m_mainFormProcess;
            string m_batchFile;

            internal OpenBatchProcess(MainFormProcess mainFormProcess, string batchFile)
            {
                m_mainFormProcess = mainFormProcess;
                m_batchFile = batchFile;
            }

            internal void OpenBatch(object sender, EventArgs e)
            {
                try
                {
                    // A failed earlier step, such as compliance, skips the batch entirely.
                    if (!m_mainFormProcess.Continue)
                        return;

                    _OpenBatch();
                }
                catch (Exception ex)
                {
                    Trace.WriteLineIf(TraceSwitches.TraceError, ex, CatError);
                    // Only ApplicationCommandException, such as a missing batch, is reported to
                    // the user; any other exception is rethrown to the caller of the step.
                    if (Utilities.IsKnownException(ex, new Type[] {typeof(ApplicationCommandException)}))
                    {
                        CommandLine.ExitCode = ExitCodeErrorGeneral;
                        // exit only in console mode, where no window would end the loop; the
                        // window can still open, but Continue is now false and the later script
                        // step is skipped.
                        m_mainFormProcess.HandleException(ex, m_mainFormProcess.Console);
                    }
                    else
                        throw;
                }
            }

            /// <summary>
            /// Resolves the switch value into a folder and a batch file name, then opens it through
            /// OpenBatchHelper with the form's UIState.
            /// </summary>
            private void _OpenBatch()
            {
                string folder = null;
                string fileName = null;

                // A directory path must contain exactly one batch file: none or several throw, and
                // exactly one supplies the file name.
                if (Directory.Exists(m_batchFile) && FileAttributes.Directory == (File.GetAttributes(m_batchFile) & FileAttributes.Directory))
                {
                    // batch folder specified
                    folder = m_batchFile;
                    string[] batchFiles = FileUtilities.FindBatchFiles(folder);
                    if (0 == batchFiles.Length)
                        throw new ApplicationCommandException(string.Format(CultureInfo.CurrentUICulture, QuantAnalysis.Properties.Resources.ErrMsg_BatchFolderNotContainsBatchFile, folder));
                    else if (1 < batchFiles.Length)
                        throw new ApplicationCommandException(string.Format(CultureInfo.CurrentUICulture, QuantAnalysis.Properties.Resources.ErrMsg_BatchFolderContainsMultipleBatchFiles, folder));
                    else
                        fileName = Path.GetFileName(batchFiles[0]);
                }
                else if (File.Exists(FileUtilities.GetBatchFilePath(Path.GetDirectoryName(m_batchFile), Path.GetFileName(m_batchFile))))
                {
                    // Otherwise the value is read as folder plus file name, and it is accepted
                    // only if GetBatchFilePath built from those two parts names an existing file.
                    folder = Path.GetDirectoryName(m_batchFile);
                    fileName = Path.GetFileName(m_batchFile);
                }
                else
                {
                    // Neither form matched; the error shows the folder and name parts separately.
                    throw new ApplicationCommandException(string.Format(CultureInfo.CurrentUICulture, QuantAnalysis.Properties.Resources.ErrMsg_BatchFileNotFound, Path.GetDirectoryName(m_batchFile), Path.GetFileName(m_batchFile)));
                }

                // Every path that gets here has set both parts; the other outcomes have thrown.
                if (null != folder && null != fileName)
                    OpenBatchHelper.Do(m_mainFormProcess.MainForm.UIState, folder, fileName);
            }
        }

        /// <summary>
        /// Runs the script files one after another on the presentation state. Each completion
        /// callback calls RunScript again, m_current moves through the list, and m_exception
        /// carries an unexpected script failure to the UI thread.
        /// </summary>
        class RunScriptProcess
        {
            const string CatEnter = "[ENTER] CommandLine.RunScriptProcess";
            const string CatLeave = "[LEAVE] CommandLine.RunScriptProcess";
            const string CatError = "[ERROR] CommandLine.RunScriptProcess";

            MainFormProcess m_mainFormProcess;

            string[] m_scriptFiles;
            /// <summary>
            /// Index of the next script to start; it is advanced before the file is checked, so a
            /// missing file is not tried again.
            /// </summary>
            int m_current;
            bool m_exitOnFinish;
            /// <summary>
            /// Set by ScriptAsyncCallback for exception types that are not in its known list;
            /// DoRunScript then raises it on the next idle event.
            /// </summary>
            Exception m_exception;

            internal RunScriptProcess(MainFormProcess mainFormProcess, string[] scriptFiles, bool exitOnFinish)
            {
                m_mainFormProcess = mainFormProcess;
                m_scriptFiles = scriptFiles;
                m_exitOnFinish = exitOnFinish;
            }

            /// <summary>
            /// Called once from the start-up list and again after every script completes, with null
            /// sender and args in that case.
            /// </summary>
            internal void RunScript(object sender, EventArgs e)
            {
                Trace.WriteLineIf(TraceSwitches.TraceVerbose, "RunScript", CatEnter);
                try
                {
                    if (!m_mainFormProcess.Continue)
                        return;

                    // DoRunScript is queued through the presentation state's synchronizing object
                    // instead of being called directly, so the script chain continues there rather
                    // than inside this call.
                    Action runScript = DoRunScript;
                    m_mainFormProcess.PresentationState.SynchronizeInvoke.BeginInvoke(runScript, null);
                }
                catch (Exception ex)
                {
                    Trace.WriteLineIf(TraceSwitches.TraceError, ex, CatError);
                    throw;
                }
                finally
                {
                    Trace.WriteLineIf(TraceSwitches.TraceError, "RunScript", CatLeave);
                }
            }

            private void DoRunScript()
            {
                Trace.WriteLineIf(TraceSwitches.TraceVerbose, "DoRunScript", CatEnter);
                try
                {
                    // An unknown script failure is thrown from an Application.Idle handler,
                    // wrapped in UIException, so it surfaces through the message loop.
                    if (null != m_exception)
                    {
                        EventHandler throwException = null;
                        throwException = delegate(object sender, EventArgs e)
                        {
                            // The handler unhooks itself before throwing, so it fires on a single
                            // idle event only.
                            Application.Idle -= throwException;
                            throw new UIException(m_exception.Message, m_exception);
                        };
                        Application.Idle += throwException;
                        return;
                    }

                    // Does not start a script while another command is still running on the
                    // context.
                    if (m_mainFormProcess.PresentationState.Context.IsCommandRunning)
                        return;

                    RunNext();
                }
                catch (Exception ex)
                {
                    Trace.WriteLineIf(TraceSwitches.TraceVerbose, ex, CatError);
                    throw;
                }
                finally
                {
                    Trace.WriteLineIf(TraceSwitches.TraceVerbose, "DoRunScript", CatLeave);
                }
            }

            /// <summary>
            /// A known ApplicationCommandException, such as a missing script file, sets the general
            /// exit code, stops the loop and, in console mode, exits the thread.
            /// </summary>
            private void RunNext()
            {
                try
                {
                    _RunNext();
                }
                catch (Exception ex)
                {
                    Trace.WriteLineIf(TraceSwitches.TraceError, ex, CatError);
                    if (Utilities.IsKnownException(ex, new Type[] { typeof(ApplicationCommandException) }))
                    {
                        CommandLine.ExitCode = ExitCodeErrorGeneral;
                        m_mainFormProcess.HandleException(ex, true);
                        if (m_exitOnFinish)
                            m_mainFormProcess.ExitThread();
                    }
                    else
                        throw;
                }
            }

            /// <summary>
            /// Starts the script at m_current, or ends the run when the list is exhausted. With two
            /// files: call one runs file 0 and m_current becomes 1, its callback runs file 1 and it
            /// becomes 2, and the next callback finds 2 &gt;= 2 and exits in console mode.
            /// </summary>
            private void _RunNext()
            {
                // In window mode the program stays open after the last script; only console mode
                // exits here.
                if (m_current >= m_scriptFiles.Length)
                {
                    if (m_exitOnFinish)
                        m_mainFormProcess.ExitThread();

                    return;
                }

                // Stops the chain after an error handler has cleared Continue.
                if (!m_mainFormProcess.Continue)
                    return;

                string scriptFile = m_scriptFiles[m_current];
                m_current++;

                if (!File.Exists(scriptFile))
                    throw new ApplicationCommandException(string.Format(CultureInfo.CurrentUICulture, QuantAnalysis.Properties.Resources.ErrMsg_ScriptFileNotFound, scriptFile));

                // Options such as references, imports and language are parsed from the script file
                // itself, and its text is read separately through the reader.
                using (ScriptFile scriptFileOptions = ScriptFile.ParseOptions(scriptFile))
                using (StreamReader reader = new StreamReader(scriptFile))
                {
                    // The UIState's script interface is passed as a MarshalByRefObject; it is null
                    // if the interface does not derive from that type.
                    MarshalByRefObject scriptInterface = m_mainFormProcess.MainForm.UIState.ScriptInterface as MarshalByRefObject;

                    // Asynchronous: this returns at once and ScriptAsyncCallback runs when the
                    // script ends; the using blocks dispose the reader and options as soon as this
                    // call returns.
                    m_mainFormProcess.PresentationState.BeginRunScript(
                        scriptFileOptions.GetReferences(), scriptFileOptions.GetImports(), scriptFileOptions.Language, 
                        reader, scriptInterface, ScriptAsyncCallback, null);
                }
            }

            /// <summary>
            /// Completion callback for BeginRunScript; it collects the script result and then
            /// always calls RunScript to keep the chain going.
            /// </summary>
            private void ScriptAsyncCallback(IAsyncResult result)
            {
                Trace.WriteLineIf(TraceSwitches.TraceVerbose, "ScriptAsyncCallback", CatEnter);
                try
                {
                    // EndRunScript rethrows a failure raised by the script.
                    m_mainFormProcess.PresentationState.EndRunScript(result);
                }
                catch (Exception ex)
                {
                    Trace.WriteLineIf(TraceSwitches.TraceError, ex, CatError);
                    // Listed failure types are reported, set the general exit code and stop the
                    // run; any other type is stored for DoRunScript to raise on the UI thread.
                    if (Utilities.IsKnownException(ex, 
                        new Type[]{
                            typeof(ApplicationCommandException), 
                            typeof(System.Security.SecurityException), 
                            typeof(AuditTrailException),
                            typeof(CommandPermissionException)}))
                    {
                        CommandLine.ExitCode = ExitCodeErrorGeneral;
                        m_mainFormProcess.HandleException(ex, true);
                        if (m_exitOnFinish)
                            m_mainFormProcess.ExitThread();
                    }
                    else
                    {
                        // Continue stays true here, so the next RunScript call still reaches
                        // DoRunScript, which raises this exception.
                        m_exception = ex;
                    }
                }
                // After a known failure Continue is false, so this call returns at once and no
                // further script starts.
                RunScript(null, null);
                Trace.WriteLineIf(TraceSwitches.TraceVerbose, "ScriptAsyncCallback", CatLeave);
            }
        }
    }
}
