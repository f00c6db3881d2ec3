using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using Weather;
using System.Windows.Threading;
using MetroSidebarTile;

namespace Pictures
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        SettingsManager _settingsManager = new SettingsManager();
        public MainControl mc;
        public MainControl _sender;


        public SettingsWindow()
        {
            InitializeComponent();
        }
        
        private void interval_sldr_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int i = (int)interval_sldr.Value;
            interval_txtblck.Text = "Refresh interval: " + i.ToString() + " Min.";
        }

        private void DesFldr_txtbx_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void button3_Click(object sender, RoutedEventArgs e)
        {
            // Stored without the leading "#"; Window_Closing_1 adds it back before converting.
            _background = new System.Windows.Media.BrushConverter().ConvertToInvariantString(ColorPicker_ctrl.SelectedColor()).Replace("#", "");

            SettingsManager.SettingData backGround = new SettingsManager.SettingData { keyword = "background", value = _background };
            SettingsManager.SettingData Interval = new SettingsManager.SettingData { keyword = "interval", value = interval_sldr.Value.ToString() };
            SettingsManager.SettingData Location = new SettingsManager.SettingData { keyword = "location", value = Location_txtbx.Text };
            SettingsManager.SettingData locationCode = new SettingsManager.SettingData { keyword = "locationCode", value = this.locationCode };
            SettingsManager.SettingData degreeType = new SettingsManager.SettingData { keyword = "degreeType", value = Celsuis_rdbtn.IsChecked == true ? "c" : "f" };
            SettingsManager.SettingData windType = new SettingsManager.SettingData { keyword = "windType", value = mph_rdbtn.IsChecked == true ? "mph" : ms_rdbtn.IsChecked == true ? "ms" : "kmh" };

            List<SettingsManager.SettingData> list = new List<SettingsManager.SettingData>();
            list.Add(backGround);
            list.Add(Interval);
            list.Add(Location);
            list.Add(locationCode);
            list.Add(degreeType);
            list.Add(windType);

            _settingsManager.SaveSettings(list);

            ((MainControl)_settingsManager.mainControl).Refresh();
            Close();
        }


        public void RefreshMainColor(object sender, RoutedEventArgs e)
        {
            ColorAnimation Anim = new ColorAnimation();
            Anim.Duration = new Duration(TimeSpan.FromSeconds(0.5));
            Anim.To = (Color)System.Windows.Media.ColorConverter.ConvertFromString(new System.Windows.Media.BrushConverter().ConvertToInvariantString(ColorPicker_ctrl.SelectedColor()));
            ((MainControl)_settingsManager.mainControl).container_grd.Background.BeginAnimation(SolidColorBrush.ColorProperty, Anim);
        }

        string _background;

        public void LoadSettings()
        {
            // An empty stored colour falls back to the tile's current background, keeping
            // _background non-empty for the closing handler.
            string backGround = _settingsManager.GetSetting("background");
            if (!string.IsNullOrEmpty(backGround))
            {
                _background = backGround;
            }
            else
            {
                _background = new System.Windows.Media.BrushConverter().ConvertToInvariantString(((MainControl)_settingsManager.mainControl).container_grd.Background).Replace("#", "");
            }

            ColorPicker_ctrl.DoSelectColor(_background);
            // The handler is attached after DoSelectColor, so the initial selection is set before
            // RefreshMainColor is hooked up.
            ColorPicker_ctrl.SelectionChanged(new RoutedEventHandler(RefreshMainColor));

            string Location = _settingsManager.GetSetting("location");
            string Interval = _settingsManager.GetSetting("interval");
            string locationCode = _settingsManager.GetSetting("locationCode");
            string degreeType = _settingsManager.GetSetting("degreeType");
            string windType = _settingsManager.GetSetting("windType");

            if (!string.IsNullOrEmpty(Location))
            {
                Location_txtbx.Text = Location;
            }
            // A missing or unparsable interval falls back to 10 minutes, matching the label's
            // default text.
            if (!string.IsNullOrEmpty(Interval))
            {
                try
                {
                    interval_sldr.Value = Convert.ToDouble(Interval);
                }
                catch
                {
                    interval_sldr.Value = 10;
                }
            }
            else
            {
                interval_sldr.Value = 10;
            }
            if (!string.IsNullOrEmpty(locationCode))
            {
                this.locationCode = locationCode;
            }
            // Anything other than "f" is treated as Celsius.
            if (!string.IsNullOrEmpty(degreeType) && degreeType == "f")
            {
                Fahrenheit_rdbtn.IsChecked = true;
            }
            else
            {
                Celsuis_rdbtn.IsChecked = true;
            }
            // Anything other than "mph" or "ms", including an empty value, selects km/h.
            if (!string.IsNullOrEmpty(windType) && windType == "mph")
            {
                mph_rdbtn.IsChecked = true;
            }
            else if (!string.IsNullOrEmpty(windType) && windType == "ms")
            {
                ms_rdbtn.IsChecked = true;
            }
            else
            {
                kmh_rdbtn.IsChecked = true;
            }
        }

        /// <summary>
        /// Holds one search result; the *Text properties are what the list template binds to.
        /// </summary>
        public class LocationData
        {
            public string City;
            public string Code;
            public string Country;
            public double Lat;
            public double Lon;
            [System.Xml.Serialization.XmlIgnore]
            public int Skycode;
            [System.Xml.Serialization.XmlIgnore]
            public int Temperature;

            private string cityText;

            [System.Xml.Serialization.XmlIgnore]
            public string CityText
            {
              get { return cityText; }
              set { cityText = value; }
            }
            private string codeText;

            [System.Xml.Serialization.XmlIgnore]
            public string CodeText
            {
              get { return codeText; }
              set { codeText = value; }
            }
            private string countryText;

            [System.Xml.Serialization.XmlIgnore]
            public string CountryText
            {
              get { return countryText; }
              set { countryText = value; }
            }
            private BitmapImage icon;
            [System.Xml.Serialization.XmlIgnore]
            public BitmapImage Icon
            {
              get { return icon; }
              set { icon = value; }
            }
            private string temperatur;
            [System.Xml.Serialization.XmlIgnore]
            public string TemperatureText
            {
              get { return temperatur; }
              set { temperatur = value; }
            }
        }
        DispatcherTimer searchDelayTimer;
        string locationCode = "";

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            // ID is set before LoadSettings, which reads through _settingsManager.
            _settingsManager.ID = this;
            LoadSettings();
            // The timer is created only after settings are loaded, so the TextChanged fired by
            // filling Location_txtbx finds it null and starts no search.
            searchDelayTimer = new DispatcherTimer();
            searchDelayTimer.Interval = TimeSpan.FromMilliseconds(1500);
            searchDelayTimer.Tick += new EventHandler(SearchDelayTimerTick);

        }

        /// <summary>
        /// Return restarts the same 1500 ms delay used for typing; it does not search at once.
        /// </summary>
        private void Location_txtbx_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && !string.IsNullOrEmpty(Location_txtbx.Text) && Location_txtbx.Text.Length > 2)
            {
                SearchPopup.Visibility = Visibility.Visible;
                // Stop followed by Start restarts the delay, so a search runs only after 1500 ms
                // without another trigger.
                searchDelayTimer.Stop();
                searchDelayTimer.Start();
                SearchResultBox.Items.Clear();
                LoaderProgress_txtblck.Visibility = Visibility.Visible;
            }

        }

        List<LocationData> locations = new List<LocationData>();
        /// <summary>
        /// Runs on the UI thread; the query is copied here because the worker thread must not read
        /// the text box.
        /// </summary>
        void SearchDelayTimerTick(object sender, EventArgs e)
        {
            searchDelayTimer.Stop();
            string query = Location_txtbx.Text;
            ThreadStart ts = delegate
            {
                GetLocations(query);
            };
            var thread = new Thread(ts);
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Runs on a worker thread, so every control access goes through Dispatcher.Invoke.
        /// </summary>
        void GetLocations(string query)
       {
           locations.Clear();
           string searchUrl = "http://weather.msn.com/find.aspx?weasearchstr=";
           var xmlResult = new XDocument();
           try
           {
               // An empty or unparsable reply leaves an empty document, which yields no results
               // and hides the popup.
               xmlResult = XDocument.Parse(GeneralHelper.GetXml(searchUrl + query));
           }
           catch { }
           var locationIds = xmlResult.Descendants("weather")
                                 .Select(x => new { locationCode = x.Attribute("weatherlocationcode").Value, locationName = x.Attribute("weatherlocationname").Value });
           foreach (var id in locationIds)
                   locations.Add(new LocationData { City = id.locationName, Code = id.locationCode });

           if (locations != null && locations.Count > 0)
           {
               foreach (var location in locations)
               {
                   // CityText and CodeText are filled on the UI thread just before the item is
                   // added to the bound list.
                   SearchResultBox.Dispatcher.Invoke(new Action(() =>
                       {
                           location.CityText = location.City;
                           location.CodeText = location.Code;
                           location.CountryText = location.Country;
                           SearchResultBox.Items.Add(location);
                       }));
               }
           }
           else
           {
               SearchPopup.Dispatcher.Invoke(new Action(() =>
               {
                   SearchPopup.Visibility = Visibility.Hidden;
               }));
               searchDelayTimer.Stop();
           }
           LoaderProgress_txtblck.Dispatcher.Invoke(new Action(() =>
           {
               LoaderProgress_txtblck.Visibility = Visibility.Hidden;
           }));
       }

        private void ItemMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Location_txtbx.Text = ((TextBlock)sender).Text;
            // The Tag holds the code bound from CodeText; it is saved as locationCode when OK is
            // pressed.
            locationCode = ((TextBlock)sender).Tag.ToString();
            searchDelayTimer.Stop();
            SearchPopup.Visibility = Visibility.Hidden;
        }

        private void Location_txtbx_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (searchDelayTimer != null)
            {
                // Queries of three characters or more start the delayed search; shorter text hides
                // the popup and cancels any pending search.
                if (!string.IsNullOrEmpty(Location_txtbx.Text) && Location_txtbx.Text.Length > 2)
                {
                    SearchPopup.Visibility = Visibility.Visible;
                    searchDelayTimer.Stop();
                    searchDelayTimer.Start();
                    SearchResultBox.Items.Clear();
                    LoaderProgress_txtblck.Visibility = Visibility.Visible;
                }
                else
                {
                    SearchPopup.Visibility = Visibility.Hidden;
                    SearchResultBox.Items.Clear();
                    LoaderProgress_txtblck.Visibility = Visibility.Hidden;
                    searchDelayTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Restores the tile to the stored colour, undoing any preview animation; after OK this is
        /// the colour just saved.
        /// </summary>
        private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
            ((MainControl)_settingsManager.mainControl).container_grd.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromInvariantString("#" + _background);

            }
            catch { }
        }
    }
}
