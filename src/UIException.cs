/*
 * Exception that carries a message together with the exception that caused it.
 */
using System;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    public class UIException : Exception
    {
        public UIException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
