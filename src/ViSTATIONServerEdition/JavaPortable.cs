/*
 * Provides a private Java runtime. Initialize unpacks an embedded zip into a folder under the
 * working directory, and exePath then points at the java executable inside that folder.
 */
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace ViSTATIONServerEdition
{
    class JavaPortable
    {
        private string workingDir;

        private string jreName = "openJre_19_0_2_7";

        private string jreZipPath { get { return workingDir + jreName + ".zip"; } }
        private string jreWorkingDir { get { return workingDir + jreName; } }

        private byte[] resourceJreZip { get { return ViSTATIONServerEdition.Properties.Resources.openJre_19_0_2_7; } }

        public string exePath { get { return jreWorkingDir + "\\bin\\java.exe"; } }

        public JavaPortable(string workingDirectory)
        {
            this.workingDir = workingDirectory;
        }

        public bool Initialize()
        {
            // The runtime is only extracted when its folder is missing. A zip already on disk is
            // reused rather than rewritten from the resources, and false is returned only when the
            // folder, the zip and the resource are all absent.
            if (!Directory.Exists(jreWorkingDir))
            {
                if(!File.Exists(jreZipPath))
                {
                    if(resourceJreZip != null)
                    {
                        File.WriteAllBytes(jreZipPath, resourceJreZip);
                    }
                    else
                    {
                        return false;
                    }
                }

                var fastZip = new FastZip();
                fastZip.ExtractZip(jreZipPath, jreWorkingDir, null);
            }

            return true;
        }
    }
}
