using System.Windows;

namespace ViSTATIONServerEdition
{
    /// <summary>
    /// Interaktionslogik für App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
