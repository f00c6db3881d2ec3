using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using MetroSidebarTile;
using Weather;

namespace Pictures
{
    /// <summary>
    /// Interaction logic for MainControl.xaml
    /// </summary>
    public partial class MainControl : UserControl
    {
        private SettingsManager _settingsManager = new SettingsManager();
        private DispatcherTimer timer = new DispatcherTimer();
        private string _locationCode, _degreeType, _windType;

        public MainControl()
        {
            InitializeComponent();
            timer.Tick += TimerTick;
        }

        /// <summary>
        /// Applies the saved background and location, then fetches the weather now and every
        /// interval. Without a location code nothing is fetched.
        /// </summary>
        public void Load()
        {
            try
            {
                string color = _settingsManager.GetSetting("background");
                container_grd.Background = (Brush)new BrushConverter().ConvertFromInvariantString("#" + color);
            }
            catch { }

            Location_txtbk.Text = _settingsManager.GetSetting("location");
            _locationCode = _settingsManager.GetSetting("locationCode");
            _degreeType = _settingsManager.GetSetting("degreeType") == "f" ? "F" : "C";
            _windType = _settingsManager.GetSetting("windType");

            // A missing or unreadable interval falls back to 10 minutes, as in the settings window.
            double minutes = 10;
            string interval = _settingsManager.GetSetting("interval");
            if (!string.IsNullOrEmpty(interval))
            {
                try
                {
                    minutes = Convert.ToDouble(interval);
                }
                catch { }
            }

            timer.Stop();
            timer.Interval = TimeSpan.FromMinutes(minutes);
            if (!string.IsNullOrEmpty(_locationCode))
            {
                GetWeather();
                timer.Start();
            }
        }

        private void TimerTick(object sender, EventArgs e)
        {
            GetWeather();
        }

        /// <summary>
        /// Downloads and reads the current weather on a background thread and shows it through the
        /// Dispatcher; a failed download or an unreadable reply leaves the tile as it is.
        /// </summary>
        private void GetWeather()
        {
            string url = "http://weather.msn.com/data.aspx?wealocations=" + _locationCode + "&weadegreetype=" + _degreeType;
            string degreeType = _degreeType;
            string windType = _windType;
            new Thread(() =>
            {
                try
                {
                    XElement current = XDocument.Parse(GeneralHelper.GetXml(url)).Descendants("weather").First().Element("current");
                    string temperature = current.Attribute("temperature").Value + "°" + degreeType;
                    string sky = current.Attribute("skytext").Value;
                    string wind = ConvertWind(current.Attribute("windspeed").Value, windType);
                    Dispatcher.Invoke(new Action(() =>
                    {
                        Temperature_txtbk.Text = temperature;
                        Sky_txtbk.Text = sky;
                        Wind_txtbk.Text = wind;
                    }));
                }
                catch { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Converts the service's wind speed, such as "11 km/h" or "7 mph", to the saved unit:
        /// "mph", "ms" (m/s) or else km/h.
        /// </summary>
        private static string ConvertWind(string windspeed, string windType)
        {
            string[] parts = windspeed.Split(' ');
            double kmh = Convert.ToDouble(parts[0], CultureInfo.InvariantCulture);
            if (parts[1] == "mph")
                kmh *= 1.609344;

            if (windType == "mph")
                return Math.Round(kmh / 1.609344) + " mph";
            if (windType == "ms")
                return Math.Round(kmh / 3.6, 1) + " m/s";
            return Math.Round(kmh) + " km/h";
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _settingsManager.ID = this;
            Load();
        }

        public void Refresh()
        {
            Load();
        }

        private void me_Unloaded(object sender, RoutedEventArgs e)
        {
            timer.Stop();
        }
    }
}
