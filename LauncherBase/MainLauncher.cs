/*
 * Runs the launcher as a single instance: Init builds one ready slot per client, reads config,
 * registry and language data, then calls the API manager, shows the update dialog and starts
 * CefSharp before DoLauncher does the rest. Slot state lives in the static gameData.run
 * dictionary. StartGameRun and the five-second process scan set a slot to running, and each
 * watched process's Exited handler sets it back to ready. Each change is announced by a broadcast
 * window message. CloseLauncher is the shared exit path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using Microsoft.Win32;
using CefSharp;
using CefSharp.Wpf;
using Sentry;
using System.Windows.Threading;

namespace LauncherBase
{
    /// <summary>
    /// 런처 메인 로직
    /// </summary>
    public class MainLauncher
    {
        #region => Private Field

        /// <summary>
        /// Holds the single launcher. Both the Instance getter and the constructor set it, and
        /// CloseLauncher clears it.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = false, Feature = "virtualization")]
        private static MainLauncher _instance;
        /// <summary>
        /// Shared game state: install path, executable name, installed and latest versions, DX11
        /// choice, and the run dictionary keyed by zero-based client slot.
        /// </summary>
        public static GameData gameData;
        /// <summary>
        /// Created in Init before any API call, so the pass-through methods below depend on Init
        /// having run.
        /// </summary>
        private APIManager apiManager;
        
        /// <summary>
        /// Used by UnloadModule to release a module loaded in this process, given its base address.
        /// </summary>
        [DllImport("kernel32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// Writes a process's full executable path into the builder. lpdwSize goes in as the buffer
        /// size and comes back as the length written.
        /// </summary>
        [DllImport("Kernel32.dll")]
        private static extern bool QueryFullProcessImageName([In]IntPtr hProcess, [In]uint dwFlags, [Out]StringBuilder lpExeName, [In, Out]ref uint lpdwSize);
        #endregion

        #region => Public Property
        /// <summary>
        /// Creates the launcher on first access.
        /// </summary>
        public static MainLauncher Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new MainLauncher();
                return _instance;
            }
        }
        #endregion

        #region => Private method

        /// <summary>
        /// A dispatcher timer, so its ticks run on the UI thread. SetScanTimer starts it and
        /// CloseLauncher stops it.
        /// </summary>
        DispatcherTimer scanTimer = new DispatcherTimer();


        #endregion

        #region => Constructor Method

        /// <summary>
        /// 생성자
        /// </summary>
        public MainLauncher()
        {
            // Sets the working directory to the application base directory, so relative paths
            // resolve beside the launcher wherever it was started from.
            AppBase.m_AppData.path = AppDomain.CurrentDomain.BaseDirectory;
            Directory.SetCurrentDirectory(AppBase.m_AppData.path);
            _instance = this;
        }

        #endregion

        #region => Public method

        /// <summary>
        /// 초기화 작업 수행
        /// </summary>
        public void Init()
        {
            // Adds one entry per slot from 0 to CLIENT_LIMIT-1, all ready; a limit of 3 gives keys
            // 0, 1 and 2. Later code indexes this dictionary directly, so it must exist before any
            // scan or launch.
            gameData.run = new Dictionary<int, _RUN>();
            for (int i = 0; i < LauncherConfig.CLIENT_LIMIT; i++)
            {
                gameData.run.Add(i, _RUN.ready);
            }

            // Replaces the constructor's path with the entry assembly's directory, which has no
            // trailing separator.
            var location = Assembly.GetEntryAssembly().Location;
            AppBase.m_AppData.path = Path.GetDirectoryName(location);

            // Config 파일 읽기
            LauncherConfig.ReadConfig();
            // 레지스트리 읽기
            GetInstallInfo();
            // 언어 CSV 파일 읽기
            RegionManager.ParseLanguageCSV(AppBase.m_AppData.lang);
            // Both language steps use the LANG value that GetInstallInfo just read, so they must
            // come after it.
            RegionManager.UpdateFontFamily(AppBase.m_AppData.lang);
            // AppBase 초기화
            AppBase.AppInit();

            // API Manager 생성 
            apiManager = new APIManager();
            // Host API 조회
            GetHostAPI();
            // 1. 런처 버전 체크
            OnlyCheckLauncherVersion();
            // 2. CefSharp 초기화
            InitCefSharp();
            // 3. 런처 실행
            DoLauncher();
        }

        /// <summary>
        /// Runs only after CefSharp is ready. Calling IsGameRun once here picks up clients that are
        /// already running, without waiting for the first timer tick. The broadcast goes out after
        /// all steps finish.
        /// </summary>
        private void DoLauncher()
        {
            // 1. 런처 버전 체크
            CheckLauncherVersion();
            // 2. .old 파일 제거
            Delete_OldFiles();
            // 3. 게임 버전 조회
            GetGameVersionApi();
            // 4. 게임 실행중으로 복귀
            IsGameRun();
            // 5. 5초마다 스캔 시작
            SetScanTimer();
            // 6. UI UPDATE
            LauncherConfig.PostMessage((IntPtr)LauncherConfig.HWND_BROADCAST, LauncherConfig.message, 1, 0);
        }

        #region ==== INFO ====
        /// <summary>
        /// 런처 설치정보 - 레지스트리 정보 읽기
        /// </summary>
        private void GetInstallInfo()
        {
            // Any exception not caught inside ends with the registry-load error and a shutdown.
            // Examples: a missing FILE value makes ToString throw, and a LANG value that is not an
            // int makes the cast throw.
            try
            {
                string subKey = LauncherConfig.REG_LAUNCHER;

                // The launcher key is opened writable, the same way StartGameRun opens it to save
                // DX11.
                RegistryKey appkey = Registry.CurrentUser.OpenSubKey(subKey, true);
                if (appkey != null)
                {
                    AppBase.m_AppData.file = appkey.GetValue("FILE").ToString();
                    AppBase.m_AppData.lang = (int)appkey.GetValue("LANG");

                    // DX11 사용 여부
                    object dx = appkey.GetValue("DX11");
                    // A missing DX11 value defaults to true. A stored value goes through
                    // Convert.ToBoolean, so the "True"/"False" strings written by StartGameRun
                    // read back correctly.
                    gameData.dx11 = dx != null ? Convert.ToBoolean(dx) : true;

                    // 레지스트리 키 닫기
                    appkey.Close();
                }
                else
                {
                    // Without the launcher key the launcher shows an error and shuts down;
                    // CloseLauncher kills the process.
                    RegionManager.ErrorMessageBox(ERROR_TYPE.CORRUPT_LAUNCHER_REG);
                    CloseLauncher();
                }
                
                // The game key is optional. If it is absent, path keeps its earlier value and file
                // is not set here.
                subKey = LauncherConfig.REG_GAME;
                appkey = Registry.CurrentUser.OpenSubKey(subKey, true);
                if (appkey != null)
                {
                    // 게임 설치 경로
                    if (appkey.GetValue("PATH") != null)
                        gameData.path = appkey.GetValue("PATH").ToString();
                    gameData.file = LauncherConfig.GAMEFILE_NAME;
                    // 레지스트리 키 닫기
                    appkey.Close();
                }
               
                // Outside the live environment, and only if a path was already found, the game
                // folder becomes a "client" folder beside the launcher's folder. For example,
                // C:\Games\Launcher gives C:\Games\client.
                if (!LauncherConfig.IsGameEnvLive())
                {
                    var exeloc = AppBase.m_AppData.path;
                    if (gameData.path != null)gameData.path = exeloc.Substring(0, exeloc.LastIndexOf("\\") + 1) + "client";
                }

                try
                {
                    // Reads the version file under the game path. The loop keeps the last line, so
                    // lines "1.0.0" then "1.0.1" give "1.0.1". Any failure, including a missing
                    // file, leaves "0.0.0".
                    StreamReader reader = new StreamReader(gameData.path + LauncherConfig.VERSION_PATH);
                    while (reader.Peek() >= 0)
                    {
                        gameData.curVersion = reader.ReadLine().Trim();
                    }
                    reader.Close();
                }
                catch
                {
                    gameData.curVersion = "0.0.0";
                }
            }
            catch 
            {
                RegionManager.ErrorMessageBox(ERROR_TYPE.CORRUPT_REG_LOAD);
                CloseLauncher();
            }
        }
        #endregion
        

        /// <summary>
        /// Releases the mutex and stops scanning, then shuts down the WPF application and kills the
        /// process. A caller should not expect to continue after this call.
        /// </summary>
        public void CloseLauncher()
        {
            AppBase.ReleaseMutex();
            scanTimer.Stop();
            Application.Current.Shutdown();
            _instance = null;
            Process.GetCurrentProcess().Kill();
            Environment.Exit(0);
        }

        /// <summary>
        /// Launches client slot index, but only when the installed version matches the latest
        /// version.
        /// </summary>
        public void GameStartButton_Click(int index)
        {
            try
            {
                // Re-reads the installed version the same way GetInstallInfo does, so an update
                // finished since startup is seen.
                StreamReader reader = new StreamReader(gameData.path + LauncherConfig.VERSION_PATH);
                while (reader.Peek() >= 0)
                {
                    gameData.curVersion = reader.ReadLine().Trim();
                }
                reader.Close();
            }
            catch
            {
                gameData.curVersion = "0.0.0";
            }

            // Refreshes lastVersion from the API before comparing.
            GetGameVersionApi();

            // Compares as exact strings, so "1.2" and "1.2.0" differ. A "0.0.0" fallback blocks
            // the launch unless the API reports the same value. On a mismatch the method returns
            // without any message.
            if (gameData.curVersion != gameData.lastVersion)
            {
                return;
            }
            try
            {
                if(StartGameRun(index))
                {
                    // The UI refresh is broadcast only after a successful start.
                    LauncherConfig.PostMessage((IntPtr)LauncherConfig.HWND_BROADCAST, LauncherConfig.message_updateUI, 0, 0);
                }
            }
            catch (Exception e)
            {
                SentryApi.SendException(new AnotherException(0, e, "StartGameRun", null));
            }
        }

        /// <summary>
        /// Builds the command line, saves the DX choice, starts the game and registers the slot.
        /// Returns false only when starting fails, after showing error 552 and starting the engine
        /// prerequisite installer from the game folder.
        /// </summary>
        private bool StartGameRun(int runIndex)
        {
            try
            {

                MD5maker mm = new MD5maker();
                // ClientIndex is one-based: slot 0 is passed as 1. This is the same numbering
                // IsGameRun uses when it looks for "(1)" in a window title.
                string timeToken = string.Format("-LauncherToken={0} -LaunchGameInstanceID={1} -ClientIndex={2}", mm.HashToken, mm.GuidSeed, runIndex + 1);

                string subKey = LauncherConfig.REG_LAUNCHER;
                RegistryKey launcherKey = Registry.CurrentUser.OpenSubKey(subKey, true);
                if (launcherKey != null)
                {
                    // Saves the current DX11 choice so GetInstallInfo reads it back at the next
                    // start.
                    launcherKey.SetValue("DX11", gameData.dx11);
                    launcherKey.Close();
                }
                // Appends exactly one of -dx11 or -dx12.
                if (gameData.dx11)
                {
                    timeToken += " -dx11";
                }
                else
                {
                    timeToken += " -dx12";
                }
               
                try
                {
                    string gameExe = string.Format("{0}\\{1}", gameData.path, gameData.file);
                    // If the game executable is missing, error 551 is shown and the launcher shuts
                    // down.
                    if (!File.Exists(gameExe))
                    {
                        RegionManager.ErrorMessageBox(551);
                        CloseLauncher();
                    }
                    Process gameRun = Process.Start(new ProcessStartInfo(gameExe, timeToken)
                    {
                        CreateNoWindow = true,
                        RedirectStandardOutput = false,
                        UseShellExecute = false
                    });
                    // Marked running before Exited is watched, so a game that exits at once
                    // still leaves its slot ready.
                    gameData.run[runIndex] = _RUN.running;

                    // Exited is raised only when this is enabled. The handler captures runIndex,
                    // which is separate for each call.
                    gameRun.EnableRaisingEvents = true;

                    // Without a synchronizing object, Process raises Exited on a thread-pool
                    // thread, not the UI thread.
                    gameRun.Exited += (object sender, EventArgs e) =>
                    {
                        _game_Exited(runIndex);
                    };

                    return true;
                }
                catch
                {
                    RegionManager.ErrorMessageBox(552);
                    Process.Start(gameData.path + "\\" + "Engine\\Extras\\Redist\\en-us\\UE4PrereqSetup_x64.exe");
                    return false;
                }
            }
            catch
            {
                // The outer catch covers token creation and registry failures, and handles them
                // the same way as a failed start.
                RegionManager.ErrorMessageBox(552);
                Process.Start(gameData.path + "\\" + "Engine\\Extras\\Redist\\en-us\\UE4PrereqSetup_x64.exe");
                return false;
            }
        }

        /// <summary>
        /// Frees the slot and asks the UI to refresh. Exited handlers call it for both launched and
        /// detected processes.
        /// </summary>
        public void _game_Exited(int i)
        {
            ConsoleDebug.WriteLine("************** 게임 종료 " + i.ToString() + " ***************");
            gameData.run[i] = _RUN.ready;
            LauncherConfig.PostMessage((IntPtr)LauncherConfig.HWND_BROADCAST, LauncherConfig.message_updateUI, 0, 0);
        }

        /// <summary>
        /// These are thin pass-throughs to the APIManager created in Init.
        /// </summary>
        public void GetHostAPI()
        {
            apiManager.GetHostAPI();
        }
        public void CheckLauncherVersion()
        {
            apiManager.CheckLauncherVersion();
        }
        public void OnlyCheckLauncherVersion()
        {
            apiManager.OnlyCheckLauncherVersion();
        }
        public void GetGameVersionApi()
        {
            apiManager.GetGameVersionApi();
        }

        /// <summary>
        /// DoLauncher calls this once. Each further call would add another Tick handler.
        /// </summary>
        private void SetScanTimer()
        {
            scanTimer.Interval = TimeSpan.FromSeconds(5);
            scanTimer.Tick += ScanTimer_Tick;
            scanTimer.Start();
        }

        private void ScanTimer_Tick(object sender, EventArgs e)
        {
            IsGameRun();
        }

        /// <summary>
        /// Finds game processes by name, ignoring case, and uses the "(n)" tag in each window title
        /// to pick the slot; a title "Game (2)" marks slot 1. Returns true if any slot matched.
        /// </summary>
        private bool IsGameRun()
        {
            bool isGameRun = false;
            try
            {
                Process[] ps = Process.GetProcesses();
                foreach (Process p in ps)
                {
                    if (p.ProcessName.Equals(LauncherConfig.GAME_PROCESS_NAME, StringComparison.OrdinalIgnoreCase))
                    {
                        // MainWindowTitle is empty for a process without a main window, so such a
                        // process matches no slot.
                        string title = p.MainWindowTitle;
                        ConsoleDebug.WriteLine("MainWindowTitle : " + title);
                        // 현재 런 되어있는 클라이언트 파악 
                        for (int i = 0; i < LauncherConfig.CLIENT_LIMIT; i++)
                        {
                            // Uses > 0 rather than >= 0, so a title that starts with the tag is
                            // not counted.
                            if (title.IndexOf("(" + (i + 1).ToString() + ")") > 0)
                            {
                                int runIndex = i;
                                // A slot already running has its Exited watched, so each scan
                                // does not add another.
                                if (gameData.run[runIndex] != _RUN.running)
                                {
                                    gameData.run[runIndex] = _RUN.running;
                                    p.EnableRaisingEvents = true;
                                    p.Exited += (object sender, EventArgs e) =>
                                    {
                                        _game_Exited(runIndex);
                                    };
                                }

                                isGameRun = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception while reading a process stops the whole scan. It is reported to
                // Sentry, and whatever was found so far is returned.
                Dictionary<string, string> extraOption = new Dictionary<string, string>();
                extraOption.Add("where", "IsGameRun");
                SentryApi.SendException(new AnotherException(0, ex, extraOption));
            }
            return isGameRun;
        }

        /// <summary>
        /// .old 파일 제거
        /// </summary>
        private void Delete_OldFiles()
        {
            // Deletes leftover .old files in the launcher folder.
            DirectoryInfo di = new DirectoryInfo(AppBase.m_AppData.path);
            // The extension is checked again because Windows wildcard matching on a three-letter
            // extension also matches longer ones; "*.old" matches "a.older".
            var files = di.GetFiles("*.old").Where(p => p.Extension == ".old").ToArray();
            foreach (var file in files)
                try
                {
                    // Clears the attributes so read-only files can be deleted. A failure on one
                    // file is ignored and the rest are still tried.
                    file.Attributes = FileAttributes.Normal;
                    File.Delete(file.FullName);
                }
                catch { }
        }

        /// <summary>
        /// Returns the process's full image path, or null if the call fails. Reading process.Handle
        /// can throw for a process that cannot be opened, and ProcessKill catches that.
        /// </summary>
        public string GetMainModuleFileName(Process process, int buffer = 1024)
        {
            var fileNameBuilder = new StringBuilder(buffer);
            uint bufferLength = (uint)fileNameBuilder.Capacity + 1;
            return QueryFullProcessImageName(process.Handle, 0, fileNameBuilder, ref bufferLength) ?
                fileNameBuilder.ToString() :
                null;
        }

        /// <summary>
        /// Kills only engine processes whose image path contains the game path, so engine processes
        /// from other installs keep running. The name comparison here is case-sensitive.
        /// </summary>
        public void ProcessKill()
        {
            // Each process has its own try, so one that fails does not keep the rest from being
            // killed.
            foreach (Process p in Process.GetProcesses())
            {
                try
                {
                    if (p.ProcessName.Equals(LauncherConfig.ENGINE_PROCESS_NAME))
                    {
                        if(GetMainModuleFileName(p)?.Contains(gameData.path) == true)
                            p.Kill();
                    }
                }
                catch(Exception e)
                {
                    // InvalidOperationException, which Process throws for a process that has
                    // already exited, is not reported. Other exceptions go to Sentry.
                    if (!e.GetType().Name.Equals("InvalidOperationException"))
                    {
                        Dictionary<string, string> extraOption = new Dictionary<string, string>();
                        extraOption.Add("where", "IsGameRun");
                        SentryApi.SendException(new AnotherException(2, e, extraOption));
                    }
                }
            }
        }

        /// <summary>
        /// Frees every module in this process whose name matches exactly, case-sensitive, and waits
        /// 500 ms after each.
        /// </summary>
        public static void UnloadModule(string moduleName)
        {
            try
            {
                foreach (ProcessModule module in Process.GetCurrentProcess().Modules)
                {
                    if (module.ModuleName == moduleName)
                    {
                        FreeLibrary(module.BaseAddress);
                        Thread.Sleep(500);
                    }
                }
            }
            catch(Exception e)
            {
                SentryApi.SendException(new AnotherException(0, e, null, null));
            }
        }

        /// <summary>
        /// If any client is still detected, shows error 402, closes the launcher and returns false.
        /// Otherwise kills leftover engine processes from this install and returns true.
        /// </summary>
        public bool GameExitInfo()
        {
            if (IsGameRun())
            {
                RegionManager.ErrorMessageBox(402);
                CloseLauncher();
                return false;
            }
            ProcessKill();
            return true;
        }

        /// <summary>
        /// The update dialog runs first. A true result restarts the launcher, which ends this
        /// process, so Cef is initialized only when no restart happens.
        /// </summary>
        private void InitCefSharp()
        {
            UpdateBase updateView = new UpdateBase();
            if (updateView.ShowDialog() == true)
            {
                Thread.Sleep(100);
                RestartLauncher();
            }
            try
            {
                CefSettings cs = new CefSettings();
                Cef.Initialize(cs);
            }
            catch
            {
                // A failed Cef.Initialize is reported as corrupted update files.
                RegionManager.ErrorMessageBox(ERROR_TYPE.UPDATE_FILE_CORRUPTED);
                CloseLauncher();
            }
        }

        public void RestartLauncher()
        {
            ProcessStartInfo Info = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName);
            Info.CreateNoWindow = true;
            Info.UseShellExecute = false;
            try
            {
                if (AppBase.m_AppData.arg.Args[0].Contains(LauncherConfig.URI_SCHEME))
                    Info.Arguments = LauncherConfig.URI_SCHEME + "://" + DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString() + "/";
            }
            catch { }
            Process.Start(Info);
            // The current copy then closes, so the mutex is released only after the new process
            // has started.
            CloseLauncher();
        }
        #endregion
    }
}
