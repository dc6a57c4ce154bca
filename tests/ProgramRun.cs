using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuantAnalysis.Tests
{
    /// <summary>
    /// Runs the program in an application domain of its own, with the settings of
    /// QuantAnalysis.exe.config changed as a test asks, in a folder of its own.
    /// </summary>
    public class ProgramRun
    {
        public const string Compliance = "Compliance=Agilent.MassSpectrometry.DataAnalysis.Quantitative.Compliance.StubCompliance, QuantAnalysis";

        private static readonly string s_exe = typeof(CommandLine).Assembly.Location;
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ProgramRun()
        {
            Directory.CreateDirectory(m_folder);
        }

        public string PathOf(string name)
        {
            return Path.Combine(m_folder, name);
        }

        /// <summary>The constant out, naming the file that scripts and add-ins write.</summary>
        public string Out
        {
            get { return "out=" + PathOf("out.txt"); }
        }

        public string Output
        {
            get { return Read("out.txt"); }
        }

        /// <summary>A script that shows it ran in the file of out.</summary>
        public string WriteMarkScript()
        {
            return Write("mark.cs", "System.IO.File.AppendAllText(UIState.GetConstant(\"out\"), \"ran;\");");
        }

        public string Write(string name, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PathOf(name)));
            File.WriteAllText(PathOf(name), text);
            return PathOf(name);
        }

        public string Read(string name)
        {
            return File.Exists(PathOf(name)) ? File.ReadAllText(PathOf(name)) : null;
        }

        /// <summary>Writes folder/name.batch.xml with two samples.</summary>
        public string WriteBatch(string folder, string name)
        {
            using (DataSet batch = new DataSet("Batch"))
            {
                DataTable samples = batch.Tables.Add("Sample");
                samples.Columns.Add("Name", typeof(string));
                samples.Columns.Add("Concentration", typeof(double));
                samples.Rows.Add("Cal 1", 1.23456);
                samples.Rows.Add("Sample A", 7.5);
                Directory.CreateDirectory(PathOf(folder));
                batch.WriteXml(PathOf(Path.Combine(folder, name + ".batch.xml")), XmlWriteMode.WriteSchema);
            }
            return PathOf(folder);
        }

        /// <summary>
        /// A script that runs statements on a worker thread with the shown main window as form,
        /// writes what they put in text to the file of the constant out, then closes the window.
        /// </summary>
        public string WriteWindowScript(string statements)
        {
            return Write("window.cs", "//#reference System.Windows.Forms.dll\n//#reference System.Data.dll\n//#reference System.Xml.dll\n"
                + "//#import System.Windows.Forms\n//#import Agilent.MassSpectrometry.DataAnalysis.Quantitative.AnalysisForm\n"
                + "MainForm form = (MainForm)Application.OpenForms[0];\nstring text = null;\n" + statements + "\n"
                + "System.IO.File.WriteAllText(UIState.GetConstant(\"out\"), text);\n"
                + "System.Threading.ThreadPool.QueueUserWorkItem(delegate { System.Threading.Thread.Sleep(300); form.BeginInvoke(new Action(form.Close)); });\n");
        }

        public AppDomain CreateDomain(params string[] settings)
        {
            XDocument config = XDocument.Load(s_exe + ".config");
            foreach (string setting in settings)
            {
                int index = setting.IndexOf('=');
                config.Root.Element("appSettings").Elements("add").Single(e => setting.Substring(0, index) == (string)e.Attribute("key"))
                    .SetAttributeValue("value", setting.Substring(index + 1));
            }
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = Path.GetDirectoryName(s_exe);
            setup.ConfigurationFile = PathOf(Path.GetRandomFileName() + ".config");
            config.Save(setup.ConfigurationFile);
            return AppDomain.CreateDomain("QuantAnalysis", null, setup);
        }

        /// <summary>Main of the program with these settings; its exit code.</summary>
        public int Main(string[] settings, params string[] args)
        {
            AppDomain domain = CreateDomain(settings);
            try
            {
                return domain.ExecuteAssembly(s_exe, args);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }
}
