/*
 * Modal message window owned by the main window. Show offers a single close button, while
 * ShowYesNo shows yes and no buttons and runs the given callback only when yes is pressed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ViSTATIONServerEdition
{
    /// <summary>
    /// Interaktionslogik für MsgBox.xaml
    /// </summary>
    public partial class MsgBox : Window
    {
        public delegate void cbOnButtonClick();

        private cbOnButtonClick mOnYes;

        public static void Show(string message)
        {
            MsgBox msgBox = new MsgBox(message, null);
            msgBox.Owner = Application.Current.MainWindow;
            msgBox.ShowDialog();
        }

        public static void ShowYesNo(string message, cbOnButtonClick onYes)
        {
            MsgBox msgBox = new MsgBox(message, onYes);
            msgBox.Owner = Application.Current.MainWindow;
            msgBox.ShowDialog();
        }

        public MsgBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A non-null onButtonYes switches the layout to the yes and no buttons. A null value
        /// leaves only the close button, so ButtonYes_Click is reachable only when mOnYes is set.
        /// </summary>
        public MsgBox(string message, cbOnButtonClick onButtonYes)
        {
            InitializeComponent();
            msgBoxLabel.Content = message;
            mOnYes = onButtonYes;

            if (mOnYes != null)
            {
                buttonClose.Visibility = Visibility.Collapsed;
                dockYesNo.Visibility = Visibility.Visible;
            }
            else
            {
                buttonClose.Visibility = Visibility.Visible;
                dockYesNo.Visibility = Visibility.Collapsed;
            }
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The callback runs before the dialog closes, so its work completes while the dialog is
        /// still open.
        /// </summary>
        private void ButtonYes_Click(object sender, RoutedEventArgs e)
        {
            mOnYes();
            Close();
        }

        private void ButtonNo_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
