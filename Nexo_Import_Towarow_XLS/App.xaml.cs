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
            // The settings of an earlier version are carried over once, on the first start after
            // an update, before StartWindow reads them.
            if (Nexo_Import_Towarow_XLS.Properties.Settings.Default.UpgradeRequired)
            {
                Nexo_Import_Towarow_XLS.Properties.Settings.Default.Upgrade();
                Nexo_Import_Towarow_XLS.Properties.Settings.Default.UpgradeRequired = false;
                Nexo_Import_Towarow_XLS.Properties.Settings.Default.Save();
            }
            // The "dostosuj" check ignores case; it is the argument ElevateApp passes when
            // restarting the application.
            StartWindow sw = new StartWindow(e.Args.Any(x => x.ToLower() == "dostosuj"));
            sw.ShowDialog();
        }
    }
}
