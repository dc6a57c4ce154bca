/*
 * Tests opening the batch named by the first argument: a folder with exactly one batch file opens
 * in the main window's grid, while an empty folder, a folder with two batch files or a path to a
 * file end the run with the general error code before any script runs.
 */
using System.IO;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using Xunit;

namespace QuantAnalysis.Tests
{
    public class BatchTests
    {
        private ProgramRun m_run = new ProgramRun();

        [Fact]
        public void BatchFolderOpensInTheGrid()
        {
            string folder = m_run.WriteBatch("b1", "b1");
            string script = m_run.WriteWindowScript("form.Invoke(new Action(delegate { DataGridView grid = (DataGridView)form.Controls[0]; "
                + "text = form.Text + \"|\" + form.PresentationState.Batch.Tables[0].Rows.Count + \"|\" + grid.Rows.Count + \"|\" + grid.Rows[0].Cells[1].FormattedValue; }));");

            Assert.Equal(0, m_run.Main(new string[0], folder, "-DefineConstant", m_run.Out, "-script", script));
            // The title names the file, both samples fill the table and the grid, and the first
            // concentration, 1.23456, shows as 1.2346.
            Assert.Equal("Quantitative Analysis - b1.batch.xml|2|2|1.2346", m_run.Output);
        }

        [Theory]
        [InlineData("none")]
        [InlineData("several")]
        [InlineData("none/b1.batch.xml")]
        public void BatchErrorsEndWithTheGeneralCodeAndSkipTheScripts(string batch)
        {
            // none stays empty, several gets two batch files, and none/b1.batch.xml names a file
            // that does not exist.
            Directory.CreateDirectory(m_run.PathOf("none"));
            m_run.WriteBatch("several", "b1");
            m_run.WriteBatch("several", "b2");

            Assert.Equal(CommandLine.ExitCodeErrorGeneral, m_run.Main(new string[0], m_run.PathOf(batch), "-console", "-DefineConstant", m_run.Out, "-script", m_run.WriteMarkScript()));
            Assert.Null(m_run.Output);
        }
    }
}
