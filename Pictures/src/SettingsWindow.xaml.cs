/*
 * Edits the slideshow settings: the picture folder, the switching interval and the subfolder flag.
 * When the window loads, LoadSettings fills the controls from stored values, using the same
 * defaults that MainControl.Load applies (the Pictures folder, 10 seconds, subfolders on). button3
 * saves all three as keyword and value pairs and asks the main control to Refresh so they take
 * effect at once, while button2 closes without saving.
 */
using System;
using System.Windows;

namespace Pictures
{
    /// <summary>
    ///     Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        private readonly MetroSidebarTile.SettingsManager _settingsManager = new MetroSidebarTile.SettingsManager();

        public MainControl mc;
        public MainControl _sender;


        public SettingsWindow()
        {
            InitializeComponent();
        }

        private void button4_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.ShowNewFolderButton = false;
            try
            {
                // Seeding the dialog with the current text is best effort; a value it rejects is
                // ignored.
                dlg.SelectedPath = DesFldr_txtbx.Text;
            }
            catch
            {
            }
            var result = dlg.ShowDialog();

            // Only an existing folder is written to the text box; otherwise an error is shown and
            // the box keeps its old text.
            if (result == System.Windows.Forms.DialogResult.OK)
                if (System.IO.Directory.Exists(dlg.SelectedPath))
                    DesFldr_txtbx.Text = dlg.SelectedPath;
                else
                    MessageBox.Show("The source folder does not exist. Make sure that the correct path is given.",
                        "Error");
        }

        private void interval_sldr_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var v = (int) interval_sldr.Value;

            // Integer division rounds down to whole minutes: 90 shows "1 Min.", and 59 shows "59
            // Sec.".
            if (v >= 60)
                interval_txtblck.Text = "Switching interval: " + v/60 + " Min.";
            else
                interval_txtblck.Text = "Switching interval: " + v + " Sec.";
        }

        private void DesFldr_txtbx_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void button3_Click(object sender, RoutedEventArgs e)
        {
            var path = new MetroSidebarTile.SettingsManager.SettingData
            {
                keyword = "path",
                value = DesFldr_txtbx.Text
            };
            // The slider value is stored as text and may include a fraction, which
            // MainControl.Load truncates to whole seconds.
            var interv = new MetroSidebarTile.SettingsManager.SettingData
            {
                keyword = "interval",
                value = interval_sldr.Value.ToString()
            };
            string subs;
            // "1" and "0" are the values that MainControl.Load and LoadSettings read back.
            if (SubFldr_ckbx.IsChecked == true)
                subs = "1";
            else
                subs = "0";
            var subF = new MetroSidebarTile.SettingsManager.SettingData
            {
                keyword = "subFolders",
                value = subs
            };
            var settings = new System.Collections.Generic.List<MetroSidebarTile.SettingsManager.SettingData>();
            settings.Add(path);
            settings.Add(interv);
            settings.Add(subF);
            // Saving comes before the refresh, since Refresh re-reads the settings through Load.
            _settingsManager.SaveSettings(settings);
            ((MainControl) _settingsManager.mainControl).Refresh();
            Close();
        }

        public void LoadSettings()
        {
            var path = _settingsManager.GetSetting("path");
            var interval = _settingsManager.GetSetting("interval");
            var subFolders = _settingsManager.GetSetting("subFolders");


            if (!string.IsNullOrEmpty(path))
                DesFldr_txtbx.Text = path;
            else
                DesFldr_txtbx.Text = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);

            if (!string.IsNullOrEmpty(interval))
                try
                {
                    // Stored text that cannot be parsed falls back to 10.
                    interval_sldr.Value = Convert.ToDouble(interval);
                }
                catch
                {
                    interval_sldr.Value = 10;
                }
            else
                interval_sldr.Value = 10;

            if (!string.IsNullOrEmpty(subFolders))
            {
                if (subFolders == "1")
                    SubFldr_ckbx.IsChecked = true;
                else
                    SubFldr_ckbx.IsChecked = false;
            }
            else
            {
                SubFldr_ckbx.IsChecked = true;
            }
        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            _settingsManager.ID = this;
            LoadSettings();
        }
    }
}
