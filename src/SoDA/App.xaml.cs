using System.Windows;

namespace SoDA
{
    /// <summary>
    /// The application; it starts MainWindow.
    /// </summary>
    public partial class App : Application
    {
    }
}
