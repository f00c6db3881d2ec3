/*
 * Runs a slideshow of the JPG and PNG pictures in a chosen folder. Load reads the settings and
 * scans the folder on a background thread, swaps the result into _picList and shows the first
 * picture in Pic2. A DispatcherTimer then calls SwitchPicture, which advances index, decodes the
 * next picture into Pic1 and starts the Anim storyboard, and AnimCompleted copies Pic1 into Pic2.
 * _picList and index are shared by the UI thread and worker threads, and Load and SwitchPicture
 * update them under _picList's lock. Refresh, called after settings are saved, clears the shown
 * picture and runs Load again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MetroSidebarTile;

namespace Pictures
{
    /// <summary>
    ///     Interaction logic for MainControl.xaml
    /// </summary>
    public partial class MainControl : UserControl
    {
        /// <summary>
        /// Paths to show in turn; Load and SwitchPicture touch it only inside lock(_picList), which
        /// also guards index there.
        /// </summary>
        private readonly List<string> _picList = new List<string>();

        private readonly DispatcherTimer timer = new DispatcherTimer();
        private readonly SettingsManager _settingsManager = new SettingsManager();
        public SettingsWindow _settingsWindow = new SettingsWindow();


        /// <summary>
        /// Configured switching period; TimerTick applies it after the short random first delay.
        /// </summary>
        private TimeSpan _timerInterval = new TimeSpan();
        private int index = 0;

        public MainControl()
        {
            InitializeComponent();
            _settingsWindow._sender = this;
        }

        /// <summary>
        /// Rebuilds the picture list on a background thread. Tick is unsubscribed before
        /// subscribing so repeated loads never attach the handler twice. The folder is scanned
        /// into a list of its own, which then replaces _picList under its lock.
        /// </summary>
        public void Load()
        {
            new Thread(() =>
            {
                var picList = new List<string>();
                timer.Tick -= TimerTick;
                timer.Tick += TimerTick;
                var i = _settingsManager.GetSetting("interval");

                if (!string.IsNullOrEmpty(i))
                    try
                    {
                        // The stored value may have a fraction, so it is parsed as a double and
                        // truncated, so 12.7 gives 12 seconds; text that cannot be parsed gives
                        // 10.
                        _timerInterval = TimeSpan.FromSeconds((int) Convert.ToDouble(i));
                    }
                    catch
                    {
                        _timerInterval = TimeSpan.FromSeconds(10);
                    }
                else
                    _timerInterval = TimeSpan.FromSeconds(10);


                // Next(1, 5) yields 1 to 4, so the first switch comes 1 to 4 seconds after
                // loading.
                timer.Interval = TimeSpan.FromSeconds(new Random().Next(1, 5));
                timer.Start();
                var path = _settingsManager.GetSetting("path");
                string dirPath;

                if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                    dirPath = path;
                else
                    dirPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);


                var subFolders = _settingsManager.GetSetting("subFolders");
                bool subs;
                // Only a stored "1" turns subfolder search on; any other stored value turns it
                // off, and no stored value at all means on.
                if (!string.IsNullOrEmpty(subFolders))
                {
                    if (subFolders == "1")
                        subs = true;
                    else
                        subs = false;
                }
                else
                {
                    subs = true;
                }
                // Matching is by name ending, case-insensitive, so "JPG" and "png" both count, as
                // does any name ending in those letters without a dot. A folder that cannot be
                // read, such as a subfolder without access, leaves the list empty.
                try
                {
                    if (subs)
                        foreach (
                            var file in
                                Directory.GetFiles(dirPath, "*.*", SearchOption.AllDirectories)
                                    .Where(
                                        x =>
                                            x.ToLower().EndsWith("jpg")
                                            || x.ToLower().EndsWith("png")))
                            picList.Add(file);
                    else
                        foreach (
                            var file in
                                Directory.GetFiles(dirPath, "*.*")
                                    .Where(
                                        x =>
                                            x.ToLower().EndsWith("jpg")
                                            || x.ToLower().EndsWith("png")))
                            picList.Add(file);
                }
                catch
                {
                }

                // The new list starts at its first picture.
                string first = null;
                lock (_picList)
                {
                    // Replacing the list and resetting index in one locked step keeps
                    // SwitchPicture from seeing a half-filled list.
                    _picList.Clear();
                    _picList.AddRange(picList);
                    index = 0;
                    if (_picList.Count > 0)
                        first = _picList[index];
                }

                if (first != null)
                    LoadPicture(first, Pic2);
            }) {IsBackground = true}.Start();
        }

        private void LoadPicture(string path, Image image)
        {
            try
            {
                // The Image belongs to the UI thread, so decoding runs there through Invoke, which
                // waits until the source is set; a failed decode sets null and blanks the image.
                image.Dispatcher.Invoke(new Action(() => { image.Source = LoadDecodedThumbnail(path, 264); }));
            }
            catch
            {
            }
        }

        void TimerTick(object sender, EventArgs e)
        {
            // True only on the first tick after Load, which ran at the random delay.
            if (timer.Interval != _timerInterval)
            {
                timer.Interval = _timerInterval;
            }
            SwitchPicture();
        }

        public void SwitchPicture()
        {
            lock (_picList)
            {
                // Wraps around: with 3 pictures, index 1 becomes 2 and 2 becomes 0; with none,
                // index stays 0 and the worker below returns early.
                if (index <= _picList.Count - 2)
                    index++;
                else
                    index = 0;
            }

            new Thread(() =>
            {
                string picture;
                lock (_picList)
                {
                    if (_picList.Count <= 0) return;
                    picture = _picList[index];
                }
                // The new picture goes into Pic1 while Pic2 still holds the previous one;
                // AnimCompleted later copies Pic1 into Pic2, ready for the next switch.
                LoadPicture(picture, Pic1);
                Dispatcher.Invoke(new Action(() => { ((Storyboard) Resources["Anim"]).Begin(); }));
            }) {IsBackground = true}.Start();
        }

        private void AnimCompleted(object sender, EventArgs e)
        {
            Pic2.Source = Pic1.Source;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _settingsManager.ID = this;
            Load();
        }


        public void Refresh()
        {
            // Load restarts the timer with a new random first delay.
            Pic2.Source = null;
            timer.Stop();
            index = 0;
            Load();
        }


        public static BitmapSource LoadDecodedThumbnail(string filename, int decodeSize)
        {
            // Decodes to decodeSize pixels wide with the height scaled to match, so large photos
            // are not kept at full size; OnLoad reads the file during EndInit, and Freeze makes
            // the bitmap read-only and usable from any thread. Any failure returns null.
            var bi = new BitmapImage();
            try
            {
                bi.BeginInit();
                bi.UriSource = new Uri(filename);
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.DecodePixelWidth = decodeSize;
                bi.EndInit();
                bi.Freeze();
                return bi;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            // Each click opens a fresh SettingsWindow, which loads the stored settings itself.
            var s = new SettingsWindow();
            s.mc = this;
            s.Show();
        }

        private void me_Unloaded(object sender, RoutedEventArgs e)
        {
            timer.Stop();
        }

        private void Grid_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            // Stopping and starting the timer makes the next automatic switch come a full interval
            // after the click.
            timer.Stop();
            SwitchPicture();
            timer.Start();
        }
    }
}
