/*
 * Modal settings dialog for the web server port mode, auto-start and resetting the stored project.
 * ShowBox keeps the web root in a static field, because the reset confirmation runs after this
 * window has closed. The port choice is saved only by OK, while the auto-start change is written
 * to the registry immediately.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.Win32;
using System.Reflection;
using System.IO;
using ViSTATIONServerEdition.Properties;
using System.Windows.Threading;

namespace ViSTATIONServerEdition
{
    /// <summary>
    /// Interaktionslogik für MsgBoxSettings.xaml
    /// </summary>
    public partial class MsgBoxSettings : Window
    {
        /// <summary>
        /// Static so that OnConfirmResetProject can still read it from the confirmation box, which
        /// appears after this window has closed.
        /// </summary>
        static String mHtmlPath = "";

        public static void ShowBox(string htmlPath)
        {
            MsgBoxSettings msgBox = new MsgBoxSettings();
            msgBox.Owner = Application.Current.MainWindow;
            mHtmlPath = htmlPath;
            msgBox.ShowDialog();
        }

        public MsgBoxSettings()
        {
            InitializeComponent();
            InitApacheRadioGroup();

            checkBoxAutostart.IsChecked = IsAutostartEnabled();
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // Saved at once through Preferences. MainWindow reads the mode only in its
            // constructor, so the new port applies after a restart.
            Preferences.PortAutomatic = getApachePortAuto();
            Close();
        }

        private void InitApacheRadioGroup()
        {
            if (Preferences.PortAutomatic)
            {
                radioButton_PortAuto.IsChecked = true;
            }
            else
            {
                radioButton_Port80.IsChecked = true;
            }
        }

        private bool getApachePortAuto()
        {
            return radioButton_PortAuto.IsChecked.GetValueOrDefault();
        }

        private void checkboxAutostart_Checked(object sender, RoutedEventArgs e)
        {
            SetAutostartEnabled(checkBoxAutostart.IsChecked.GetValueOrDefault());
        }

        // auto-start feature
        private bool IsAutostartEnabled()
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
            Assembly curAssembly = Assembly.GetExecutingAssembly();
            return (string)key.GetValue(curAssembly.GetName().Name) == curAssembly.Location;
        }

        /// <summary>
        /// Does nothing when the requested state already holds. Enabling writes the assembly
        /// location under the assembly name; disabling deletes that value.
        /// </summary>
        private void SetAutostartEnabled(bool enabled)
        {
            if (enabled != IsAutostartEnabled())
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                Assembly curAssembly = Assembly.GetExecutingAssembly();
                if (enabled)
                {
                    key.SetValue(curAssembly.GetName().Name, curAssembly.Location);
                }
                else
                {
                    key.DeleteValue(curAssembly.GetName().Name);
                }
            }
        }

        private void OnConfirmResetProject()
        {
            // File.Delete does not throw when the file is already missing.
            File.Delete(mHtmlPath + "\\user\\project.json");
        }

        private void ButtonReset_Click(object sender, RoutedEventArgs e)
        {
            // This dialog closes first and the confirmation opens 50 ms later on the UI thread, so
            // the two modal windows are not stacked.
            Close();

            _ = Task.Delay(50).ContinueWith(t =>
            {
                Dispatcher.Invoke(() =>
                {
                    MsgBox.ShowYesNo(Utils.ResourceString("settings_confirm_reset_project"), OnConfirmResetProject);
                }, DispatcherPriority.Render);
            });
        }
    }
}
