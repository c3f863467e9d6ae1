using System.IO;
using System.Windows;

namespace SoldaNia
{
    /// <summary>
    /// Start: SoldaNia [target.xml [source.xml [errors.txt]]].
    /// With the third argument the settings are imported from the command line, without the window.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            WindowDeviceImport window = new WindowDeviceImport();
            if (e.Args.Length > 0)
                window.TargetXML = Path.GetFullPath(e.Args[0]);
            if (e.Args.Length > 1)
                window.RemoteXML = Path.GetFullPath(e.Args[1]);

            if (e.Args.Length > 2)
            {
                window.ErrorFileName = e.Args[2];
                bool isLoaded = window.LoadInfoTargetCLI() & window.LoadInfoRemoteCLI();
                if (isLoaded)
                    window.ImportAllSettingsCLI(window.ErrorFileName);
                Shutdown(isLoaded && window.ReturnMsg == string.Empty ? 0 : 1);
                return;
            }

            window.Show();
        }
    }
}
