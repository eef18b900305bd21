/*
 * A settings window that lets the user choose the UI language and between DirectX 11 and DirectX
 * 12. Language buttons are named "lang" followed by the locale index, and their labels come from
 * RegionManager.LocaleList. A language change takes effect at once: strings are reloaded, this
 * window and its owner are relabeled, and the choice is saved to the registry. The DirectX choice
 * is written to MainLauncher.gameData only when the close button is clicked.
 */
using System.Windows;
using Microsoft.Win32;
using System.Windows.Controls;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;

namespace LauncherBase
{
    /// <summary>
    /// Setting.xaml에 대한 상호 작용 논리
    /// </summary>
    /// 
    public partial class Setting : Window
    {
        [SuppressMessage("Style", "IDE1006:명명 스타일", Justification = "<보류 중>")]
        [SuppressMessage("CodeQuality", "IDE0051:사용되지 않는 private 멤버", Justification = "<보류 중>")]


        [Obfuscation(Feature ="virtualization",Exclude =false)]
        RadioButton rbLang;
        RadioButton rbDX;

        public Setting()
        {
            Init();
        }
        public Setting(UpdateBase parent)
        {
            // Owner is set before Init so that CenterOwner can position the window and
            // Checked_btnLang can refresh the owner's text.
            Owner = parent;

            Init();
        }

        private void Init()
        {
            InitializeComponent();
            if (!LauncherConfig.USE_SELECT_LANG)
            {
                SelectLang.Visibility = Visibility.Collapsed;
                // The window is made shorter because the language section is hidden.
                Height = 300;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            // Selects the button for the saved language; for example, lang 2 looks up "lang2".
            rbLang = FindName("lang" + AppBase.m_AppData.lang) as RadioButton;
            rbLang.IsChecked = true;
            rbDX = FindName("rb_dx11") as RadioButton;
            // The two DirectX buttons are set to opposite states from the single dx11 flag.
            rbDX.IsChecked = MainLauncher.gameData.dx11 ? true : false;
            rbDX = FindName("rb_dx12") as RadioButton;
            rbDX.IsChecked = MainLauncher.gameData.dx11 ? false : true;
        }

        void setButtonText(string _name, string _str)
        {
            // The rbLang field is reused to hold the button found by name.
            rbLang = FindName(_name) as RadioButton;
            if (rbLang != null)
            {
                // The label sits inside the button's control template, so the lookup goes through
                // Template with the button as the templated parent. This is why labels are set
                // from Window_Loaded.
                TextBlock text = rbLang.Template.FindName("buttonText", rbLang) as TextBlock;
                if (text != null)
                    text.Text = _str;
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitString();
            var data = RegionManager.LocaleList;
            for (int i = 0; i < data.Count; i++)
            {
                var c = data[i];
                // The list index i matches the button name suffix, so locale i labels button
                // "lang{i}".
                setButtonText($"lang{i}", c.StrUI);
            }
        }
        private void Checked_btnLang(object sender, RoutedEventArgs e)
        {
            var name = ((RadioButton)sender).Name;
            // Substring(4) removes the "lang" prefix; for example, "lang3" gives 3.
            AppBase.m_AppData.lang = int.Parse(name.Substring(4));

            // Reloads the string table and broadcasts the UI-update message before the labels
            // below are refreshed.
            RegionManager.UpdateFontFamily(AppBase.m_AppData.lang);

            InitString();

            (Owner as UpdateBase)?.InitString();

            string sKey = LauncherConfig.REG_LAUNCHER;
            // The choice is stored under HKCU; if the subkey does not exist, it is not saved.
            RegistryKey reg = Registry.CurrentUser.OpenSubKey(sKey, true);
            if (reg != null)
            {
                reg.SetValue("LANG", AppBase.m_AppData.lang);
                reg.Close();
            }
        }

        private void checked_DX12Usage(object sender, RoutedEventArgs e)
        {
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            rbDX = FindName("rb_dx11") as RadioButton;
            // dx11 is true only if rb_dx11 is checked. Closing the window any other way leaves
            // gameData unchanged.
            MainLauncher.gameData.dx11 = rbDX.IsChecked.Value;
            Close();
        }

        public void InitString()
        {
            // The numbers are string ids in RegionManager.LanguageData; a missing id shows an
            // error box and leaves the text empty.
            settingTitle.Text = RegionManager.GetString(800);
            selectLang.Text = RegionManager.GetString(801);
            setGraphic.Text = RegionManager.GetString(802);

            DXText0.Text = RegionManager.GetString(810);
            DXText1.Text = RegionManager.GetString(811);
            DXText2.Text = RegionManager.GetString(812);
            DXText3.Text = RegionManager.GetString(813);
        }
    }
}
