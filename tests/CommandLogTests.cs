/*
 * Tests the command log enabled by CommandLogSwitch: each batch opened, from the command line or
 * by a script, is written to the file at CommandLogFilePath as a UIState.OpenBatch call, in C# by
 * default or in Visual Basic, and a path that cannot be created leaves logging off without failing
 * the run.
 */
using System;
using System.IO;
using Xunit;

namespace QuantAnalysis.Tests
{
    public class CommandLogTests
    {
        private ProgramRun m_run = new ProgramRun();

        [Fact]
        public void CommandLogHoldsTheOpenedBatchesAsAScriptThatRunsAgain()
        {
            string b1 = m_run.WriteBatch("b1", "b1");
            string b2 = m_run.WriteBatch("b2", "b2");
            string openB2 = m_run.Write("open.cs", "UIState.OpenBatch(\"" + b2 + "\", \"b2.batch.xml\");");

            // $(user) and $(time) in the path become the user name and a stamp of eight and six
            // digits joined by an underscore, as the pattern checks.
            Assert.Equal(0, m_run.Main(new[] { "CommandLogSwitch=true", "CommandLogFilePath=" + m_run.PathOf("log/$(user)_$(time).cs") }, b1, "-console", "-script", openB2));
            string[] logs = Directory.GetFiles(m_run.PathOf("log"));
            Assert.Matches("^" + Environment.UserName + "_[0-9]{8}_[0-9]{6}\\.cs$", Path.GetFileName(logs[0]));
            string log = File.ReadAllText(logs[0]);
            Assert.Equal("UIState.OpenBatch(\"" + b1 + "\", \"b1.batch.xml\");\nUIState.OpenBatch(\"" + b2 + "\", \"b2.batch.xml\");\n", log.Replace("\r", ""));

            // Running the log as a script opens the same batches again and logs the same text, so
            // the log can be replayed.
            Assert.Equal(0, m_run.Main(new[] { "CommandLogSwitch=true", "CommandLogFilePath=" + m_run.PathOf("replay.cs") }, "-console", "-script", logs[0]));
            Assert.Equal(log, m_run.Read("replay.cs"));
        }

        [Fact]
        public void CommandLogInVisualBasic()
        {
            string b1 = m_run.WriteBatch("b1", "b1");

            Assert.Equal(0, m_run.Main(new[] { "CommandLogSwitch=true", "CommandLogLanguage=VB", "CommandLogFilePath=" + m_run.PathOf("log.vb") }, b1, "-console", "-DefineConstant", m_run.Out, "-script", m_run.WriteMarkScript()));
            // The Visual Basic form has no closing semicolon.
            Assert.Equal("UIState.OpenBatch(\"" + b1 + "\", \"b1.batch.xml\")\n", m_run.Read("log.vb").Replace("\r", ""));
        }

        [Fact]
        public void UnusableCommandLogPathLeavesLoggingOff()
        {
            string file = m_run.Write("file", "");

            // A folder path under a plain file cannot be created, yet the run succeeds, the script
            // still runs and the file stays empty.
            Assert.Equal(0, m_run.Main(new[] { "CommandLogSwitch=true", "CommandLogFilePath=" + file + "/log.cs" }, "-console", "-DefineConstant", m_run.Out, "-script", m_run.WriteMarkScript()));
            Assert.Equal("ran;", m_run.Output);
            Assert.Equal("", File.ReadAllText(file));
        }
    }
}
