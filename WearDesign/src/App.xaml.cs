/*
 * Starts the WPF application by creating a MainWindow from the command-line arguments, with null
 * as its second argument, and showing it.
 */
using System.Windows;

namespace WearDesign
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void App_Startup(object sender, StartupEventArgs e)
        {
            string[] args = e.Args;
            MainWindow mw = new MainWindow(args, null);
            mw.Show();
        }
    }
}
