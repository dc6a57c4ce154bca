/*
 * Holds the process-wide NumericFormat; Current is null until InitCoreLibrary runs, and each call
 * replaces it.
 */
namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    public static class NumberFormats
    {
        private static NumericFormat s_current;

        public static NumericFormat Current
        {
            get { return s_current; }
        }

        public static void InitCoreLibrary(InstrumentType instrumentType)
        {
            s_current = new NumericFormat(instrumentType);
        }
    }
}
