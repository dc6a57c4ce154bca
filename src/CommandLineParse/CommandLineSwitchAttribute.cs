/*
 * Marks a property as a command-line switch and holds what the parser and help text need: its
 * name, value kind, placeholder name, description and whether help hides it.
 */
using System;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.CommandLineParse
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CommandLineSwitchAttribute : Attribute
    {
        private string m_name;
        private string m_description;
        private string m_parameterName;
        private CommandLineParameterType m_parameterType;
        private bool m_hidden;

        /// <summary>
        /// Matched without its dash and ignoring case; an empty name marks the property that takes
        /// the bare argument.
        /// </summary>
        public CommandLineSwitchAttribute(string name)
        {
            m_name = name;
        }

        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// Help treats this as a resource name first and falls back to the text itself; null prints
        /// no description.
        /// </summary>
        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }

        /// <summary>
        /// Shown in help as "&lt;name&gt;", followed by " ..." for StringArray.
        /// </summary>
        public string ParameterName
        {
            get { return m_parameterName; }
            set { m_parameterName = value; }
        }

        public CommandLineParameterType ParameterType
        {
            get { return m_parameterType; }
            set { m_parameterType = value; }
        }

        public bool Hidden
        {
            get { return m_hidden; }
            set { m_hidden = value; }
        }
    }
}
