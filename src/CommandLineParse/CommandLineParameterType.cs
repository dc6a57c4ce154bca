/*
 * How many values a switch takes: none (the property is set to true), one string, or every
 * following non-switch argument.
 */
namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.CommandLineParse
{
    public enum CommandLineParameterType
    {
        None,
        String,
        StringArray
    }
}
