/*
 * Launches a JAR as a hidden child process with the given java executable and turns its output and
 * exit into listener calls. The started callback fires for each output line that begins with the
 * building control system prefix, and the terminated callback fires on the process's exit event;
 * both run on threads other than the caller's. Stop only acts after Start and kills only a process
 * that is still running.
 */
using System.Diagnostics;

namespace ViSTATIONServerEdition
{
    /// <summary>
    /// Runs the ViSTATION server (a Java application) and reports its start and end
    /// </summary>
    public class ViStationJavaApp
    {
        public interface Listener
        {
            void onJavaApplicationStarted(string buildingControlSystem);

            void onJavaApplicationTerminated(ExitCode exitCode);
        }

        /// <summary>
        /// The exit codes of the ViSTATION server
        /// </summary>
        public enum ExitCode
        {
            Normal = 0,
            InvalidLicense = 1,
            RunSoftwareUpdate = 2,
            Restart = 3
        }

        private const string buildingControlSystemPrefix = "BuildingControlSystem=";

        private Process javaProcess;

        public void Start(Listener listener, string workingDir, string jarFilepath, string javaExePath)
        {
            javaProcess = new Process();
            javaProcess.StartInfo.FileName = javaExePath;
            // The path is quoted so that a jar path with spaces stays one argument.
            javaProcess.StartInfo.Arguments = "-jar \"" + jarFilepath + "\"";
            javaProcess.StartInfo.WorkingDirectory = workingDir;
            javaProcess.StartInfo.UseShellExecute = false;
            javaProcess.StartInfo.CreateNoWindow = true;
            // Redirection is needed for OutputDataReceived, and EnableRaisingEvents is needed or
            // Exited is never raised.
            javaProcess.StartInfo.RedirectStandardOutput = true;
            javaProcess.EnableRaisingEvents = true;
            javaProcess.OutputDataReceived += (sender, e) =>
            {
                // Data is null when the output stream closes.
                if (e.Data != null && e.Data.StartsWith(buildingControlSystemPrefix))
                {
                    // For example, the line BuildingControlSystem=KNX DEMO gives KNX DEMO.
                    listener.onJavaApplicationStarted(e.Data.Substring(buildingControlSystemPrefix.Length));
                }
            };
            javaProcess.Exited += (sender, e) =>
            {
                // A code outside 0 to 3 is cast as it is and matches no named value.
                listener.onJavaApplicationTerminated((ExitCode)((Process)sender).ExitCode);
            };
            javaProcess.Start();
            // Output lines only arrive once asynchronous reading has begun, which is possible only
            // after Start.
            javaProcess.BeginOutputReadLine();
        }

        public void Stop()
        {
            if (javaProcess != null && !javaProcess.HasExited)
            {
                // A killed process still raises Exited, so the listener also hears of this end.
                javaProcess.Kill();
            }
        }
    }
}
