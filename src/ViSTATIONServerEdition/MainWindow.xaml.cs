/*
 * Main window that prepares and runs the local server stack. It unpacks ffmpeg, the web server
 * bundle and a Java runtime into a working directory, keeps the user folder out of the web root
 * while the server is set up, then starts the server and the Java application. ViStationJavaApp
 * reports start and termination back through the Listener methods, which can restart the Java
 * application or install an update. Work coming from timers or other threads is passed to the UI
 * thread with Dispatcher.Invoke.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Management;
using System.Runtime.InteropServices;
using System.Net.Http;
using System.Diagnostics.Eventing.Reader;
using ICSharpCode.SharpZipLib.Zip;
using System.Windows.Threading;
using System.ComponentModel;
using Microsoft.Win32;

namespace ViSTATIONServerEdition
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, ViStationJavaApp.Listener
    {
        private string getAppVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Chosen once in the constructor, so a changed port preference only takes effect after the
        /// next start.
        /// </summary>
        private int apachePort;

        /// <summary>
        /// Set once the user confirms closing, so a Restart exit code that arrives during shutdown
        /// does not launch the Java application again.
        /// </summary>
        private bool applicationClosing;

        /// <summary>
        /// Returns a path ending in a backslash, which the helpers rely on when they append file
        /// names. The fixed folder is used when it exists; otherwise the path is a ViSTATIONDesktop
        /// folder under the roaming application data folder, which CreateDirectory creates on first
        /// read.
        /// </summary>
        public static string workingDir
        {
            get
            {
                if (Directory.Exists("c:\\vistation\\"))
                    return "c:\\vistation\\";

                string localAppData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\ViSTATIONDesktop\\";

                Directory.CreateDirectory(localAppData);

                return localAppData;
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so workingDir is read, and its
        /// folder possibly created, while this object is being built.
        /// </summary>
        private ViStationSoftware vistationSoftware = new ViStationSoftware(workingDir);
        private ViStationJavaApp vistationJavaApp = new ViStationJavaApp();
        /// <summary>
        /// The web server helper needs apachePort, which is only computed in the constructor, so
        /// these helpers are created there.
        /// </summary>
        private XamppPortable xampp;
        private JavaPortable jre;
        private FfmpegPortable ffmpeg;

        /// <summary>
        /// Adds a line to the debug list and selects it so the list scrolls to the newest entry.
        /// Dispatcher.Invoke lets background threads call this, for example through the web
        /// server's debug listener.
        /// </summary>
        private void DebugPrint(string text)
        {
            Dispatcher.Invoke(() =>
            {
                listboxDebugOutput.Items.Add(text);
                listboxDebugOutput.SelectedIndex = listboxDebugOutput.Items.Count - 1;
            }, System.Windows.Threading.DispatcherPriority.Render);
        }

        private void copyDebug_Click(object sender, RoutedEventArgs e)
        {
            string text = "";

            foreach (var item in listboxDebugOutput.Items)
            {
                text += item.ToString();
                text += "\n";
            }

            Clipboard.SetText(text);
        }

        /// <summary>
        /// Collects error text across failures. Each message box shows everything gathered so far,
        /// not only the latest error.
        /// </summary>
        string exceptionMessage = "";

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        public MainWindow()
        {
            // Automatic mode asks Utils.getFreeTcpPort for a port; otherwise the standard HTTP
            // port 80 is used.
            apachePort = Preferences.PortAutomatic ? Utils.getFreeTcpPort() : 80;

            xampp = new XamppPortable(workingDir, apachePort);
            jre = new JavaPortable(workingDir);
            ffmpeg = new FfmpegPortable(workingDir);

            xampp.debugListener = new DebugPrintListener(DebugPrint);

            InitializeComponent();

            SetLanguage(Preferences.LanguageCode);
            SetAddRemoveProgramsIcon();

            setAppTitle();

            setDemoInfoVisibility(false);

            labelVersion.Content = getAppVersion();
            labelSoftwareUpdateAvailable.Visibility = System.Windows.Visibility.Hidden;

            DebugPrint("AppVersion = " + getAppVersion());
            DebugPrint("workingDir: " + workingDir);

            // Shows a placeholder status and hides the open button until onJavaApplicationStarted
            // reports a running Java application.
            setUninitialized();

            // wait 50ms before initialization to do not block loading the view
            _ = Task.Delay(50).ContinueWith(t =>
            {
                // Initialize changes UI elements, so the timer continuation hands it back to the
                // UI thread.
                Dispatcher.Invoke(() =>
                {
                    Initialize();
                }, DispatcherPriority.Render);
            });

            // The update check runs on a thread-pool continuation one second after start. Only its
            // callback, onSoftwareUpdateAvailable, switches to the UI thread.
            _ = Task.Delay(1000).ContinueWith(t =>
            {
                var swUpdate = new SoftwareUpdate();
                swUpdate.Initialize(getAppVersion(), onSoftwareUpdateAvailable);
            });
        }

        /// <summary>
        /// Can be called off the UI thread by SoftwareUpdate, so the label change goes through the
        /// dispatcher.
        /// </summary>
        private void onSoftwareUpdateAvailable()
        {
            Dispatcher.Invoke(() =>
            {
                labelSoftwareUpdateAvailable.Visibility = System.Windows.Visibility.Visible;
            }, DispatcherPriority.Render);
        }

        private void setAppTitle()
        {
            Title = Utils.ResourceString("app_name") + " " + Preferences.BuildingControlSystem;
        }

        /// <summary>
        /// At most one demo panel is visible: the DALI panel when the stored system name contains
        /// DALI, otherwise the KNX panel. Passing false collapses both panels.
        /// </summary>
        private void setDemoInfoVisibility(bool show)
        {
            if (Preferences.BuildingControlSystem.Contains("DALI"))
            {
                panelKnxDemoMode.Visibility = System.Windows.Visibility.Collapsed;
                panelDaliDemoMode.Visibility = show ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
            else
            {
                panelKnxDemoMode.Visibility = show ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                panelDaliDemoMode.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void setUninitialized()
        {
            labelViStationStatus.Content = "-";
            buttonOpenViSTATION.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// The order of these steps matters. A running Java application is first asked to shut
        /// down. The user folder is moved out of the web root before xampp.Initialize and moved
        /// back afterwards. Only then do the server start and the software initialization run. An
        /// exception skips the remaining steps and is shown together with earlier errors.
        /// </summary>
        private void Initialize()
        {
            try
            {
                DebugPrint("vistationSoftware.Inititializen START");
                // The shutdown request is not awaited, so the next steps do not wait for a
                // previous Java instance to exit.
                KillJavaApp();

                ffmpeg.Initialize();

                DebugPrint("rescue user files");
                DebugPrint("   workingDir: " + workingDir);
                DebugPrint("   htmlPath:   " + xampp.getHtmlPath());
                // Moves user data into workingDir so it stays out of the web root while
                // xampp.Initialize prepares it.
                copyUserDir(xampp.getHtmlPath(), workingDir);

                DebugPrint("xampp.Initialize()");
                xampp.Initialize();

                DebugPrint("jre.Initialize()");
                jre.Initialize();

                DebugPrint("copy user-dir: ");
                DebugPrint("   workingDir: " + workingDir);
                DebugPrint("   htmlPath:   " + xampp.getHtmlPath());
                copyUserDir(workingDir, xampp.getHtmlPath());

                DebugPrint("xampp.Start()");
                xampp.Start();


                buttonOpenViSTATION.Visibility = System.Windows.Visibility.Collapsed;

                // Inititialize returns null on success and an error text otherwise. The Java
                // application is started only on success, with this window as its listener.
                string vistationSoftwareError = vistationSoftware.Inititialize(xampp.getHtmlPath());
                if (vistationSoftwareError == null)
                {
                    DebugPrint("vistationSoftware.Inititialize OK");
                    labelViStationStatus.Content = Utils.ResourceString("label_status_vistation_starting");
                    vistationJavaApp.Start(this, workingDir, vistationSoftware.jarFilepath, jre.exePath);
                }
                else
                {
                    DebugPrint("vistationSoftware.Inititialize FAILED");

                    DebugPrint("Error-message:");
                    DebugPrint(vistationSoftwareError);

                    exceptionMessage += vistationSoftwareError;
                    MessageBox.Show(exceptionMessage, "Exception in Initialization");
                }
            }
            catch (System.Exception exceptionRead)
            {
                exceptionMessage += exceptionRead.ToString();
                MessageBox.Show(exceptionMessage, "Exception in Initialization");
            }
        }

        /// <summary>
        /// Same success path as in Initialize. On failure it schedules itself again on the UI
        /// thread after 2 seconds and keeps retrying until Inititialize returns null.
        /// </summary>
        private void initializeVistationSoftware()
        {
            string vistationSoftwareError = vistationSoftware.Inititialize(xampp.getHtmlPath());
            if (vistationSoftwareError == null)
            {
                DebugPrint("vistationSoftware.Inititialize OK");
                labelViStationStatus.Content = Utils.ResourceString("label_status_vistation_starting");
                vistationJavaApp.Start(this, workingDir, vistationSoftware.jarFilepath, jre.exePath);
            }
            else
            {
                // retry
                DebugPrint("vistationSoftware.Inititialize FAILED: retry in 2 seconds");
                DebugPrint("ErrorMessage: " + vistationSoftwareError);

                _ = Task.Delay(2000).ContinueWith(t =>
                {
                    Dispatcher.Invoke(() =>
                    {
                        initializeVistationSoftware();
                    }, DispatcherPriority.Render);
                });
            }
        }

        /// <summary>
        /// Handles the Closing event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // do action on window close
            if (MessageBox.Show(Utils.ResourceString("msgbox_really_close_req"), Utils.ResourceString("app_name"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                applicationClosing = true;

                // The notice is shown non-modally so the stop calls below can run; it is closed
                // after both calls return.
                MsgBoxShutdown msgBoxShutdown = new MsgBoxShutdown();
                msgBoxShutdown.Owner = this;
                msgBoxShutdown.Show();

                xampp.Stop();
                vistationJavaApp.Stop();

                msgBoxShutdown.Close();
            }
            else
            {
                // Cancelling the event keeps the window and all services running.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Copies the user profile data to the temp htdocs folder
        /// The htdocs folder is replaced with a new version on every application start!
        /// </summary>
        public void copyUserDir(string source, string destination)
        {
            // Initialize and the update path call this in both directions, from the web root to
            // workingDir and back. In every case only the user subfolder is passed to
            // Utils.MoveDir.
            Utils.MoveDir(source + "\\user", destination + "\\user");
        }

        /// <summary>
        /// The task is discarded, so the caller does not wait. If the Java application cannot be
        /// reached, the exception stays inside the discarded task and does not interrupt
        /// Initialize.
        /// </summary>
        private void KillJavaApp()
        {
            _ = KillJavaAppAsync();
        }

        private async Task KillJavaAppAsync()
        {
            string data = "{ \"user\": \"\", \"message\": { \"command\": \"windows.shutdown\" }}";

            var client = new HttpClient();
            client.BaseAddress = new Uri("http://127.0.0.1:3035");

            // We want to send HTTP Post to URL  http://127.0.0.1:3035/text
            //      with content type: application/json and
            //      with data:
            //      { "user": "", "message": { "command": "windows.shutdown" }}
            StringContent content = new StringContent(data, Encoding.UTF8, "application/json");
            // The relative path is resolved against BaseAddress. The response itself is ignored.
            _ = await client.PostAsync("text", content);
       
        }

        /// <summary>
        /// Listener callback from ViStationJavaApp, passed to the UI thread. The reported system is
        /// stored first so that setAppTitle and setDemoInfoVisibility read the new value, and the
        /// setter's save runs only when the value has changed.
        /// </summary>
        public void onJavaApplicationStarted(string buildingControlSystem)
        {
            Dispatcher.Invoke(() =>
            {
                if (buildingControlSystem != Preferences.BuildingControlSystem)
                {
                    Preferences.BuildingControlSystem = buildingControlSystem;
                }
                setAppTitle();
                labelViStationStatus.Content = "Version " + vistationSoftware.version + " " + buildingControlSystem;
                buttonOpenViSTATION.Visibility = System.Windows.Visibility.Visible;
                // For example, a name containing both DALI and DEMO shows the DALI demo panel.
                if (buildingControlSystem.Contains("DEMO"))
                {
                    setDemoInfoVisibility(true);
                }
                else
                {
                    setDemoInfoVisibility(false);
                }
            }, DispatcherPriority.Render);
        }

        /// <summary>
        /// Event-handler for ViStattionJavaApp
        /// </summary>
        /// <param name="exitCode">The exit code of the Java application.</param>
        public void onJavaApplicationTerminated(ViStationJavaApp.ExitCode exitCode)
        {
            // An invalid license only marks the status as ERROR. Restart relaunches the Java
            // application unless the window is closing. Any exit code not listed here changes
            // nothing.
            Dispatcher.Invoke(() =>
            {
                switch (exitCode)
                {
                    case ViStationJavaApp.ExitCode.InvalidLicense:
                        labelViStationStatus.Content = "ERROR";
                        break;

                    case ViStationJavaApp.ExitCode.RunSoftwareUpdate:
                        {
                            // The user folder is moved out before the web root is deleted, so
                            // project data survives. Inititialize then rebuilds the web root, and
                            // the folder is moved back before the new version starts.
                            vistationSoftware.RunSoftwareUpdate();

                            // Neue Version einspielen
                            copyUserDir(xampp.getHtmlPath(), workingDir);
                            Utils.DeleteDirectory(xampp.getHtmlPath());
                            string vistationSoftwareError = vistationSoftware.Inititialize(xampp.getHtmlPath());
                            copyUserDir(workingDir, xampp.getHtmlPath());
                            if (vistationSoftwareError == null)
                            {
                                vistationJavaApp.Start(this, workingDir, vistationSoftware.jarFilepath, jre.exePath);
                            }
                            else
                            {
                                labelViStationStatus.Content = "ERROR";
                                MessageBox.Show(vistationSoftwareError, "Exception in Initialization");
                            }
                        }
                        break;
                    case ViStationJavaApp.ExitCode.Restart:
                        if (!applicationClosing)
                        {
                            vistationJavaApp.Start(this, workingDir, vistationSoftware.jarFilepath, jre.exePath);
                        }
                        break;
                }
            }, DispatcherPriority.Render);
        }

        private void buttonJavaDownload_Click(object sender, RoutedEventArgs e)
        {
            // Hands the web address to Process.Start, which opens it with the default handler.
            System.Diagnostics.Process.Start("https://java.com");
        }

        // auto-start feature
        private bool IsAutostartEnabled()
        {
            // Auto-start counts as enabled only when the per-user Run entry named after the
            // assembly equals the assembly's current file location.
            RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
            Assembly curAssembly = Assembly.GetExecutingAssembly();
            return (string)key.GetValue(curAssembly.GetName().Name) == curAssembly.Location;
        }

        private void ButtonOpen_Click(object sender, RoutedEventArgs e)
        {
            // Port 80 is the HTTP default and is left out of the address; for example, apachePort
            // 8123 opens localhost:8123.
            if (apachePort != 80)
            {
                System.Diagnostics.Process.Start("http://localhost:" + apachePort);
            }
            else
            {
                System.Diagnostics.Process.Start("http://localhost");
            }
        }

        private void ButtonEdit_Click(object sender, RoutedEventArgs e)
        {
            // The settings dialog receives the web root so its project reset can delete the
            // project file under the user folder.
            MsgBoxSettings.ShowBox(xampp.getHtmlPath());
        }

        /// <summary>
        /// Tries Languages\&lt;code&gt;.xaml first (for example, de.xaml on a German system), then
        /// the default Language.xaml. If neither loads, the resources are left untouched; on
        /// success, all merged dictionaries are replaced by the loaded one.
        /// </summary>
        private void SetLanguage(string languageCode)
        {
            ResourceDictionary langRd;
            try
            {
                langRd = Application.LoadComponent(new Uri(@"..\Languages\" + languageCode + ".xaml", UriKind.Relative)) as ResourceDictionary;
            }
            catch
            {
                langRd = null;
            }

            if (langRd == null)
            {
                try
                {
                    langRd = Application.LoadComponent(new Uri(@".\Language.xaml", UriKind.Relative)) as ResourceDictionary;
                }
                catch
                {
                    langRd = null;
                }
            }

            if (langRd != null)
            {
                Application.Current.Resources.MergedDictionaries.Clear();
                Application.Current.Resources.MergedDictionaries.Add(langRd);
            }
        }

        /// <summary>
        /// Runs only on the first start of a network-deployed installation. It points the
        /// DisplayIcon of the first per-user uninstall entry with the product's display name at
        /// AppIcon.ico. It returns quietly when the icon or the key is missing and ignores any
        /// exception.
        /// </summary>
        private void SetAddRemoveProgramsIcon()
        {
            if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed && System.Deployment.Application.ApplicationDeployment.CurrentDeployment.IsFirstRun)
            {
                try
                {
                    string iconPath = Path.Combine(System.Windows.Forms.Application.StartupPath, @"AppIcon.ico");

                    if (!File.Exists(iconPath))
                    {
                        return;
                    }

                    RegistryKey parent = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");

                    if (parent == null)
                    {
                        return;
                    }

                    foreach (string subKeyName in parent.GetSubKeyNames())
                    {
                        RegistryKey subKey = parent.OpenSubKey(subKeyName, true);
                        object displayName = subKey.GetValue(@"DisplayName");

                        if (displayName != null && displayName.ToString() == "B.E.G. ViSTATION Desktop")
                        {
                            subKey.SetValue("DisplayIcon", iconPath);
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                    // ignore
                }
            }
        }

        private void ButtonHelp_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://vendor.example/rd/66e286512cc7e");
        }
    }
}
