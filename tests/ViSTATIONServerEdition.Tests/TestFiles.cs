using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace ViSTATIONServerEdition.Tests
{
    static class TestFiles
    {
        /// <summary>
        /// A new empty folder, its path ending with a separator as the program's working folder does
        /// </summary>
        public static string NewFolder()
        {
            // A random name keeps tests from sharing files.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Writes a zip that holds files (relative path, text)
        /// </summary>
        public static void Zip(string zipPath, Dictionary<string, string> files)
        {
            // The files are written to a folder of their own, so only they end up in the zip.
            string source = NewFolder();
            foreach (var file in files)
            {
                string path = Path.Combine(source, file.Key);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, file.Value);
            }
            // Recursive, and entries keep their relative paths, such as apache/conf/httpd.conf.
            new FastZip().CreateZip(zipPath, source, true, null);
        }
    }
}
