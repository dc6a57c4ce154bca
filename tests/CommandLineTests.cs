/*
 * Tests the command line: parsing into CommandLine, the messages for wrong arguments, the exit
 * code Main returns for them, the help text, the main window's menus with the About dialog, and
 * add-ins being initialized before the scripts and disposed after them.
 */
using System;
using System.IO;
using System.Resources;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.CommandLineParse;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIScriptIF;
using Xunit;

namespace QuantAnalysis.Tests
{
    public class CommandLineTests
    {
        private ProgramRun m_run = new ProgramRun();

        [Fact]
        public void ParseFillsTheCommandLine()
        {
            CommandLine commandLine = new CommandLine();
            // Switch names match regardless of case (-I, -SCRIPT), 2D is taken as Liquid2d,
            // -script and -DefineConstant take every argument up to the next switch, a second
            // -script adds to the first list, and the batch file is the only bare argument.
            new CommandLineParser().Parse(new[] { "b1", "-I", "2D", "-script", "a.cs", "b.cs", "-DefineConstant", "x=1", "-SCRIPT", "c.cs", "-console" }, commandLine);

            Assert.Equal("b1", commandLine.BatchFile);
            Assert.Equal("Liquid2d", commandLine.Instrument);
            Assert.Equal(new[] { "a.cs", "b.cs", "c.cs" }, commandLine.ScriptFiles);
            Assert.Equal(new[] { "x=1" }, commandLine.DefineConstants);
            Assert.True(commandLine.Console);

            // Parsing into the same object again replaces the instrument, and the value ignores
            // case: liquid gives Liquid.
            new CommandLineParser().Parse(new[] { "-instrument", "liquid" }, commandLine);
            Assert.Equal("Liquid", commandLine.Instrument);
        }

        [Theory]
        [InlineData("-i gas", "'gas' is not a valid instrument type. Valid types: Liquid, Liquid2d.")]
        [InlineData("-nosuch", "Unknown switch: -nosuch")]
        [InlineData("-i", "The switch -i needs a value.")]
        [InlineData("-script -console", "The switch -script needs a value.")]
        [InlineData("b1 b2", "Unexpected argument: b2")]
        public void ParseRefusesWrongArguments(string args, string message)
        {
            // Splitting at spaces makes separate arguments; "-script -console" fails because a
            // switch is not taken as a value, and "b1 b2" fails because only one bare argument is
            // allowed.
            CommandLineException ex = Assert.Throws<CommandLineException>(() => new CommandLineParser().Parse(args.Split(' '), new CommandLine()));
            Assert.Equal(message, ex.Message);
        }

        [Theory]
        [InlineData("-console -i gas")]
        [InlineData("-console -culture xx-nosuch")]
        public void MainReturnsTheCommandLineErrorCode(string args)
        {
            // Both an unknown instrument and an unknown culture name end Main with the
            // command-line error code.
            Assert.Equal(CommandLine.ExitCodeErrorCommandLine, m_run.Main(new string[0], args.Split(' ')));
        }

        [Fact]
        public void HelpListsTheVisibleSwitchesWithTheirDescriptions()
        {
            // HelpWriter is created in a fresh domain that has the program's configuration and is
            // called through a proxy; the domain is unloaded as soon as the text is back.
            AppDomain domain = m_run.CreateDomain();
            string help = ((HelpWriter)domain.CreateInstanceAndUnwrap(typeof(HelpWriter).Assembly.FullName, typeof(HelpWriter).FullName)).Write(40);
            AppDomain.Unload(domain);

            // At width 40 the descriptions wrap under a four-space indent, and only four switches
            // are listed, so -console, -user and -culture are left out; carriage returns are
            // removed so the line ending does not matter.
            Assert.Equal("-help, -?\n    Shows this help.\n-instrument, -i <Instrument>\n    The instrument type: Liquid (the\n    default), Liquid2d or 2d.\n"
                + "-script <ScriptFile> ...\n    Runs the script files (.cs or .vb)\n    in order after the main window\n    opens.\n"
                + "-DefineConstant <Constant> ...\n    Defines constants as name=value that\n    scripts read with\n    UIState.GetConstant(name).\n", help.Replace("\r", ""));
        }

        [Fact]
        public void MainWindowHasTheToolMenusAndAboutNamesTheFlavor()
        {
            // BeginInvoke queues the About click without waiting, so the script is not held until
            // the click handler returns; it then polls every 50 ms until an AboutDialog is among
            // the open forms, reads SubApp and closes the dialog.
            string script = m_run.WriteWindowScript(
                "form.Invoke(new Action(delegate { foreach (ToolStripMenuItem menu in form.MainMenuStrip.Items) text += menu.Text + \">\" + menu.DropDownItems[0].Text + \";\"; }));\n"
                + "form.BeginInvoke(new Action(((ToolStripMenuItem)form.MainMenuStrip.Items[1]).DropDownItems[0].PerformClick));\n"
                + "Form about = null;\n"
                + "while (null == about) { System.Threading.Thread.Sleep(50); form.Invoke(new Action(delegate { foreach (Form open in Application.OpenForms) if (open is Agilent.MassSpectrometry.DataAnalysis.Quantitative.Dialogs.AboutDialog) about = open; })); }\n"
                + "form.Invoke(new Action(delegate { text += ((Agilent.MassSpectrometry.DataAnalysis.Quantitative.Dialogs.AboutDialog)about).SubApp; about.Close(); }));");

            Assert.Equal(0, m_run.Main(new string[0], "-i", "2d", "-DefineConstant", m_run.Out, "-script", script));
            // Exactly two menus, File starting with Exit and Help starting with About; -i 2d gives
            // the Liquid 2D flavor.
            Assert.Equal("&File>E&xit;&Help>&About;Liquid 2D flavor", m_run.Output);
        }

        [Fact]
        public void AddInsAreInitializedAtStartAndDisposedAtTheEnd()
        {
            string[] settings = { "AddIns=" + typeof(RecordingAddIn).AssemblyQualifiedName };
            Assert.Equal(0, m_run.Main(settings, "-console", "-DefineConstant", m_run.Out, "-script", m_run.WriteMarkScript()));
            // Initialize comes before the mark script and Dispose after it, even in console mode.
            Assert.Equal("Initialize;ran;Dispose;", m_run.Output);
        }

        /// <summary>
        /// Being a MarshalByRefObject, it is used through a proxy and only the string crosses back.
        /// </summary>
        public class HelpWriter : MarshalByRefObject
        {
            public string Write(int width)
            {
                StringWriter writer = new StringWriter();
                new CommandLineParser().DisplayOptionDescriptions(typeof(CommandLine), new ResourceManager("QuantAnalysis.Properties.Resources", typeof(CommandLine).Assembly), writer, width);
                return writer.ToString();
            }
        }

        public class RecordingAddIn : IAddIn
        {
            private string m_file;

            /// <summary>
            /// The out constant is already defined when add-ins are initialized, and the path is
            /// kept so that Dispose writes to the same file.
            /// </summary>
            public void Initialize(IUIState uiState)
            {
                m_file = uiState.GetConstant("out");
                File.AppendAllText(m_file, "Initialize;");
            }

            public void Dispose()
            {
                File.AppendAllText(m_file, "Dispose;");
            }
        }
    }
}
