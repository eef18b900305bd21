using System;
using System.Threading;

namespace LauncherBase
{
    /// <summary>
    /// 런처 실행 정보
    /// </summary>
    public static class AppBase
    {
        /// <summary>
        /// The start arguments, kept apart from WPF's StartupEventArgs so that code without WPF
        /// can read them.
        /// </summary>
        public struct AppArgs
        {
            public string[] Args;
        }

        public struct AppData
        {
            public string path;
            public string file;
            public int lang;
            public AppArgs arg;
        }

        public static AppData m_AppData;

        private static Mutex mutex;

        /// <summary>
        /// Takes the single-instance mutex. A second launcher ends at once and leaves the first
        /// one running.
        /// </summary>
        public static void AppInit()
        {
            mutex = new Mutex(true, LauncherConfig.TITLE_NAME, out bool createdNew);
            if (!createdNew)
            {
                mutex = null;
                Environment.Exit(0);
            }
        }

        public static void ReleaseMutex()
        {
            if (mutex != null)
            {
                mutex.ReleaseMutex();
                mutex.Close();
                mutex = null;
            }
        }
    }
}
