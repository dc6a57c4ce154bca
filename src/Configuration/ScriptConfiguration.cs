/*
 * Reads the command-log settings from appSettings; a missing key yields null for the two string
 * settings.
 */
using System.Configuration;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.Configuration
{
    public static class ScriptConfiguration
    {
        public static bool CommandLogSwitch
        {
            get
            {
                bool value;
                // A missing or unparsable value leaves value false, so the switch is on only when
                // the setting reads "true" in any letter case.
                bool.TryParse(ConfigurationManager.AppSettings["CommandLogSwitch"], out value);
                return value;
            }
        }

        public static string CommandLogFilePath
        {
            get { return ConfigurationManager.AppSettings["CommandLogFilePath"]; }
        }

        public static string CommandLogLanguage
        {
            get { return ConfigurationManager.AppSettings["CommandLogLanguage"]; }
        }
    }
}
