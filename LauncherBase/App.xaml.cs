using System.Windows;

namespace LauncherBase
{
    /// <summary>
    /// The launcher's start. It shuts down only through MainLauncher.CloseLauncher, so the update
    /// dialog closing before the main window opens does not end it.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            AppBase.m_AppData.arg.Args = e.Args;
            MainLauncher.Instance.Init();
            MainWindow = new MainWindow();
            MainWindow.Show();
        }
    }
}
