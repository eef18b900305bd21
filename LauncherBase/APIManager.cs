using System;
using System.Net;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;

namespace LauncherBase
{
    /// <summary>
    /// 런처 웹 API
    /// </summary>
    public class APIManager
    {
        private class HostInfo
        {
            public string host;
        }

        private class VersionInfo
        {
            public string version;
            public string url;
        }

        // The web API host that GetHostAPI got; the other calls are made to it.
        private static string host;

        /// <summary>
        /// The launcher version the web API offers, and where its update lies.
        /// </summary>
        public static string LauncherVersion { get; private set; }
        public static string UpdateUrl { get; private set; }

        public static string CurrentLauncherVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public void GetHostAPI()
        {
            host = Request<HostInfo>(LauncherConfig.API_URL).host;
        }

        public void OnlyCheckLauncherVersion()
        {
            VersionInfo info = Request<VersionInfo>(host + "launcher.json");
            LauncherVersion = info.version;
            UpdateUrl = info.url;
        }

        /// <summary>
        /// An outdated launcher is not let on: it shows the error and closes.
        /// </summary>
        public void CheckLauncherVersion()
        {
            OnlyCheckLauncherVersion();
            if (LauncherVersion != CurrentLauncherVersion())
            {
                RegionManager.ErrorMessageBox(ERROR_TYPE.LAUNCHER_VERSION_OLD);
                MainLauncher.Instance.CloseLauncher();
            }
        }

        public void GetGameVersionApi()
        {
            MainLauncher.gameData.lastVersion = Request<VersionInfo>(host + "game.json").version;
        }

        /// <summary>
        /// A failed call shows the error and closes the launcher.
        /// </summary>
        private T Request<T>(string url)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    return JsonConvert.DeserializeObject<T>(client.DownloadString(url));
                }
            }
            catch
            {
                RegionManager.ErrorMessageBox(ERROR_TYPE.API_CONNECT_FAILED);
                MainLauncher.Instance.CloseLauncher();
                return default(T);
            }
        }
    }
}
