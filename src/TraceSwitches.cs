/*
 * Exposes the error and verbose levels of the QuantTrace switch as read-only flags; the level
 * comes from the application configuration, and is off when none is set.
 */
using System.Diagnostics;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    public static class TraceSwitches
    {
        private static TraceSwitch s_switch = new TraceSwitch("QuantTrace", "Quantitative analysis trace");

        public static bool TraceError
        {
            get { return s_switch.TraceError; }
        }

        public static bool TraceVerbose
        {
            get { return s_switch.TraceVerbose; }
        }
    }
}
