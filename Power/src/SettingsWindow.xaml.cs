using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using MetroSidebarTile;

namespace Power
{
    public partial class SettingsWindow : Window
    {
        public MainControl _sender;
        SettingsManager _settingsManager = new SettingsManager();
        string _background;

        XDocument doc = new XDocument();

        public SettingsWindow()
        {
            InitializeComponent();
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void button3_Click(object sender, RoutedEventArgs e)
        {
            _background = new BrushConverter().ConvertToInvariantString(ColorPicker_ctrl.SelectedColor()).Replace("#", "");
            SettingsManager.SettingData setting = new SettingsManager.SettingData() { keyword = "background", value = _background };
            List<SettingsManager.SettingData> settings = new List<SettingsManager.SettingData>();
            settings.Add(setting);
            _settingsManager.SaveSettings(settings);
            ((MainControl)_settingsManager.mainControl).Refresh();

            Close();
        }

        public void RefreshMainColor(object sender, RoutedEventArgs e)
        {
            ColorAnimation recBackgroundColorAnimation = new ColorAnimation()
            {
                Duration = new Duration(TimeSpan.FromSeconds(0.5)),
                To = (Color)ColorConverter.ConvertFromString(new BrushConverter().ConvertToInvariantString(ColorPicker_ctrl.SelectedColor()))
            };
            ((MainControl)_settingsManager.mainControl).container_grd.Background.BeginAnimation(SolidColorBrush.ColorProperty, recBackgroundColorAnimation);
        }

        public void LoadSettings()
        {
            string backcolor = _settingsManager.GetSetting("background");
            if (!String.IsNullOrEmpty(backcolor))
                _background = backcolor;
            else
                _background = new BrushConverter().ConvertToInvariantString(((MainControl)_settingsManager.mainControl).container_grd.Background).Replace("#", "");

            ColorPicker_ctrl.DoSelectColor(_background);
            ColorPicker_ctrl.SelectionChanged(RefreshMainColor);

            ColorPicker_ctrl.DoSelectColor(backcolor);
            ColorPicker_ctrl.SelectionChanged(RefreshMainColor);
        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            _settingsManager.ID = this;
            LoadSettings();
        }

        private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                ((MainControl)_settingsManager.mainControl).container_grd.Background = (Brush)new BrushConverter().ConvertFromInvariantString("#" + _background);
            }
            catch { }
        }
    }

    public class Tile : MetroSidebarTile.Tile
    {
        public UserControl MainControl()
        {
            return new MainControl();
        }

        public Window SettingsWindow()
        {
            return new SettingsWindow();
        }

        public int Height()
        {
            return 66;
        }
    }
}
