/*
 * Prepares and runs a portable Apache from a zip in the working folder. Initialize unpacks the zip
 * only when the xampp folder is missing, empties htdocs on every call, and rewrites httpd.conf so
 * that its paths point at the unpacked folder and it listens on the given port. Start then
 * launches httpd.exe with that config and forwards each line of its output and error streams to
 * debugListener. Stop kills the process only when one was started and is still running.
 */
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Zip;

namespace ViSTATIONServerEdition
{
    class XamppPortable
    {
        private string workingDir;
        private int port;
        private Process apacheProcess;

        /// <summary>
        /// May be null; DebugPrint then drops the text.
        /// </summary>
        public DebugPrintListener debugListener;

        private string xamppZipPath { get { return Path.Combine(workingDir, "xampp.zip"); } }
        private string xamppWorkingDir { get { return Path.Combine(workingDir, "xampp"); } }
        private string httpdConfPath { get { return Path.Combine(xamppWorkingDir, "apache", "conf", "httpd.conf"); } }
        private string httpdExePath { get { return Path.Combine(xamppWorkingDir, "apache", "bin", "httpd.exe"); } }

        private byte[] resourceXamppZip { get { return ViSTATIONServerEdition.Properties.Resources.xampp; } }

        public XamppPortable(string workingDirectory, int apachePort)
        {
            // Made absolute because this path is written into httpd.conf.
            this.workingDir = Path.GetFullPath(workingDirectory);
            this.port = apachePort;
        }

        private void DebugPrint(string text)
        {
            if (debugListener != null)
            {
                debugListener(text);
            }
        }

        public string getHtmlPath()
        {
            return Path.Combine(xamppWorkingDir, "htdocs");
        }

        public void Initialize()
        {
            if (!Directory.Exists(xamppWorkingDir))
            {
                // The zip is written from the resource only when neither folder nor zip exists;
                // with neither, the extraction throws.
                if (!File.Exists(xamppZipPath) && resourceXamppZip != null)
                {
                    DebugPrint("   write " + xamppZipPath);
                    File.WriteAllBytes(xamppZipPath, resourceXamppZip);
                }

                DebugPrint("   unzip " + xamppZipPath);
                var fastZip = new FastZip();
                fastZip.ExtractZip(xamppZipPath, xamppWorkingDir, null);
            }

            // The htdocs folder is replaced with a new version on every application start!
            DebugPrint("   new htdocs: " + getHtmlPath());
            // Deleting and recreating leaves htdocs empty, so even files unpacked from the zip are
            // removed.
            Utils.DeleteDirectory(getHtmlPath());
            Directory.CreateDirectory(getHtmlPath());

            // XAMPP portable names its root "/xampp": point it at the unpacked folder, and listen on the port
            DebugPrint("   port " + port + ": " + httpdConfPath);
            string conf = File.ReadAllText(httpdConfPath);
            // Replaces each quote followed by /xampp, so that "/xampp/htdocs" becomes, e.g.,
            // "C:/work/xampp/htdocs" with forward slashes; on a later call the pattern no longer
            // occurs and nothing changes.
            conf = conf.Replace("\"/xampp", "\"" + xamppWorkingDir.Replace('\\', '/'));
            // Multiline makes ^ match each line start, so Listen 80 becomes Listen 8081; a
            // commented #Listen line is left as it is. Because any number matches, a later call
            // turns Listen 8081 into Listen 8082.
            conf = Regex.Replace(conf, @"^Listen \d+", "Listen " + port, RegexOptions.Multiline);
            // $1 keeps the host name, e.g. ServerName localhost:80 becomes localhost:8081.
            conf = Regex.Replace(conf, @"^ServerName (\S+):\d+", "ServerName $1:" + port, RegexOptions.Multiline);
            File.WriteAllText(httpdConfPath, conf);
        }

        public void Start()
        {
            apacheProcess = new Process();
            apacheProcess.StartInfo.FileName = httpdExePath;
            // The config path is quoted so that a path with spaces stays one argument.
            apacheProcess.StartInfo.Arguments = "-f \"" + httpdConfPath + "\"";
            apacheProcess.StartInfo.UseShellExecute = false;
            apacheProcess.StartInfo.CreateNoWindow = true;
            apacheProcess.StartInfo.RedirectStandardOutput = true;
            apacheProcess.StartInfo.RedirectStandardError = true;
            // debugListener is called from the threads that read the streams, not from the
            // caller's.
            apacheProcess.OutputDataReceived += (sender, e) => { if (e.Data != null) DebugPrint(e.Data); };
            apacheProcess.ErrorDataReceived += (sender, e) => { if (e.Data != null) DebugPrint(e.Data); };
            apacheProcess.Start();
            apacheProcess.BeginOutputReadLine();
            // Both streams are read so that neither pipe fills up and stalls Apache.
            apacheProcess.BeginErrorReadLine();
        }

        public void Stop()
        {
            if (apacheProcess != null && !apacheProcess.HasExited)
            {
                apacheProcess.Kill();
            }
        }
    }
}
