/*
 * An exception that carries only a message and adds no members of its own.
 */
using System;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.Compliance
{
    public class CommandPermissionException : Exception
    {
        public CommandPermissionException(string message)
            : base(message)
        {
        }
    }
}
