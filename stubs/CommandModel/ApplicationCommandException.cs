// Stand-in for the command-model library, which cannot be had here.
using System;

namespace Agilent.MassSpectrometry.CommandModel
{
    public class ApplicationCommandException : Exception
    {
        public ApplicationCommandException(string message)
            : base(message)
        {
        }
    }
}
