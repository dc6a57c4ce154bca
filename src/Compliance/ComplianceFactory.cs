/*
 * Reads the "Compliance" app setting: any non-empty value counts as installed, and CreateInstance
 * loads the type it names and passes the command context to its constructor.
 */
using System;
using System.Configuration;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.Compliance
{
    public static class ComplianceFactory
    {
        public static bool IsInstalled
        {
            get { return !string.IsNullOrEmpty(ConfigurationManager.AppSettings["Compliance"]); }
        }

        public static ICompliance CreateInstance(AppCommandContext context)
        {
            // An unknown type name throws here, and the type needs a public constructor that takes
            // an AppCommandContext.
            return (ICompliance)Activator.CreateInstance(Type.GetType(ConfigurationManager.AppSettings["Compliance"], true), context);
        }
    }
}
