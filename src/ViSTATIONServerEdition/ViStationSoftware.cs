/*
 * Keeps the ViSTATION package as vistation.zip in the working folder and unpacks it into the web
 * root, taking the jar path and version from it. The zip is written from the embedded resource
 * only when the file is missing, so a package put in place by RunSoftwareUpdate wins over the
 * embedded one. RunSoftwareUpdate has to run before Inititialize for a new package to be unpacked,
 * and jarFilepath and version are set only by a successful Inititialize.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace ViSTATIONServerEdition
{
    class ViStationSoftware
    {
        private string workingDir;

        private string vistationZipPath { get { return Path.Combine(workingDir, "vistation.zip"); } }
        private string vistationUpdateZipPath { get { return Path.Combine(workingDir, "vistation_update.zip"); } }

        private byte[] resourceVistationZip { get { return ViSTATIONServerEdition.Properties.Resources.vistation; } }

        public string jarFilepath;
        public string version;

        public ViStationSoftware(string workingDirectory)
        {
            this.workingDir = workingDirectory;
        }

        /// <summary>
        /// Unpacks the ViSTATION software package into htmlPath; a user folder in it stays as it is
        /// </summary>
        /// <returns>null, or the error message</returns>
        public string Inititialize(string htmlPath)
        {
            try
            {
                // With neither file nor resource, the extraction below throws and the message
                // names the zip path.
                if (!File.Exists(vistationZipPath) && resourceVistationZip != null)
                {
                    File.WriteAllBytes(vistationZipPath, resourceVistationZip);
                }

                Directory.CreateDirectory(htmlPath);

                // The trailing separator makes only paths inside user match, not a sibling such as
                // userdata.
                string userDir = Path.Combine(Path.GetFullPath(htmlPath), "user") + Path.DirectorySeparatorChar;
                var fastZip = new FastZip();
                // With Overwrite.Prompt the callback is asked only about files that already exist;
                // false keeps the existing file, so user files survive while new files there are
                // still unpacked.
                fastZip.ExtractZip(vistationZipPath, htmlPath, FastZip.Overwrite.Prompt, filePath => !filePath.StartsWith(userDir), null, null, true);

                jarFilepath = Path.Combine(htmlPath, "vistation.jar");
                // Trim drops the line ending, e.g. 2.1.0 followed by CRLF gives 2.1.0.
                version = File.ReadAllText(Path.Combine(htmlPath, "version.txt")).Trim();

                return null;
            }
            catch (Exception exception)
            {
                return "ViSTATION software package " + vistationZipPath + ": " + exception.Message;
            }
        }

        /// <summary>
        /// Puts the package that the ViSTATION server downloaded in the place of vistation.zip
        /// </summary>
        public void RunSoftwareUpdate()
        {
            if (File.Exists(vistationUpdateZipPath))
            {
                // File.Move fails when the destination exists, so the old zip is deleted first.
                File.Delete(vistationZipPath);
                File.Move(vistationUpdateZipPath, vistationZipPath);
            }
        }
    }
}
