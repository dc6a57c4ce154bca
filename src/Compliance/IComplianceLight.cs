/*
 * Supplies the user name that MainForm shows in its status bar.
 */
namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.Compliance
{
    public interface IComplianceLight
    {
        string UserName { get; }
    }
}
