// Stand-in for the command-model library, which cannot be had here.
using System.IO;
using Agilent.MassSpectrometry.CommandModel.Model;

namespace Agilent.MassSpectrometry.CommandModel
{
    public class TextWriterLogListener : ILogListener
    {
        private TextWriter m_writer;
        private CodeDomLogFormatter m_formatter;

        public TextWriterLogListener(TextWriter writer, CodeDomLogFormatter formatter)
        {
            m_writer = writer;
            m_formatter = formatter;
        }

        public void Log(ICommand command)
        {
            m_writer.Write(m_formatter.Format(command));
            m_writer.Flush();
        }
    }
}
