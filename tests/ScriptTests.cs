/*
 * Tests running scripts in console mode: scripts run in the given order and read the constants,
 * while a missing, uncompilable or throwing script ends the run with the general error code and
 * skips every later script.
 */
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using Xunit;

namespace QuantAnalysis.Tests
{
    public class ScriptTests
    {
        private ProgramRun m_run = new ProgramRun();

        [Fact]
        public void ConsoleRunsTheScriptsInOrderWithTheConstants()
        {
            // The //#import line comes before an ordinary comment line and the first statement.
            string second = m_run.Write("second.cs", "//#import System.IO\n// the options end at the first statement\n"
                + "File.AppendAllText(UIState.GetConstant(\"out\"), UIState.GetConstant(\"eq\") + (null == UIState.GetConstant(\"none\")));");

            // eq=a=b splits at its first equals sign, so eq reads a=b; an undefined constant reads
            // as null, so the output ends in True.
            Assert.Equal(0, m_run.Main(new string[0], "-console", "-DefineConstant", m_run.Out, "eq=a=b", "-script", m_run.WriteMarkScript(), second));
            Assert.Equal("ran;a=bTrue", m_run.Output);
        }

        [Theory]
        [InlineData("missing.cs", null)]
        [InlineData("misspelt.cs", "UIState.OpenBatchh(\"a\", \"b\");")]
        [InlineData("throws.cs", "throw new Agilent.MassSpectrometry.CommandModel.ApplicationCommandException(\"failed\");")]
        public void ScriptErrorsEndWithTheGeneralCodeAndSkipLaterScripts(string name, string text)
        {
            string failing = null == text ? m_run.PathOf(name) : m_run.Write(name, text);

            // The failing script comes first, so the mark script never writes and out.txt is never
            // created.
            Assert.Equal(CommandLine.ExitCodeErrorGeneral, m_run.Main(new string[0], "-console", "-DefineConstant", m_run.Out, "-script", failing, m_run.WriteMarkScript()));
            Assert.Null(m_run.Output);
        }
    }
}
