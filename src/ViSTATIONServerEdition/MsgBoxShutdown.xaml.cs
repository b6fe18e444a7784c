/*
 * Plain notice window that MainWindow shows while the web server and the Java application are
 * stopping.
 */
using System.Windows;
using System.Windows.Controls;

namespace ViSTATIONServerEdition
{
    /// <summary>
    /// Interaktionslogik für MsgBoxShutdown.xaml
    /// </summary>
    public partial class MsgBoxShutdown : Window
    {
        public MsgBoxShutdown()
        {
            InitializeComponent();
        }
    }
}
