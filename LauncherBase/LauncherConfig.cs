/*
 * Loads the per-deployment launcher and game settings from a JSON file in the launcher folder into
 * static fields that the rest of the launcher reads directly. ReadConfig needs
 * AppBase.m_AppData.path set first, and any field read before it runs is null, zero or false. The
 * section classes' field names are the JSON keys, which Json.NET matches to them.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using LauncherBase;
using Newtonsoft.Json;

/// <summary>
/// The launcher's settings. What differs per game or deployment is read from LauncherConfig.json
/// beside the launcher; the Windows message numbers stay here.
/// </summary>
internal partial class LauncherConfig
{
    public const string CONFIG_FILE = "LauncherConfig.json";

    public const int HWND_BROADCAST = 0xffff;
    // WM_APP + n: tells the launcher's windows to redraw.
    public const int message = 0x8000 + 1;
    public const int message_updateUI = 0x8000 + 2;

    public static string TITLE_NAME;
    public static string REG_LAUNCHER;
    public static string REG_GAME;
    public static string URI_SCHEME;
    public static string SENTRY_DSN;
    public static string API_URL;
    public static bool USE_SELECT_LANG;
    public static string GAMEFILE_NAME;
    public static string GAME_PROCESS_NAME;
    public static string ENGINE_PROCESS_NAME;
    public static string VERSION_PATH;
    /// <summary>
    /// UpdateUI reads gameData.run at every slot index below this, so run needs at least this many
    /// entries.
    /// </summary>
    public static int CLIENT_LIMIT;
    /// <summary>
    /// Kept private, so code outside this class only reads it, through IsGameEnvLive.
    /// </summary>
    private static bool GAME_ENV_LIVE;

    /// <summary>
    /// Queues the message and returns without waiting for it to be handled; with HWND_BROADCAST as
    /// the window it goes to every top-level window.
    /// </summary>
    [DllImport("user32")]
    public static extern bool PostMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

    public static bool IsGameEnvLive()
    {
        return GAME_ENV_LIVE;
    }

    /// <summary>
    /// Reads LauncherConfig.json from the launcher folder into the static settings.
    /// </summary>
    public static void ReadConfig()
    {
        // A missing file or bad JSON throws here before any field changes; a missing Launcher
        // section throws on the next line, while a missing Game section throws only after the
        // launcher fields are already set.
        LauncherConfig config = JsonConvert.DeserializeObject<LauncherConfig>(File.ReadAllText(Path.Combine(AppBase.m_AppData.path, CONFIG_FILE)));
        TITLE_NAME = config.Launcher.title;
        REG_LAUNCHER = config.Launcher.registry;
        URI_SCHEME = config.Launcher.uri_scheme;
        SENTRY_DSN = config.Launcher.sentry_dsn;
        API_URL = config.Launcher.api_url;
        USE_SELECT_LANG = config.Launcher.select_lang;
        REG_GAME = config.Game.registry;
        GAMEFILE_NAME = config.Game.file;
        GAME_PROCESS_NAME = config.Game.process;
        ENGINE_PROCESS_NAME = config.Game.engine_process;
        VERSION_PATH = config.Game.version_file;
        CLIENT_LIMIT = config.Game.client_limit;
        GAME_ENV_LIVE = config.Game.live;
    }
}

internal class LauncherSection
{
    public string title;
    public string registry;
    public string uri_scheme;
    public string sentry_dsn;
    public string api_url;
    public bool select_lang;
}

internal class GameSection
{
    public string registry;
    public string file;
    public string process;
    public string engine_process;
    public string version_file;
    public int client_limit;
    public bool live;
}
