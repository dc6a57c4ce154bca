/*
 * Thrown for unusable command-line input; Main catches it and reports its message.
 */
using System;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.CommandLineParse
{
    public class CommandLineException : Exception
    {
        public CommandLineException(string message)
            : base(message)
        {
        }
    }
}
