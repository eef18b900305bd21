/*
 * Shows the launcher's main window: one start button per configured client slot, plus settings and
 * quit. UpdateUI sets every text and enabled state, once at construction and again whenever
 * LauncherConfig.message or message_updateUI arrives through a window hook. Slot clicks and the
 * close check are handed to MainLauncher.Instance.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace LauncherBase
{
    /// <summary>
    /// 런처 메인 창: one start button per client slot, settings and quit.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            for (int i = 0; i < LauncherConfig.CLIENT_LIMIT; i++)
            {
                // A fresh copy on each pass; capturing i directly would make every button pass
                // CLIENT_LIMIT, the loop's final value.
                int slot = i;
                Button button = new Button { Height = 40, Margin = new Thickness(0, 4, 0, 4) };
                button.Click += (sender, e) => MainLauncher.Instance.GameStartButton_Click(slot);
                slotPanel.Children.Add(button);
            }
            UpdateUI();
        }

        /// <summary>
        /// Sets the texts from the language table, and disables the button of a running slot.
        /// </summary>
        private void UpdateUI()
        {
            Title = LauncherConfig.TITLE_NAME;
            SettingButton.Content = RegionManager.GetString(602);
            QuitButton.Content = RegionManager.GetString(603);
            for (int i = 0; i < slotPanel.Children.Count; i++)
            {
                bool running = MainLauncher.gameData.run[i] == _RUN.running;
                Button button = (Button)slotPanel.Children[i];
                button.IsEnabled = !running;
                // A running slot gets text 601 and a free one 600, followed by the 1-based number,
                // so index 0 shows that text plus " 1".
                button.Content = RegionManager.GetString(running ? 601 : 600) + " " + (i + 1);
            }
        }

        /// <summary>
        /// The launcher broadcasts message and message_updateUI when texts or slots change.
        /// </summary>
        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            // The window handle exists only from SourceInitialized on, so the hook can't be added
            // in the constructor.
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == LauncherConfig.message || msg == LauncherConfig.message_updateUI)
                UpdateUI();
            // handled stays false, so every message, these two included, still reaches WPF's
            // normal handling.
            return IntPtr.Zero;
        }

        private void SettingButton_Click(object sender, RoutedEventArgs e)
        {
            new Setting().ShowDialog();
        }

        private void QuitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The close always goes ahead, since e.Cancel is never set; CloseLauncher runs only
            // when GameExitInfo returns true.
            if (MainLauncher.Instance.GameExitInfo())
                MainLauncher.Instance.CloseLauncher();
        }
    }
}
