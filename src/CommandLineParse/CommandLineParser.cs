/*
 * Fills an options object from the command line by reflection: each property marked with
 * CommandLineSwitchAttribute is a switch, reachable by its name or any alias, ignoring case. Parse
 * walks the arguments once and sends the single bare argument to the property whose switch name is
 * SwitchName.BatchFile. It sets the other properties according to their parameter type, and raises
 * every input error as a CommandLineException. DisplayOptionDescriptions prints the same switches
 * as word-wrapped help text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;

using Resources = QuantAnalysis.Properties.Resources;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.CommandLineParse
{
    public class CommandLineParser
    {
        private const string Indent = "    ";

        public void Parse(string[] args, object target)
        {
            Dictionary<string, PropertyInfo> switches = new Dictionary<string, PropertyInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (PropertyInfo property in target.GetType().GetProperties())
            {
                CommandLineSwitchAttribute attribute = GetSwitch(property);
                if (null == attribute)
                    continue;
                // A later name or alias equal to an earlier one replaces it here, without error.
                switches[attribute.Name] = property;
                foreach (CommandLineSwitchAliasAttribute alias in property.GetCustomAttributes(typeof(CommandLineSwitchAliasAttribute), false))
                    switches[alias.Alias] = property;
            }

            // Only one bare argument is allowed; a second one is rejected, as is any bare argument
            // when no property has the empty switch name.
            bool batchFileSet = false;
            for (int i = 0; i < args.Length; i++)
            {
                PropertyInfo property;
                if (!IsSwitch(args[i]))
                {
                    if (batchFileSet || !switches.TryGetValue(SwitchName.BatchFile, out property))
                        throw new CommandLineException(Format(Resources.ErrMsg_UnexpectedArgument, args[i]));
                    SetValue(property, target, args[i]);
                    batchFileSet = true;
                    continue;
                }

                string switchArg = args[i];
                // Substring drops the leading dash, so "-Out" and "-out" find the same entry.
                if (!switches.TryGetValue(switchArg.Substring(1), out property))
                    throw new CommandLineException(Format(Resources.ErrMsg_UnknownSwitch, switchArg));

                // GetSwitch cannot return null here, since only attributed properties were put in
                // the dictionary.
                switch (GetSwitch(property).ParameterType)
                {
                    // The property must accept a bool; repeating the switch just sets it again.
                    case CommandLineParameterType.None:
                        SetValue(property, target, true);
                        break;
                    case CommandLineParameterType.String:
                        // A following argument that looks like a switch is not taken as the value,
                        // so a value cannot begin with a dash unless it is a lone "-".
                        if (i + 1 == args.Length || IsSwitch(args[i + 1]))
                            throw new CommandLineException(Format(Resources.ErrMsg_MissingSwitchValue, switchArg));
                        SetValue(property, target, args[++i]);
                        break;
                    default:
                        List<string> values = new List<string>();
                        // Values from an earlier use of the same switch are kept, so for a
                        // StringArray switch r, "-r a b -r c" yields { a, b, c }.
                        string[] previous = (string[])property.GetValue(target, null);
                        if (null != previous)
                            values.AddRange(previous);
                        int count = values.Count;
                        while (i + 1 < args.Length && !IsSwitch(args[i + 1]))
                            values.Add(args[++i]);
                        // A switch that collects nothing, because it is last or is followed by
                        // another switch, is an error.
                        if (count == values.Count)
                            throw new CommandLineException(Format(Resources.ErrMsg_MissingSwitchValue, switchArg));
                        SetValue(property, target, values.ToArray());
                        break;
                }
            }
        }

        /// <summary>
        /// Skips hidden switches and the unnamed bare-argument switch. The first line lists the
        /// name, the aliases and a parameter placeholder. Any description follows, looked up as a
        /// resource name or else used as literal text, wrapped to width with a four-space indent.
        /// </summary>
        public void DisplayOptionDescriptions(Type type, ResourceManager resources, TextWriter writer, int width)
        {
            foreach (PropertyInfo property in type.GetProperties())
            {
                CommandLineSwitchAttribute attribute = GetSwitch(property);
                if (null == attribute || attribute.Hidden || string.IsNullOrEmpty(attribute.Name))
                    continue;

                StringBuilder line = new StringBuilder("-" + attribute.Name);
                foreach (CommandLineSwitchAliasAttribute alias in property.GetCustomAttributes(typeof(CommandLineSwitchAliasAttribute), false))
                    line.Append(", -").Append(alias.Alias);
                if (CommandLineParameterType.None != attribute.ParameterType)
                    line.Append(" <").Append(attribute.ParameterName).Append(CommandLineParameterType.StringArray == attribute.ParameterType ? "> ..." : ">");
                writer.WriteLine(line);

                if (null == attribute.Description)
                    continue;
                line.Length = 0;
                foreach (string word in (resources.GetString(attribute.Description) ?? attribute.Description).Split(' '))
                {
                    // Wraps before a word when indent, line, space and word together would exceed
                    // width: with width 20 and line "alpha beta", the word "gamma" gives 4+10+1+5
                    // = 20 and stays on the line. A word longer than the width still gets a line
                    // of its own.
                    if (0 < line.Length && Indent.Length + line.Length + 1 + word.Length > width)
                    {
                        writer.WriteLine(Indent + line);
                        line.Length = 0;
                    }
                    if (0 < line.Length)
                        line.Append(' ');
                    line.Append(word);
                }
                writer.WriteLine(Indent + line);
            }
        }

        private static CommandLineSwitchAttribute GetSwitch(PropertyInfo property)
        {
            return (CommandLineSwitchAttribute)Attribute.GetCustomAttribute(property, typeof(CommandLineSwitchAttribute));
        }

        /// <summary>
        /// A lone "-" counts as a value, not a switch.
        /// </summary>
        private static bool IsSwitch(string arg)
        {
            return 1 < arg.Length && '-' == arg[0];
        }

        private static string Format(string format, string arg)
        {
            return string.Format(CultureInfo.CurrentUICulture, format, arg);
        }

        /// <summary>
        /// Reflection wraps an exception thrown by a setter; unwrapping a CommandLineException lets
        /// callers catch it by its own type, while other failures are rethrown unchanged.
        /// </summary>
        private static void SetValue(PropertyInfo property, object target, object value)
        {
            try
            {
                property.SetValue(target, value, null);
            }
            catch (TargetInvocationException ex)
            {
                if (ex.InnerException is CommandLineException)
                    throw ex.InnerException;
                throw;
            }
        }
    }
}
