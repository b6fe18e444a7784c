/*
 * Copies the ffmpeg executable from the embedded resources into the working directory. It skips
 * the write when the file already exists or the resource is null, and any error is swallowed.
 */
using System;
using System.IO;

namespace ViSTATIONServerEdition
{
    class FfmpegPortable
    {
        private string workingDir;

        /// <summary>
        /// The path is built by plain concatenation, so the directory must end with a path
        /// separator, as MainWindow.workingDir does.
        /// </summary>
        private string ffmpegExePath { get { return workingDir + "ffmpeg.exe"; } }
        private byte[] resourceFfmpeg { get { return ViSTATIONServerEdition.Properties.Resources.ffmpeg; } }

        public FfmpegPortable(string workingDirectory)
        {
            this.workingDir = Path.GetFullPath(workingDirectory);
        }

        public void Initialize()
        {
            try
            {
                if (!File.Exists(ffmpegExePath) && resourceFfmpeg != null)
                {
                    File.WriteAllBytes(ffmpegExePath, resourceFfmpeg);
                }
            }
            catch (System.Exception)
            {
            }
        }
    }
}
