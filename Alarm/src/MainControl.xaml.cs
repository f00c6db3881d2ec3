/*
 * Shows one stored alarm as a tile and rings it. Load reads eight string settings through
 * SettingsManager into private fields and the visible text. A one-second DispatcherTimer, started
 * when the control loads, compares the current hour and minute against them, and while they match
 * a MediaElement plays the chosen or default tone with a color animation. Clicking the tile
 * silences the alarm until the minute passes, and toggling the status check box writes all fields
 * back through SaveSettings. TimeDate.Time supplies the current hour and am/pm in the same 12- or
 * 24-hour form that Load uses for the alarm hour.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MetroSidebarTile;

namespace Alarm
{
    public partial class MainControl : UserControl
    {
        /// <summary>
        /// String copies of the stored settings, kept so SaveSettings can write every key back even
        /// when only one has changed.
        /// </summary>
        private string _color, _status, _time, _timeFormat, _ampm, _isDefaultTone, _tone, _comment;
        public SettingsWindow _settingsWindow = new SettingsWindow();
        private SettingsManager _settingsManager = new SettingsManager();
        DispatcherTimer AlarmTimer;
        /// <summary>
        /// Alarm time as compared on each tick; AlarmHours is already in 12-hour form when that
        /// format is chosen.
        /// </summary>
        int AlarmHours, AlarmMinutes;
        /// <summary>
        /// Set by a click on the tile to silence the current alarm minute, and cleared on the first
        /// tick outside it.
        /// </summary>
        bool _isAlarmStopped;

        public MainControl()
        {
            InitializeComponent();
            // Gives the settings window a reference back to this control.
            _settingsWindow._sender = this;
        }

        /// <summary>
        /// Reads every setting and applies it to the fields and the display. It can run again
        /// through Refresh, so each branch sets its field for both outcomes, except status, which
        /// is left unchanged when the stored value is empty.
        /// </summary>
        public void Load()
        {
            var status = _settingsManager.GetSetting("status");
            var time = _settingsManager.GetSetting("time");
            _time = time;
            var timeFormat = _settingsManager.GetSetting("timeFormat");
            var ampm = _settingsManager.GetSetting("ampm");
            var comment = _settingsManager.GetSetting("comment");
            var file = _settingsManager.GetSetting("file");
            var isDefaultTone = _settingsManager.GetSetting("isDefaultTone");
            
            try
            {
                var color = _settingsManager.GetSetting("background");
                _color = color;
                // The color is stored without a leading '#', so FF336699 becomes #FF336699; any
                // failure to read or convert leaves the current background in place.
                container_grd.Background = new BrushConverter().ConvertFromInvariantString("#" + color) as Brush;
            }
            catch { }

            // Anything other than am, including a missing value, is treated as pm.
            if (!string.IsNullOrEmpty(ampm) && ampm == "am")
            {
                _ampm = "am";
                AMPM_txtbk.Text = "AM";
            }
            else
            { 
                _ampm = "pm";
                AMPM_txtbk.Text = "PM";
            }
            
            // Only 12 selects the 12-hour form and shows the AM/PM label; anything else means
            // 24-hour.
            if (!string.IsNullOrEmpty(timeFormat) && timeFormat == "12")
            {
                _timeFormat = "12";
                AMPM_txtbk.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                _timeFormat = "24";
                AMPM_txtbk.Visibility = System.Windows.Visibility.Collapsed;
            }

            string hour = "";
            // The time must hold a colon: for 19:15 the hour text is 19 and AlarmMinutes is 15.
            // Without a colon IndexOf returns -1 and Substring throws.
            if (!string.IsNullOrEmpty(time))
            {
                hour = time.Substring(0, time.IndexOf(":"));
                AlarmMinutes = Convert.ToInt32(time.Substring(time.IndexOf(":") + 1, time.Length - time.IndexOf(":") - 1));
            }
            else
            {
                hour = "00";
                AlarmMinutes = 0;
            }

            AlarmHours = Convert.ToInt32(hour);            

            // In 12-hour mode the hour is folded to match TimeDate.Time.Hour: 19 becomes 7 and 0
            // becomes 12, so 00:30 displays as 12:30.
            if (Convert.ToInt32(hour) > 12 && _timeFormat == "12")
            {
                AlarmHours = Convert.ToInt32(hour) - 12;
            }

            if (Convert.ToInt32(hour) == 0 && _timeFormat != "24")
            {
                AlarmHours = 12;
            }

            // Each part is padded to two digits, so 7 and 5 show as 07:05.
            Time_txtbk.Text = AlarmHours.ToString("00") + ":" + AlarmMinutes.ToString("00");
            
            if (!string.IsNullOrEmpty(isDefaultTone) && isDefaultTone == "1")
            {
                _isDefaultTone = "1";
            }
            else
            {
                _isDefaultTone = "0";
            }
            
            // Without a stored file the default tone is used whatever the isDefaultTone setting
            // says, and _tone keeps its earlier value.
            if (!string.IsNullOrEmpty(file)) 
            {
                _tone = file;
            }
            else
            {
                _isDefaultTone = "1";
            }

            // An empty status leaves _status as it was, so on a first load it stays null and the
            // alarm cannot fire until the check box is clicked.
            if (!string.IsNullOrEmpty(status))
            {
                _status = status;
                if (status == "on")
                {
                    status_chkbx.IsChecked = true;
                    Status_txtbk.Text = "ON";
                }
                else
                {
                    status_chkbx.IsChecked = false;
                    Status_txtbk.Text = "OFF";
                }
            }

            if (!string.IsNullOrEmpty(comment))
            {
                _comment = comment;
                Comment_txtbk.Text = comment;
            }
            else
            {
                _comment = "";
                Comment_txtbk.Text = "";
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Assigned before Load so the settings manager already has this control when the
            // settings are first read.
            _settingsManager.ID = this;
            Load();
            try
            {
                // The icon is read from the settings path; a missing or unreadable file leaves the
                // image source unchanged.
                icon_img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(_settingsManager.Path + "icon.png", UriKind.Absolute));
            }
            catch {}

            // Checks once a second, so the alarm minute gets about sixty ticks.
            AlarmTimer = new DispatcherTimer();
            AlarmTimer.Interval = TimeSpan.FromSeconds(1);
            AlarmTimer.Tick += new EventHandler(AlarmTimerTick);
            AlarmTimer.Start();
        }

        /// <summary>
        /// Rereads all settings into the fields and the display without restarting the timer.
        /// </summary>
        public void Refresh()
        {
            Load();
        }

        private void status_chkbx_Click(object sender, RoutedEventArgs e)
        {
            if (status_chkbx.IsChecked == true)
            {
                Status_txtbk.Text = "ON";
                _status = "on";
            }
            else
            {
                Status_txtbk.Text = "OFF";
                _status = "off";
            }
            // Writes every setting back, not only the status, so the in-memory copies from Load
            // must be filled first.
            SaveSettings();
        }

        private void AlarmTimerTick(object sender, EventArgs e)
        { 
            // Fires on every one-second tick for the whole alarm minute, so playback and stop
            // logic below must tolerate repeated entry. In 12-hour mode am/pm must match too, so
            // a 7:15 pm alarm rings at 19:15 only.
            if (_status == "on" && TimeDate.Time.Hour(_timeFormat) == AlarmHours && DateTime.Now.Minute == AlarmMinutes
                && (_timeFormat != "12" || TimeDate.Time.TimeAP() == _ampm))
            {
                if (!_isAlarmStopped)
                {
                    // Starts playback and the animation on each tick in which the player reports
                    // no audio, which includes the first tick of the alarm minute.
                    if (!mediaPlayer.HasAudio)
                    {
                        try
                        {
                            container_grd.Cursor = Cursors.Hand;

                            ColorAnimator_ctrl.StartAnimation();

                            if (_isDefaultTone == "1")
                            {
                                mediaPlayer.Source = new System.Uri(_settingsManager.Path + "alarm.wma", UriKind.Absolute);
                            }
                            else
                            {
                                // A custom tone is the stored file path, which must form an
                                // absolute URI or the constructor throws.
                                mediaPlayer.Source = new System.Uri(_tone);
                            }
                            mediaPlayer.Play();
                        }
                        catch
                        {
                            mediaPlayer.Position = TimeSpan.FromMinutes(12);
                        }
                    }

                    // Restarts the tone from the beginning once its position has reached the
                    // media's natural duration (not known until the media has opened), looping it
                    // until the minute passes or the tile is clicked.
                    if (mediaPlayer.Position >= mediaPlayer.NaturalDuration)
                    {
                        mediaPlayer.Position = TimeSpan.Zero;
                        mediaPlayer.Play();
                    }
                }
                else
                {
                    // After a click, each remaining tick of the minute keeps the player stopped
                    // and its source cleared.
                    mediaPlayer.Position = TimeSpan.Zero;
                    mediaPlayer.Stop();
                    mediaPlayer.Source = null;
                }
            }
            else
            {
                // Outside the alarm minute every tick resets the tile and the player and clears
                // _isAlarmStopped, so the next match rings again.
                container_grd.Cursor = Cursors.Arrow;
                ColorAnimator_ctrl.StopAnimation();
                _isAlarmStopped = false;
                mediaPlayer.Position = TimeSpan.Zero;
                mediaPlayer.Stop();
                mediaPlayer.Source = null;
            }
        }

        /// <summary>
        /// Builds one keyword/value pair per field, using the same keys Load reads, and hands the
        /// full list to SettingsManager in a single call.
        /// </summary>
        private void SaveSettings()
        {
            var setting = new SettingsManager.SettingData();
            setting.keyword = "background";
            setting.value = _color;
            var setting1 = new SettingsManager.SettingData();
            setting1.keyword = "status";
            setting1.value = _status;
            var setting2 = new SettingsManager.SettingData();
            setting2.keyword = "time";
            setting2.value = _time;
            var setting3 = new SettingsManager.SettingData();
            setting3.keyword = "timeFormat";
            setting3.value = _timeFormat;
            var setting4 = new SettingsManager.SettingData();
            setting4.keyword = "ampm";
            setting4.value = _ampm;
            var setting5 = new SettingsManager.SettingData();
            setting5.keyword = "comment";
            setting5.value = _comment;
            var setting6 = new SettingsManager.SettingData();
            setting6.keyword = "isDefaultTone";
            setting6.value = _isDefaultTone;
            var setting7 = new SettingsManager.SettingData();
            setting7.keyword = "file";
            setting7.value = _tone;
            var settings = new List<SettingsManager.SettingData>();
            settings.Add(setting);
            settings.Add(setting1);
            settings.Add(setting2);
            settings.Add(setting3);
            settings.Add(setting4);
            settings.Add(setting5);
            settings.Add(setting6);
            settings.Add(setting7);
            _settingsManager.SaveSettings(settings);
        }

        /// <summary>
        /// Clicking anywhere on the tile silences it; the flag keeps the next tick in the same
        /// minute from restarting playback.
        /// </summary>
        private void container_grd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            mediaPlayer.Stop();
            _isAlarmStopped = true;
            ColorAnimator_ctrl.StopAnimation();
            container_grd.Cursor = Cursors.Arrow;
        }

        private void me_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops the one-second timer so no ticks run after the control is unloaded.
            AlarmTimer.Stop();
            mediaPlayer.Stop();
            ColorAnimator_ctrl.StopAnimation();
        }
    }

    public class TimeDate
    {
        public class Time
        {
            /// <summary>
            /// Uses the 24-hour clock: hours 12 to 23 are pm, and 0 to 11 are am.
            /// </summary>
            public static string TimeAP()
            {
                if (DateTime.Now.Hour >= 12)
                {
                    return "pm";
                }
                else
                {
                    return "am";
                }
            }

            public static int Hour(string format)
            {
                DateTime Time = DateTime.Now;

                if (format == "12")
                {
                    // Converts to 12-hour form: 13 gives 1, 23 gives 11, 0 gives |0-12| = 12, and
                    // 12 stays 12.
                    if (Time.Hour > 12 || Time.Hour == 0)
                    {
                        return Math.Abs(Time.Hour - 12);
                    }
                    else
                    {
                        return Time.Hour;
                    }
                }
                else { return Time.Hour; }
            }
        }
    }
}
