/*
 * Tests the launcher against the config file shipped beside the test binaries, touching real
 * state: registry keys named by that config, a log file under local app data, temporary folders
 * and a spawned script. The static constructor points AppBase at the test folder and loads the
 * config once, and the tests then share the static LauncherConfig, RegionManager and MainLauncher
 * state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using LauncherBase;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

public class LauncherTests
{
    static LauncherTests()
    {
        // Must come first, since ReadConfig builds the config path from it.
        AppBase.m_AppData.path = AppDomain.CurrentDomain.BaseDirectory;
        LauncherConfig.ReadConfig();
    }

    [Fact]
    public void ReadConfigTakesTheShippedConfig()
    {
        // Reloads so that fields changed by other tests, such as SENTRY_DSN, are back to the
        // file's values.
        LauncherConfig.ReadConfig();
        Assert.Equal("GameLauncher", LauncherConfig.TITLE_NAME);
        Assert.Equal("Software\\GameLauncher\\Game", LauncherConfig.REG_GAME);
        Assert.Equal("http://127.0.0.1:8000/host.json", LauncherConfig.API_URL);
        Assert.Equal(2, LauncherConfig.CLIENT_LIMIT);
        Assert.True(LauncherConfig.IsGameEnvLive());
        Assert.True(LauncherConfig.USE_SELECT_LANG);
    }

    [Fact]
    public void LanguageTablesFollowTheIndexTheSystemAndFallBack()
    {
        RegionManager.ParseLanguageCSV(1);
        Assert.Equal(12, RegionManager.LocaleList.Count);
        Assert.Equal("ko", RegionManager.GetLocaleKey(1));
        Assert.Equal("설정", RegionManager.LanguageData[800]);
        // Every text the code shows has a row.
        foreach (int id in new[] { 402, 551, 552, 600, 601, 602, 603, 700, 800, 801, 802, 810, 811, 812, 813 }.Concat(Enum.GetValues(typeof(ERROR_TYPE)).Cast<int>()))
            Assert.True(RegionManager.LanguageData.ContainsKey(id), id.ToString());

        // An empty Japanese cell shows the first language column.
        RegionManager.ParseLanguageCSV(2);
        Assert.Equal("Settings", RegionManager.LanguageData[800]);

        CultureInfo culture = CultureInfo.CurrentCulture;
        try
        {
            // Index 999 matches no language, so the table comes from the current culture; ko-KR
            // makes that Korean, and finally restores the culture for the other tests.
            CultureInfo.CurrentCulture = new CultureInfo("ko-KR");
            RegionManager.ParseLanguageCSV(999);
            Assert.Equal("설정", RegionManager.LanguageData[800]);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }

        // An unknown locale key empties LanguageData instead of throwing.
        RegionManager.UpdateStringData("xx");
        Assert.Empty(RegionManager.LanguageData);
    }

    private static JArray SentryLog()
    {
        string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), LauncherConfig.TITLE_NAME, "sentrylog.json");
        // Each sent code is one entry in the data array; a missing file counts as an empty log.
        return File.Exists(file) ? (JArray)JObject.Parse(File.ReadAllText(file))["data"] : new JArray();
    }

    [Fact]
    public void SendExceptionSendsACodeOnceAnHour()
    {
        // Even with an empty DSN the code is recorded, as the counts below show.
        LauncherConfig.SENTRY_DSN = "";
        // A random code from 1000 up keeps this run apart from entries that earlier runs left in
        // the same log file.
        int code = new Random().Next(1000, int.MaxValue);
        CustomSentryException ex = new AnotherException(code, new InvalidOperationException("test"), "test", null);
        int before = SentryLog().Count;

        SentryApi.SendException(ex);
        SentryApi.SendException(ex);
        JArray log = SentryLog();
        // The second send of the same code within the hour adds no entry.
        Assert.Equal(before + 1, log.Count);
        long sent = log.Single(e => (int)e["code"] == code)["timestamp"].Value<long>();
        // The timestamp is in Unix seconds and must lie within the last minute.
        Assert.InRange(DateTimeOffset.Now.ToUnixTimeSeconds() - sent, 0, 60);

        SentryApi.SendException(new AnotherException(code + 1, new InvalidOperationException("test"), null));
        Assert.Equal(before + 2, SentryLog().Count);
    }

    [Fact]
    public void InitReadsTheInstallAndStartsAGameOnlyAtTheServerVersion()
    {
        string game = Path.Combine(Path.GetTempPath(), "launcher-test-game-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(game);
        // The install lists 0.9.0 then 1.0.0, and curVersion below shows that the last line is
        // taken.
        File.WriteAllText(Path.Combine(game, "version.txt"), "0.9.0\n1.0.0\n");
        string args = Path.Combine(game, "args.txt");
        string exe = Path.Combine(game, LauncherConfig.GAMEFILE_NAME);
        // The game is a shell script that writes its arguments to args.txt and lives one second,
        // so slot 0 is seen running before it returns to ready.
        File.WriteAllText(exe, "#!/bin/sh\necho \"$@\" > \"" + args + "\"\nsleep 1\n");
        Process.Start("chmod", "+x " + exe).WaitForExit();
        // Launcher values read by Init: file name, language index 1 and DX11 off; the game key
        // gives the install path.
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(LauncherConfig.REG_LAUNCHER))
        {
            key.SetValue("FILE", "LauncherBase.exe");
            key.SetValue("LANG", 1);
            key.SetValue("DX11", 0);
        }
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(LauncherConfig.REG_GAME))
            key.SetValue("PATH", game);

        // Init goes as far as the update dialog, which needs WPF.
        Exception e = Assert.Throws<FileNotFoundException>(() => MainLauncher.Instance.Init());
        Assert.Contains("PresentationFramework", e.Message);
        Assert.Equal(game, MainLauncher.gameData.path);
        Assert.Equal(LauncherConfig.GAMEFILE_NAME, MainLauncher.gameData.file);
        Assert.False(MainLauncher.gameData.dx11);
        Assert.Equal("1.0.0", MainLauncher.gameData.curVersion);
        Assert.Equal(1, AppBase.m_AppData.lang);
        Assert.Equal("설정", RegionManager.LanguageData[800]);
        Assert.Equal("1.0.0.0", APIManager.LauncherVersion);

        // Slot 0 starts because the installed 1.0.0 equals lastVersion, the server's version.
        MainLauncher.Instance.GameStartButton_Click(0);
        Assert.Equal("1.0.0", MainLauncher.gameData.lastVersion);
        Assert.Equal(_RUN.running, MainLauncher.gameData.run[0]);
        // Polls up to 100 times at 100 ms, about ten seconds, for the script to exit.
        for (int i = 0; i < 100 && MainLauncher.gameData.run[0] == _RUN.running; i++)
            Thread.Sleep(100);
        Assert.Equal(_RUN.ready, MainLauncher.gameData.run[0]);
        // A 32-hex-digit token, a 36-character instance id, ClientIndex as the 1-based slot, and
        // -dx12 since DX11 was 0.
        Assert.Matches(new Regex("^-LauncherToken=[0-9a-f]{32} -LaunchGameInstanceID=[0-9a-f-]{36} -ClientIndex=1 -dx12$"), File.ReadAllText(args).Trim());

        File.Delete(args);
        // With the install now at 0.9.0 the versions differ, so slot 1 must not start: it stays
        // ready and no args file appears.
        File.WriteAllText(Path.Combine(game, "version.txt"), "0.9.0");
        MainLauncher.Instance.GameStartButton_Click(1);
        Thread.Sleep(500);
        Assert.Equal(_RUN.ready, MainLauncher.gameData.run[1]);
        Assert.False(File.Exists(args));
    }
}
