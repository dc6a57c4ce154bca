/*
 * Tests logon through StubCompliance, chosen by the Compliance setting: a valid -user and
 * -password shows the user name in the status bar's first item, and each compliance error ends the
 * run with its own code before any script runs.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace QuantAnalysis.Tests
{
    public class ComplianceTests
    {
        private ProgramRun m_run = new ProgramRun();

        [Fact]
        public void LogonFromTheCommandLineShowsTheUserInTheStatusBar()
        {
            string script = m_run.WriteWindowScript("form.Invoke(new Action(delegate { text = ((StatusStrip)form.Controls[1]).Items[0].Text; }));");

            Assert.Equal(0, m_run.Main(new[] { ProgramRun.Compliance, "ComplianceUsers=anna:secret" }, "-user", "anna", "-password", "secret", "-DefineConstant", m_run.Out, "-script", script));
            Assert.Equal("anna", m_run.Output);
        }

        /// <summary>
        /// A wrong password gives 0x00020004; a user while logon is not required gives 0x00020002
        /// when -errorHasUserWhileNotRequired is given; no user when one is required gives
        /// 0x00020003; no configured users, where InitConfiguration throws SecurityException, gives
        /// 0x00010000.
        /// </summary>
        [Theory]
        [InlineData("true", "anna:secret", "-user anna -password wrong", 0x00020004)]
        [InlineData("false", "anna:secret", "-user anna -password secret -errorHasUserWhileNotRequired", 0x00020002)]
        [InlineData("true", "anna:secret", "", 0x00020003)]
        [InlineData("true", "", "-user anna -password secret", 0x00010000)]
        public void ComplianceErrorsEndWithTheirCodesBeforeTheScripts(string logonRequired, string users, string args, int exitCode)
        {
            List<string> all = new List<string>(args.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            all.AddRange(new[] { "-console", "-DefineConstant", m_run.Out, "-script", m_run.WriteMarkScript() });

            Assert.Equal(exitCode, m_run.Main(new[] { ProgramRun.Compliance, "ComplianceLogonRequired=" + logonRequired, "ComplianceUsers=" + users }, all.ToArray()));
            Assert.Null(m_run.Output);
        }
    }
}
