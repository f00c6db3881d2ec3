/*
 * Edits the alarm's settings: background color, status, alarm time, 12- or 24-hour format, AM/PM,
 * comment and ring sound. On load, LoadSettings reads each value from a SettingsManager, fills the
 * controls and converts the stored hour into the chosen format. It also hooks the color picker to
 * a live preview of the background. The hour and minute buttons step once on press and then repeat
 * every 50 ms after a 700 ms hold. Save writes every value back, refreshes the main control and
 * closes. Closing by any route resets the main background to _background, which undoes an unsaved
 * preview.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using MetroSidebarTile;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;


namespace Alarm
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        public MainControl mc;
        private SettingsManager _settingsManager = new SettingsManager();
        public MainControl _sender;
        /// <summary>
        /// Name of the hour or minute button being held; timer_Tick replays it for as long as the
        /// press lasts.
        /// </summary>
        private string _Sender;
        /// <summary>
        /// Stored status value, read in LoadSettings and written back unchanged on save.
        /// </summary>
        private string _Status;
        /// <summary>
        /// Color as hex digits without the leading #. Window_Closing_1 reapplies it, so it holds
        /// the saved color after Save and the loaded color otherwise.
        /// </summary>
        private string _background;
        /// <summary>
        /// Together with the timer, gives press-and-hold repeat: the stopwatch measures how long a
        /// button has been held and the timer polls it.
        /// </summary>
        private Stopwatch stopwatch = new Stopwatch();
        private DispatcherTimer timer = new DispatcherTimer();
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
            // _background is updated before closing because Window_Closing_1 reapplies it; this
            // way the picked color survives the close instead of being reverted.
            _background = new BrushConverter().ConvertToInvariantString(ColorPicker_ctrl.SelectedColor()).Replace("#", "");
            var setting = new SettingsManager.SettingData
            {
                keyword = "background",
                value = _background
            };

            var stats = new SettingsManager.SettingData
            {
                keyword = "status",
                value = _Status
            };

            var rf = new SettingsManager.SettingData
            {
                keyword = "file",
                value = RingFile_txtbx.Text
            };
                  
            // Converts the shown hour to the stored one. In 12-hour mode, PM adds 12 except at 12
            // (3 PM stores 15, 12 PM stores 12), and 12 AM stores 24, which LoadSettings later
            // shows as 12 again. In 24-hour mode the hour is stored as typed, and ampm is am for
            // hours up to 12.
            var h = HourContol_txtblck.Text;
            string timeFormat;
            string ampm;
            if (Format12_rdbtn.IsChecked == true)
            {
                timeFormat = "12";
                if (AM_rdbtn.IsChecked == true)
                {
                    ampm = "am";
                    if (Convert.ToInt32(HourContol_txtblck.Text) == 12)
                        h = (Convert.ToInt32(HourContol_txtblck.Text) + 12). ToString("00");
                }
                else
                {
                    ampm = "pm";
                    if (Convert.ToInt32(HourContol_txtblck.Text) != 12)
                        h = (Convert.ToInt32(HourContol_txtblck.Text) + 12).ToString("00");
                    if (Convert.ToInt32(HourContol_txtblck.Text) == 12)
                        h = "12";
                }
            }
            else
            {
                timeFormat = "24";
                if (Convert.ToInt32(HourContol_txtblck.Text) <= 12)
                    ampm = "am";
                else
                    ampm = "pm";
            }

            var nftrmt = new SettingsManager.SettingData
            {
                keyword = "timeFormat",
                value = timeFormat
            };

            var tim = new SettingsManager.SettingData
            {
                keyword = "time",
                value = h + ":" + MinuteContol_txtblck.Text
            };

            var apm = new SettingsManager.SettingData
            {
                keyword = "ampm",
                value = ampm
            };


            var cmm = new SettingsManager.SettingData
            {
                keyword = "comment",
                value = Comment_txtbx.Text
            };

            String isDefaultTone;
            if (isDefault_ckbx.IsChecked == true)
            {
                isDefaultTone = "1";
            }
            else
            {
                isDefaultTone = "0";
            }
            var isd = new SettingsManager.SettingData
            {
                keyword = "isDefaultTone",
                value = isDefaultTone
            };

              
                
            // All eight values go to SaveSettings in one call, and then the main control is
            // refreshed so it shows them before the window closes.
            var settings = new List<SettingsManager.SettingData>();
            settings.Add(setting);
            settings.Add(stats);
            settings.Add(tim);
            settings.Add(nftrmt);
            settings.Add(apm);
            settings.Add(cmm);
            settings.Add(isd);
            settings.Add(rf);
            _settingsManager.SaveSettings(settings);
            ((MainControl)_settingsManager.mainControl).Refresh();
            Close();
            return;
        }


        /// <summary>
        /// Live preview: animates the main grid's background brush to the picked color over half a
        /// second. Window_Closing_1 undoes this unless Save ran.
        /// </summary>
        public void RefreshMainColor(object sender, RoutedEventArgs e)
        {
            ColorAnimation ca = new ColorAnimation();
            ca.Duration = TimeSpan.FromSeconds(0.5);
            ca.To = (Color)ColorConverter.ConvertFromString(new BrushConverter().ConvertToInvariantString(ColorPicker_ctrl.SelectedColor()));
            ((MainControl)_settingsManager.mainControl).container_grd.Background.BeginAnimation(SolidColorBrush.ColorProperty, ca);
            return;
        }

        /// <summary>
        /// Current display format, 12 or 24. HUp wraps against it, so it must match the checked
        /// format button.
        /// </summary>
        int _timeFormat = 24;

        public void LoadSettings()
        {
            // With no stored background, the main grid's current color is used, so the picker
            // starts on the color already shown.
            var back = _settingsManager.GetSetting("background");
            if (!string.IsNullOrEmpty(back))
            {
                _background = back;
            }
            else
            {
                _background = new BrushConverter().ConvertToInvariantString(((MainControl)_settingsManager.mainControl).container_grd.Background).Replace("#", "");
            }
            ColorPicker_ctrl.DoSelectColor(_background);
            // From here on, every change in the picker is previewed on the main grid through
            // RefreshMainColor.
            ColorPicker_ctrl.SelectionChanged(RefreshMainColor);
            var stat = _settingsManager.GetSetting("status");
            var tim = _settingsManager.GetSetting("time");
            var ntfrmt = _settingsManager.GetSetting("timeFormat");
            var ampm = _settingsManager.GetSetting("ampm");
            var cmnt = _settingsManager.GetSetting("comment");
            var rngf = _settingsManager.GetSetting("file");
            var dflt = _settingsManager.GetSetting("isDefaultTone");

            
            if (!string.IsNullOrEmpty(stat))
            {
                _Status = stat;
            }
            if (!string.IsNullOrEmpty(rngf))
            {
                RingFile_txtbx.Text = rngf;
            }
            // Any stored format other than "12", including no value, selects 24-hour mode and
            // disables the AM/PM panel.
            if (!string.IsNullOrEmpty(ntfrmt) && ntfrmt == "12")
            {
                Format12_rdbtn.IsChecked = true;
                _timeFormat = 12;
            }
            else
            {
                Format24_rdbtn.IsChecked = true;
                Format_stkpnl.IsEnabled = false;
                _timeFormat = 24;
            }
            String h = "";
            // Time is stored as hour:minutes and split at the first colon, so "15:30" gives hour
            // 15 and minutes 30. A value with no colon makes Substring throw; Window_Loaded_1
            // swallows the exception, and the later controls stay unset.
            if (!string.IsNullOrEmpty(tim))
            {
                h = tim.Substring(0, tim.IndexOf(":"));
                   MinuteContol_txtblck.Text = tim.Substring(tim.IndexOf(":") + 1, tim.Length - tim.IndexOf(":") - 1 );
            }
            else
            {
                h = "00";
                MinuteContol_txtblck.Text = "00";
            }
            HourContol_txtblck.Text = h;
            // In 12-hour mode, a stored hour above 12 drops by 12 and 0 shows as 12; for example,
            // 15 shows as 03 and 24 shows as 12.
            if (Convert.ToInt32(h) > 12 && Convert.ToInt32(h) != 0 && _timeFormat == 12)
            {
                HourContol_txtblck.Text = (Convert.ToInt32(h) - 12).ToString("00");
            }
            if (Convert.ToInt32(h) == 0 && _timeFormat != 24)
            {
                HourContol_txtblck.Text = "12";
            }
            // Only a stored "am" checks AM; anything else, including no value, checks PM.
            if (!string.IsNullOrEmpty(ampm) && ampm == "am")
            {
                AM_rdbtn.IsChecked = true;
            }
            else
            {
                PM_rdbtn.IsChecked = true;
            }
            if (!string.IsNullOrEmpty(cmnt))
            {
                Comment_txtbx.Text = cmnt;
            }
            // A missing value counts as the default tone, the same as "1", and disables the ring
            // file controls.
            if (!string.IsNullOrEmpty(dflt) && dflt == "1")
            {
                Ring_grd.IsEnabled = false;
                isDefault_ckbx.IsChecked = true;
            }
            else if (!string.IsNullOrEmpty(dflt) && dflt != "1")
            {
                Ring_grd.IsEnabled = true;
                isDefault_ckbx.IsChecked = false;
            }
            else
            {
                Ring_grd.IsEnabled = false;
                isDefault_ckbx.IsChecked = true;
            }
            
            
        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            // Hands this window to the settings manager before any setting is read.
            _settingsManager.ID = this;
            try
            {
                LoadSettings();
            }
            catch { }
            // The tick handler is attached here, but the timer starts only when an hour or minute
            // button is pressed.
            timer.Interval = TimeSpan.FromMilliseconds(50);
            timer.Tick += timer_Tick;
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Once the button has been held for 700 ms, the value steps again on every 50 ms tick.
            if (stopwatch.ElapsedMilliseconds >= 700) Regler(_Sender);
        }

        private void btn_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // The button's Name selects the action in Regler, so the value steps once immediately,
            // and the timer then replays the same name.
            _Sender = (sender as Button).Name;
            Regler(_Sender);
            stopwatch.Start();
            timer.Start();
        }

        private void btn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Reset stops and zeroes the stopwatch, so the next press waits the full 700 ms again.
            stopwatch.Reset();
            timer.Stop();
        }

        public void HUp()
        {
            // Wraps upward against _timeFormat. In 12-hour mode, 11 goes to 12 and 12 goes to 01.
            // In 24-hour mode, 23 gives 24, which is shown as 00.
            int h = Convert.ToInt32(HourContol_txtblck.Text);
            if (h >= _timeFormat)
            {
                HourContol_txtblck.Text = "01";
                return;
            }
            int hh = Convert.ToInt32(HourContol_txtblck.Text) + 1;
            if (hh != 24 )
            {
                HourContol_txtblck.Text = hh.ToString("00");
                return;
            }
                HourContol_txtblck.Text = "00";
                return;
        }

        public void HDown()
        {
            // Wraps downward: in 24-hour mode 00 goes to 23, and in 12-hour mode 01 goes to 12,
            // since 0 is not a 12-hour value.
            int h = Convert.ToInt32(HourContol_txtblck.Text);
            int hh = Convert.ToInt32(HourContol_txtblck.Text) -  1;
            if (_timeFormat == 24)
            {
                if (hh >= 0)
                {
                    HourContol_txtblck.Text = hh.ToString("00");
                    return;
                }
                HourContol_txtblck.Text = "23";
                return;
                
            }
            else
            {
                if (hh > 0)
                {
                    HourContol_txtblck.Text = hh.ToString("00");
                    return;
                }
                HourContol_txtblck.Text = "12";
                return;
            }
        
        }
        

        public void MUp()
        {
            // Minutes wrap between 00 and 59 in both directions and are always shown as two
            // digits.
            int m = Convert.ToInt32(MinuteContol_txtblck.Text);
            if (m < 59)
            {
                int mm = Convert.ToInt32(MinuteContol_txtblck.Text) + 1;
                MinuteContol_txtblck.Text = mm.ToString("00");
                return;
            }
            m = 00;
            MinuteContol_txtblck.Text = m.ToString("00");
            return;
        }

        public void MDown()
        {
            int m = Convert.ToInt32(MinuteContol_txtblck.Text);
            if (m > 0)
            {
                int mm = Convert.ToInt32(MinuteContol_txtblck.Text) - 1;
                MinuteContol_txtblck.Text = mm.ToString("00");
                return;
            }
            m = 59;
            MinuteContol_txtblck.Text = m.ToString("00");
            return;
        }

        /// <summary>
        /// Dispatches on the button names declared in the XAML; an unknown name does nothing.
        /// </summary>
        public void Regler(string sender)
        {
            if (sender == "HUp_btn")
            {
                HUp();
                return;
            }
            if (sender == "HDown_btn")
            {
                HDown();
                return;
            }
            if ( sender == "MUp_btn")
            {
                MUp();
                return;
            }
            if (sender == "MDown_btn")
            {
                MDown();
                return;
            }
        }

        private void AM_rdbtn_Click(object sender, RoutedEventArgs e)
        {
        }

        private void PM_rdbtn_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Converts the shown 12-hour time to 24-hour: 12 AM becomes 00, a PM hour other than 12
        /// gains 12 (03 PM becomes 15), and 12 PM stays 12.
        /// </summary>
        private void Format24_rdbtn_Click(object sender, RoutedEventArgs e)
        {
            if (Format24_rdbtn.IsChecked == true)
            {
                Format_stkpnl.IsEnabled = false;
                _timeFormat = 24;

                if (Convert.ToInt32(HourContol_txtblck.Text) == 12 && AM_rdbtn.IsChecked == true)
                {
                    HourContol_txtblck.Text = "00";
                }
                if (PM_rdbtn.IsChecked == true && Convert.ToInt32(HourContol_txtblck.Text) != 12)
                {
                    HourContol_txtblck.Text = (Convert.ToInt32(HourContol_txtblck.Text) + 12).ToString("00");
                }
 
                if (PM_rdbtn.IsChecked == true && Convert.ToInt32(HourContol_txtblck.Text) == 12)
                    HourContol_txtblck.Text = "12";
            }
        }

        /// <summary>
        /// Converts the shown 24-hour value to 12-hour and sets AM/PM. Hours below 12 are AM, hours
        /// above 12 become PM minus 12 (15 becomes 03 PM), 12 is PM, and 00 is AM shown as 12. The
        /// checks run in order on the updated text, so 15 becomes 03 once and is not matched again.
        /// </summary>
        private void Format12_rdbtn_Click(object sender, RoutedEventArgs e)
        {
            if (Format12_rdbtn.IsChecked == true)
            {
                Format_stkpnl.IsEnabled = true;
                _timeFormat = 12;
                if (Convert.ToInt32(HourContol_txtblck.Text) < 12)
                {
                    AM_rdbtn.IsChecked = true;
                }
                if ((Convert.ToInt32(HourContol_txtblck.Text) > 12 & (Convert.ToInt32(HourContol_txtblck.Text) != 0)))
                {
                    PM_rdbtn.IsChecked = true;
                    HourContol_txtblck.Text = (Convert.ToInt32(HourContol_txtblck.Text) - 12).ToString("00");
                }
                if (Convert.ToInt32(HourContol_txtblck.Text) == 12)
                {
                    PM_rdbtn.IsChecked = true;
                }
                if (Convert.ToInt32(HourContol_txtblck.Text) == 0)
                {
                    AM_rdbtn.IsChecked = true;
                    HourContol_txtblck.Text = "12";
                }
                
            }

        }

        private void button4_Click(object sender, RoutedEventArgs e)
        {
            // Puts the chosen .wav or .mp3 path into the ring file box; the path is stored only
            // when Save is clicked.
            System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();

            openFileDialog1.Filter = "Audio files (wav)|*.wav;*.mp3";
            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                RingFile_txtbx.Text = openFileDialog1.FileName;
            }
        }

        private void isDefault_ckbx_Click(object sender, RoutedEventArgs e)
        {
            // The ring file controls can be used only while the default tone is not selected.
            if (isDefault_ckbx.IsChecked == true)
            {
                Ring_grd.IsEnabled = false;
            }
            else
            {
                Ring_grd.IsEnabled = true;
            }
        }

        private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Resets the main background to _background, which undoes an unsaved preview; a value
            // that does not convert is ignored.
            try
            {
            ((MainControl)_settingsManager.mainControl).container_grd.Background = (Brush)new BrushConverter().ConvertFromInvariantString("#" + _background);
            }
            catch { }
        }
    }
}
