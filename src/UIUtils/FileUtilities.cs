/*
 * Path helpers for batches: environment variables are expanded before the path is made absolute (a
 * relative path resolves against the current directory), folders are searched for *.batch.xml
 * files, and a folder and file name are joined.
 */
using System;
using System.IO;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIUtils
{
    public static class FileUtilities
    {
        public static string GetFullPathName(string path)
        {
            return Path.GetFullPath(Environment.ExpandEnvironmentVariables(path));
        }

        public static string[] FindBatchFiles(string folder)
        {
            return Directory.GetFiles(folder, "*.batch.xml");
        }

        public static string GetBatchFilePath(string folder, string file)
        {
            return Path.Combine(folder, file);
        }
    }
}
