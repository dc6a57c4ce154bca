/*
 * Opens a script file, picks the CodeDom language from its extension, and reads option lines from
 * its leading comments: reference lines collect assembly names and import lines collect
 * namespaces. GetReferences and GetImports return copies of these, in file order, for compiling,
 * and Dispose closes the file.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    public class ScriptFile : IDisposable
    {
        private TextReader m_reader;
        private string m_language;
        private List<string> m_references = new List<string>();
        private List<string> m_imports = new List<string>();

        /// <summary>
        /// Private, so ParseOptions is the only way to create one; the file stays open until
        /// Dispose.
        /// </summary>
        private ScriptFile(string path)
        {
            // Throws when no CodeDom provider is configured for the extension.
            m_language = CodeDomProvider.GetLanguageFromExtension(Path.GetExtension(path));
            m_reader = new StreamReader(path);
        }

        public static ScriptFile ParseOptions(string path)
        {
            ScriptFile scriptFile = new ScriptFile(path);
            string line;
            // Options stand in the leading comment lines ("//#" in C#, "'#" in VB); the first code
            // line ends them.
            while (null != (line = scriptFile.m_reader.ReadLine()))
            {
                line = line.Trim();
                // Keeps everything after the first space, so "//#reference System.Data.dll" adds
                // "System.Data.dll"; the line was trimmed first, so indented options count too.
                if (line.StartsWith("//#reference ") || line.StartsWith("'#reference "))
                    scriptFile.m_references.Add(line.Substring(line.IndexOf(' ') + 1).Trim());
                else if (line.StartsWith("//#import ") || line.StartsWith("'#import "))
                    scriptFile.m_imports.Add(line.Substring(line.IndexOf(' ') + 1).Trim());
                else if (0 < line.Length && !line.StartsWith("//") && !line.StartsWith("'"))
                    break;
            }
            return scriptFile;
        }

        public string Language
        {
            get { return m_language; }
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the collected list.
        /// </summary>
        public string[] GetReferences()
        {
            return m_references.ToArray();
        }

        public string[] GetImports()
        {
            return m_imports.ToArray();
        }

        public void Dispose()
        {
            m_reader.Dispose();
        }
    }
}
