/*
 * A compliance component that reports whether logon is required, sets up its configuration, logs a
 * user on and is released through Dispose.
 */
using System;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.Compliance
{
    public interface ICompliance : IDisposable
    {
        bool LogonRequired { get; }

        void InitConfiguration();

        void Logon(string user, string password);
    }
}
