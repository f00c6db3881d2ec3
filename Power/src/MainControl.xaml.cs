using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using MetroSidebarTile;

namespace Power
{
    public partial class MainControl : UserControl
    {
        [DllImport("user32.dll")]
        public static extern int ExitWindowsEx(int uFlags, int dwReason);

        public static string AppPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        SettingsManager _settingsManager = new SettingsManager();
        public SettingsWindow _settingsWindow = new SettingsWindow();
        XDocument doc = new XDocument();

        public MainControl()
        {
            InitializeComponent();
            _settingsWindow._sender = this;
        }

        public void Load()
        {
            try
            {
                string background = _settingsManager.GetSetting("background");
                container_grd.Background = (Brush)new BrushConverter().ConvertFromInvariantString("#" + background);

            }
            catch { }

            try
            {
                Shutdown_img.Source = new BitmapImage(new Uri(_settingsManager.Path + "shutdown.png", UriKind.Absolute));
                Restart_img.Source = new BitmapImage(new Uri(_settingsManager.Path + "restart.png", UriKind.Absolute));
                Standby_img.Source = new BitmapImage(new Uri(_settingsManager.Path + "standby.png", UriKind.Absolute));
                Logoff_img.Source = new BitmapImage(new Uri(_settingsManager.Path + "logoff.png", UriKind.Absolute));
            }
            catch { }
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

        private void Shutdown_btn_Click(Object sender, RoutedEventArgs e)
        {
            new Thread(() =>
            {
                try
                {
                    Process.Start("shutdown", "/s /t 0");
                    Process S1 = new Process();
                    S1.StartInfo.FileName = "shutdown";
                    S1.StartInfo.Arguments = "/s /t 0";
                    S1.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
                    S1.Start();
                }
                catch { }
            }) { IsBackground = true }.Start();
        }

        private void Standby_btn_Click(Object sender, RoutedEventArgs e)
        {
            new Thread(() =>
            {
                try
                {
                    System.Windows.Forms.Application.SetSuspendState(System.Windows.Forms.PowerState.Suspend, true, true);
                }
                catch { }
            }) { IsBackground = true }.Start();
        }

        private void Restart_btn_Click(Object sender, RoutedEventArgs e)
        {
            new Thread(() =>
            {
                try
                {
                    Process S1 = new Process();
                    S1.StartInfo.FileName = "shutdown";
                    S1.StartInfo.Arguments = "/r /t 0";
                    S1.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    S1.Start();
                } 
                catch { }

            }) { IsBackground = true }.Start();
        }

        private void Logoff_btn_Click(Object sender, RoutedEventArgs e)
        {
            new Thread(() =>
            {          
                try
                {
                    ExitWindowsEx(0, 0);
                }
                catch { }

            }) { IsBackground = true }.Start();
        }
    }
}
