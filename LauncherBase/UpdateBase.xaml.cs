using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading.Tasks;
using System.Windows;

namespace LauncherBase
{
    /// <summary>
    /// 런처 업데이트 창
    /// </summary>
    public partial class UpdateBase : Window
    {
        public UpdateBase()
        {
            InitializeComponent();
            InitString();
        }

        /// <summary>
        /// With the offered version equal to the launcher's own it closes with false. Otherwise it
        /// installs the update and closes with true, so that the launcher restarts.
        /// </summary>
        private async void Window_ContentRendered(object sender, EventArgs e)
        {
            if (APIManager.LauncherVersion == APIManager.CurrentLauncherVersion())
            {
                DialogResult = false;
                return;
            }
            try
            {
                await Task.Run(() => InstallUpdate(APIManager.UpdateUrl, AppBase.m_AppData.path));
                DialogResult = true;
            }
            catch
            {
                RegionManager.ErrorMessageBox(ERROR_TYPE.UPDATE_DOWNLOAD_FAILED);
                MainLauncher.Instance.CloseLauncher();
            }
        }

        /// <summary>
        /// Downloads the update archive and unpacks it into the launcher folder. A file it
        /// replaces is first moved aside as name.old, since a running file can be renamed but not
        /// overwritten; the next start removes those.
        /// </summary>
        private static void InstallUpdate(string url, string folder)
        {
            string zipPath = Path.GetTempFileName();
            try
            {
                using (WebClient client = new WebClient())
                    client.DownloadFile(url, zipPath);
                using (ZipArchive archive = ZipFile.OpenRead(zipPath))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        // An entry without a name is a folder.
                        if (entry.Name.Length == 0)
                            continue;
                        string target = Path.Combine(folder, entry.FullName);
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        if (File.Exists(target))
                        {
                            File.Delete(target + ".old");
                            File.Move(target, target + ".old");
                        }
                        entry.ExtractToFile(target);
                    }
                }
            }
            finally
            {
                File.Delete(zipPath);
            }
        }

        public void InitString()
        {
            Title = LauncherConfig.TITLE_NAME;
            updateText.Text = RegionManager.GetString(700);
            SettingButton.Content = RegionManager.GetString(602);
        }

        private void SettingButton_Click(object sender, RoutedEventArgs e)
        {
            new Setting(this).ShowDialog();
        }
    }
}
