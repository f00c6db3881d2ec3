/*
 * Settings dialog for a launcher tile: it picks the tile's background colour and edits a list of
 * launcher entries, each a label, icon and command. On load the window sets the settings manager's
 * ID to itself and restores the saved colour. It then hooks the colour picker to a live preview on
 * the main control and reads the entries from a per-ID data file into the list box, each
 * ListBoxItem holding its UnitClass in Tag. The text boxes write edits straight into the selected
 * entry, and OK saves the colour, rewrites the data file if it was read, and refreshes the main
 * control. Closing reapplies _background to the main control.
 */
namespace Launcher {
    public partial class SettingsWindow : System.Windows.Window {
        public MainControl _sender;
        /// <summary>
        /// Colour as a hex string without '#'; the closing handler adds '#' back before converting.
        /// </summary>
        private string _background;
        private MetroSidebarTile.SettingsManager _settingsManager = new MetroSidebarTile.SettingsManager();
        private System.Xml.Linq.XDocument doc = new System.Xml.Linq.XDocument();
        // Set once the data file has been read; until then OK leaves the file as it is.
        private bool _isLoaded;
        public SettingsWindow() {
            InitializeComponent();
        }
        private void button2_Click(object sender, System.Windows.RoutedEventArgs e) {
            Close();
        }
        private void button3_Click(object sender, System.Windows.RoutedEventArgs e) {
            // The picker's brush becomes its invariant hex string with '#' stripped, the same form
            // LoadSettings reads back from the saved setting.
            _background = new System.Windows.Media.BrushConverter().ConvertToInvariantString(ColorPicker_ctrl.SelectedColor()).Replace("#", "");
            MetroSidebarTile.SettingsManager.SettingData backgroundSetting = new MetroSidebarTile.SettingsManager.SettingData { keyword = "background", value = _background };
            System.Collections.Generic.List<MetroSidebarTile.SettingsManager.SettingData> settings = new System.Collections.Generic.List<MetroSidebarTile.SettingsManager.SettingData>();
            settings.Add(backgroundSetting);
            _settingsManager.SaveSettings(settings);
            if (_isLoaded)
                SaveUnits();
            ((MainControl)_settingsManager.mainControl).Refresh();
            // Close runs Window_Closing_1, which now applies the newly saved _background, so the
            // previewed colour is kept.
            Close();
        }
        public void RefreshMainColor(object sender, System.Windows.RoutedEventArgs e) {
            // Previews the picked colour on the main control over half a second without saving it;
            // the brush goes through its invariant string to get a Color. The grid's background
            // brush must not be frozen for BeginAnimation to work.
            System.Windows.Media.Animation.ColorAnimation animation = new System.Windows.Media.Animation.ColorAnimation {
                Duration = new System.Windows.Duration(System.TimeSpan.FromSeconds(0.5)),
                To = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(new System.Windows.Media.BrushConverter().ConvertToInvariantString(ColorPicker_ctrl.SelectedColor()))
            };
            ((MainControl)_settingsManager.mainControl).container_grd.Background.BeginAnimation(System.Windows.Media.SolidColorBrush.ColorProperty, animation);
            unit_grd.Background = ColorPicker_ctrl.SelectedColor();
        }
        public void LoadSettings() {
            // A saved value wins; otherwise the current grid background is captured, so
            // _background holds what closing should restore after a cancel.
            string savedBackground = _settingsManager.GetSetting("background");
            if (!string.IsNullOrEmpty(savedBackground)) {
                _background = savedBackground;
            } else {
                _background = new System.Windows.Media.BrushConverter().ConvertToInvariantString(((MainControl)_settingsManager.mainControl).container_grd.Background).Replace("#", "");
            }
            ColorPicker_ctrl.DoSelectColor(_background);
            // Hooked after DoSelectColor, so any selection event raised while the initial colour
            // is set does not reach RefreshMainColor.
            ColorPicker_ctrl.SelectionChanged(new System.Windows.RoutedEventHandler(RefreshMainColor));
            GetItems();
        }
        private void GetItems() {
            try {
                // This path must match the one in SaveUnits. A missing or unreadable file makes
                // GetXml return an empty string, Parse throws, and doc stays empty, so the list
                // stays empty and _isLoaded false.
                doc = System.Xml.Linq.XDocument.Parse(GeneralHelper.GetXml(_settingsManager.SettingsFolder + "launcher\\" + _settingsManager.ID + ".data"));
                _isLoaded = true;
            } catch {
            }
            // Each Item element needs label, icon and cmd attributes, the ones SaveUnits writes.
            var items = System.Linq.Enumerable.Select(doc.Descendants("Item"), x => new {
                label = x.Attribute("label").Value,
                icon = x.Attribute("icon").Value,
                cmd = x.Attribute("cmd").Value
            });
            foreach (var item in items) {
                UnitClass unit = new UnitClass();
                System.Windows.Controls.ListBoxItem listItem = new System.Windows.Controls.ListBoxItem();
                unit.label = item.label;
                unit.icon = item.icon;
                unit.cmd = item.cmd;
                listItem.Tag = unit;
                listItem.Content = item.label;
                // UnitItem does nothing; filling the text boxes happens in
                // Units_listbx_SelectionChanged.
                listItem.Selected += new System.Windows.RoutedEventHandler(UnitItem);
                Units_listbx.Items.Add(listItem);
            }
            // Selecting the first entry fires SelectionChanged, which fills the text boxes from
            // it.
            Units_listbx.SelectedIndex = 0;
        }
        private void Window_Loaded_1(object sender, System.Windows.RoutedEventArgs e) {
            // ID must be set before LoadSettings, because GetItems builds the data file path from
            // it and SaveUnits later writes to that same path.
            _settingsManager.ID = this;
            LoadSettings();
        }
        private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e) {
            // Runs on every close, OK or cancel. After a cancel _background still holds the loaded
            // value, so the preview is undone; if the conversion fails, the preview stays in
            // place.
            try {
                ((MainControl)_settingsManager.mainControl).container_grd.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromInvariantString("#" + _background);
            } catch {
            }
        }
        public void UnitItem(object sender, System.Windows.RoutedEventArgs e) {
        }
        private void Name_txtbx_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            // The preview label follows the text box even with nothing selected; the write-back
            // then throws on the null selection and the catch drops it.
            Label_txtblck.Text = Name_txtbx.Text;
            try {
                ((UnitClass)((System.Windows.Controls.ListBoxItem)Units_listbx.SelectedItem).Tag).label = Name_txtbx.Text;
                ((System.Windows.Controls.ListBoxItem)Units_listbx.SelectedItem).Content = Name_txtbx.Text;
            } catch {
            }
        }
        private void Icon_txtbx_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            try {
                // The extension is tested on a lower-case copy, so Icon.PNG counts as an image.
                // Images load as files from an absolute URI; anything else, such as an .exe, gets
                // its shell icon. Any failure shows icon.png from the settings manager's Path.
                string iconPath = Icon_txtbx.Text.ToLower();
                if (iconPath.EndsWith(".png") || iconPath.EndsWith(".bmp") || iconPath.EndsWith(".jpg") || iconPath.EndsWith(".jpeg") || iconPath.EndsWith(".tiff") || iconPath.EndsWith(".ico")) {
                    Icon_img.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(Icon_txtbx.Text, System.UriKind.Absolute));
                } else {
                    Icon_img.Source = IconExtractor.GetIcon(Icon_txtbx.Text);
                }
            } catch {
                Icon_img.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(_settingsManager.Path + "icon.png", System.UriKind.Absolute));
            }
            // The icon text is stored on the entry even when loading the image failed.
            try {
                ((UnitClass)((System.Windows.Controls.ListBoxItem)Units_listbx.SelectedItem).Tag).icon = Icon_txtbx.Text;
            } catch {
            }
        }
        private void Button_Click_1(object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Multiselect = false;
            // Picking a file fills all three boxes, and their TextChanged handlers copy the values
            // into the selected entry, replacing its label, command and icon.
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                if (System.IO.File.Exists(dialog.FileName)) {
                    Name_txtbx.Text = System.IO.Path.GetFileNameWithoutExtension(dialog.FileName);
                    Target_txtbx.Text = dialog.FileName;
                    Icon_txtbx.Text = dialog.FileName;
                } else {
                    System.Windows.MessageBox.Show("The file does not exist. Make sure that the correct path is given.", "Error");
                }
            }
        }
        private void Button_Click_2(object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Multiselect = false;
            dialog.Filter = "Image files (*.bmp, *.jpg, *.jpeg, *.png, *.ico, *.tiff)|*.bmp;*.jpg;*.jpeg;*.png;*.ico;*.png;*.tiff|All files (*.*)|*.*";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                if (System.IO.File.Exists(dialog.FileName)) {
                    Icon_txtbx.Text = dialog.FileName;
                } else {
                    System.Windows.MessageBox.Show("The file does not exist. Make sure that the correct path is given.", "Error");
                }
            }
        }
        public void SaveUnits() {
            // The whole document is written on one line, so GetXml finds the encoding on the first
            // line and rereads the file as UTF-8, which is what File.WriteAllText writes by
            // default.
            string xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?><Items>";
            foreach (System.Windows.Controls.ListBoxItem item in Units_listbx.Items) {
                UnitClass unit = (UnitClass)item.Tag;
                // Escape replaces quotes, ampersands and angle brackets, so labels and paths
                // containing them stay valid attribute values; entries are written in list order.
                string line = "<Item label=\"" + System.Security.SecurityElement.Escape(unit.label) + "\" icon=\"" + System.Security.SecurityElement.Escape(unit.icon) + "\" cmd=\"" + System.Security.SecurityElement.Escape(unit.cmd) + "\"/>";
                xml += line;
            }
            xml += "</Items>";
            System.IO.File.WriteAllText(_settingsManager.SettingsFolder + "launcher\\" + _settingsManager.ID + ".data", xml);
        }
        private void Target_txtbx_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            try {
                ((UnitClass)((System.Windows.Controls.ListBoxItem)Units_listbx.SelectedItem).Tag).cmd = Target_txtbx.Text;
            } catch {
            }
        }
        private void Units_listbx_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            try {
                unit_grd.Background = ColorPicker_ctrl.SelectedColor();
                // Setting the boxes fires their TextChanged handlers, which write the same values
                // back to this entry; with no selection the casts throw and the boxes keep their
                // old text.
                Name_txtbx.Text = ((UnitClass)((System.Windows.Controls.ListBoxItem)Units_listbx.SelectedItem).Tag).label;
                Target_txtbx.Text = ((UnitClass)((System.Windows.Controls.ListBoxItem)Units_listbx.SelectedItem).Tag).cmd;
                Icon_txtbx.Text = ((UnitClass)((System.Windows.Controls.ListBoxItem)Units_listbx.SelectedItem).Tag).icon;
            } catch {
            }
        }
        private void Button_Click_3(object sender, System.Windows.RoutedEventArgs e) {
            // Clearing the boxes first writes empty strings into the still-selected entry through
            // TextChanged before it is removed; selecting index 0 then refills the boxes from the
            // first remaining entry.
            Name_txtbx.Text = "";
            Target_txtbx.Text = "";
            Icon_txtbx.Text = "";
            Icon_img.Source = null;
            Units_listbx.Items.Remove(Units_listbx.SelectedItem);
            Units_listbx.SelectedIndex = 0;
        }
    }
}
