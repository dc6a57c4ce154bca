namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.CommandLineParse
{
    public static class SwitchName
    {
        /// <summary>
        /// The switch that takes the argument given without a switch name.
        /// </summary>
        public const string BatchFile = "";
    }
}
