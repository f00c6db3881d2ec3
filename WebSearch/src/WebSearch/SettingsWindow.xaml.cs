/*
 * Lets the user pick a custom background image and choose whether to use it, storing both through
 * SettingsManager under the keys file and isCustome. When the window loads, its controls are
 * filled from the stored values. Saving writes both keys, asks the main control to reload its
 * background and closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.IO;
using System.Collections.Generic;
using MetroSidebarTile;
using System.Windows.Media.Animation;

namespace WebSearch
 {
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
     public partial class SettingsWindow : Window
     {
         SettingsManager _settingsManager = new SettingsManager();

         public SettingsWindow()
         {
             InitializeComponent();
         }

         private void button2_Click(object sender, RoutedEventArgs e)
         {            
             this.Close();
         }

         /// <summary>
         /// The path is stored as typed, even when empty or nonexistent, and the checkbox becomes
         /// "1" or "0". MainControl.Load treats an empty path as online mode whatever the flag
         /// says.
         /// </summary>
         private void button3_Click(object sender, RoutedEventArgs e)
         {
             SettingsManager.SettingData file = new SettingsManager.SettingData() { keyword = "file", value = bkgFile_txtbx.Text };
             string value;
             if (isCustome_ckbx.IsChecked == true)
             {
                 value = "1";
             }
             else
             {
                 value = "0";
             }
             SettingsManager.SettingData iscustome = new SettingsManager.SettingData() { keyword = "isCustome", value = value };
             List<SettingsManager.SettingData> settings = new List<SettingsManager.SettingData>();
             settings.Add(iscustome);
             settings.Add(file);
             // Saving comes before Refresh so the main control reads the new values.
             _settingsManager.SaveSettings(settings);
             ((MainControl)_settingsManager.mainControl).Refresh();
             this.Close();
         }

         public void LoadSettings()
         {
             string file = _settingsManager.GetSetting("file");
             string iscustome = _settingsManager.GetSetting("isCustome");
                          
             if (!string.IsNullOrEmpty(file))
             {
                 bkgFile_txtbx.Text = file;
             }
             // Anything other than "1", including a missing value, shows the option unchecked with
             // the file controls disabled.
             if (!string.IsNullOrEmpty(iscustome) && iscustome == "1")
             {
                 bkg_grd.IsEnabled = true;
                 isCustome_ckbx.IsChecked = true;
             }
             else
             {
                 bkg_grd.IsEnabled = false;
                 isCustome_ckbx.IsChecked = false;
             }
         }

         /// <summary>
         /// Keeps the file controls enabled only while the custom option is checked.
         /// </summary>
         private void isCustome_ckbx_Click(object sender, RoutedEventArgs e)
         {
             if (isCustome_ckbx.IsChecked == true)
             {
                 bkg_grd.IsEnabled = true;
             }
             else
             {
                 bkg_grd.IsEnabled = false;
             }
         }

         private void Window_Loaded_1(object sender, RoutedEventArgs e)
         {
             _settingsManager.ID = this;
             LoadSettings();
         }

         /// <summary>
         /// The text box changes only for a path that exists; otherwise an error message is shown
         /// and the old path stays.
         /// </summary>
         private void button4_Click(object sender, RoutedEventArgs e)
         {
             var dlg = new System.Windows.Forms.OpenFileDialog();
             dlg.Multiselect = false;
             dlg.Filter = "Image files (*.bmp, *.jpg, *.jpeg, *.png, *.tiff)|*.bmp;*.jpg;*.jpeg;*.png;*.png;*.tiff|All files (*.*)|*.*";             
             if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
             {
                 if (File.Exists(dlg.FileName))
                 {
                     bkgFile_txtbx.Text = dlg.FileName;
                 }
                 else
                 {
                     MessageBox.Show("The file does not exist. Make sure that the correct path is given.", "Error");
                 }
             }
         }
         private void Window_Closing_1(object sender, CancelEventArgs e)
         {
         }
     }
 }
