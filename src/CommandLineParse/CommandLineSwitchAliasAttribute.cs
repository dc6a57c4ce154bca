/*
 * Gives a switch another name; a property may carry several aliases, and each is accepted by the
 * parser and listed in help after the main name.
 */
using System;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.CommandLineParse
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public sealed class CommandLineSwitchAliasAttribute : Attribute
    {
        private string m_alias;

        public CommandLineSwitchAliasAttribute(string alias)
        {
            m_alias = alias;
        }

        public string Alias
        {
            get { return m_alias; }
        }
    }
}
