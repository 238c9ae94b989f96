using System;
using System.Linq;
using System.Windows;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// Logika interakcji dla klasy App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The "dostosuj" check ignores case; it is the argument ElevateApp passes when
            // restarting the application.
            StartWindow sw = new StartWindow(e.Args.Any(x => x.ToLower() == "dostosuj"));
            sw.ShowDialog();
        }
    }
}
