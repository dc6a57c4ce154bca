// Stand-in for the command-model library, which cannot be had here.
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Globalization;
using System.IO;
using Agilent.MassSpectrometry.CommandModel.Model;

namespace Agilent.MassSpectrometry.CommandModel
{
    public class CodeDomLogFormatter
    {
        private string m_language;

        public CodeDomLogFormatter(string language)
        {
            m_language = language;
        }

        public string Format(ICommand command)
        {
            CodeMethodInvokeExpression call = new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(command.ObjectName), command.Name);
            foreach (object parameter in command.Parameters)
                call.Parameters.Add(new CodePrimitiveExpression(parameter));
            using (CodeDomProvider provider = CodeDomProvider.CreateProvider(m_language))
            using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
            {
                provider.GenerateCodeFromStatement(new CodeExpressionStatement(call), writer, new CodeGeneratorOptions());
                return writer.ToString();
            }
        }
    }
}
