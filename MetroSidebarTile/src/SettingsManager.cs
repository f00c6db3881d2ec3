/*
 * Maps a tile control to its own INI file and reads or writes keys in that file's "MetroSidebar"
 * section. Setting ID with the tile's UserControl or Window pulls the tile number, main control
 * and path out of a Tag array, and GetSetting and SaveSettings then build the file name from that
 * number. The file sits in a PrivateTileSettings folder under the user's AppData MetroSidebar
 * folder, created on demand. ID must be set before any read or write, or tile0.ini is used.
 */
namespace MetroSidebarTile
{
    public class SettingsManager
    {
        private int id;
        public object mainControl;
        public string path;

        /// <summary>
        /// The getter returns the int boxed, while the setter expects a control rather than a
        /// number.
        /// </summary>
        public object ID
        {
            get { return id; }
            set
            {
                try
                {
                    // The Tag is expected as object[] {int id, main control, string path} on the
                    // control's visual parent ContentPresenter; any cast failure falls through to
                    // the Window case.
                    System.Windows.DependencyObject parent = (System.Windows.Controls.UserControl)value;
                    parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
                    object[] data = (object[])((System.Windows.Controls.ContentPresenter)parent).Tag;
                    this.id = (int)data[0];
                    this.mainControl = data[1];
                    this.path = (string)data[2];
                }
                catch
                {
                    try
                    {
                        // If the Window cast or its Tag also fails, the error is swallowed and all
                        // three fields keep their previous values.
                        System.Windows.Window parent = (System.Windows.Window)value;
                        object[] data = (object[])parent.Tag;
                        this.id = (int)data[0];
                        this.mainControl = data[1];
                        this.path = (string)data[2];
                    }
                    catch
                    {
                    }
                }
            }
        }

        public string Path
        {
            get { return this.path + "\\"; }
        }

        public void Refresh()
        {

        }

        public string SettingsFolder
        {
            get
            {
                return this.AppData_PrivateTileSettingsFolder;
            }
        }

        public string GetSetting(string keyword)
        {
            try
            {
                // With ID 3 this opens <AppData>\MetroSidebar\PrivateTileSettings\tile3.ini.
                MetroSidebarData.Ini.IniFileReader ini_reader = new MetroSidebarData.Ini.IniFileReader(this.AppData_PrivateTileSettingsFolder + "tile" + this.ID + ".ini");
                ini_reader.GotoSection("MetroSidebar");
                MetroSidebarData.Ini.IniFileSettings.CaseSensitive = false;
                MetroSidebarData.Ini.IniFileValue valu = ini_reader.GotoValue(keyword);
                ini_reader.Close();
                // Any exception from opening the file through reading the value, such as a null
                // value, is caught and returned to the caller as null.
                return valu.Value.ToString();
            }
            catch
            {
                return null;
            }
        }

        public void SaveSettings(System.Collections.Generic.List<SettingData> settingsCollection)
        {
            // A fresh IniFile holds only the supplied pairs, all placed under the "MetroSidebar"
            // section.
            MetroSidebarData.Ini.IniFile ini = new MetroSidebarData.Ini.IniFile();
            foreach (SettingData item in settingsCollection)
            {
                ini["MetroSidebar"][item.keyword] = item.value;
            }

            try
            {
                // Save errors are swallowed, so the caller is not told whether the settings were
                // written.
                ini.Save(this.AppData_PrivateTileSettingsFolder + "tile" + this.ID + ".ini");
            }
            catch
            {
            }
        }

        private string AppData_PrivateTileSettingsFolder
        {
            get
            {
                // Each access repeats the registry read and the directory checks, since nothing is
                // cached.
                string path = this.AppDataFolder() + "PrivateTileSettings\\";
                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }
                return path;
            }
        }

        private string AppDataFolder()
        {
            // CreateSubKey opens the key, creating it if absent; the folder comes from its
            // "AppData" value; the key is closed once that is read.
            Microsoft.Win32.RegistryKey Key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders");
            // If the AppData value is absent, ToString on null throws here and the exception
            // leaves this method.
            string path = Key.GetValue("AppData").ToString() + @"\MetroSidebar\";
            Key.Close();
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
            return path;
        }

        /// <summary>
        /// A plain keyword/value pair that SaveSettings writes as one INI entry.
        /// </summary>
        public class SettingData
        {
            string keywordText;
            string valueText;

            public string keyword
            {
                get { return this.keywordText; }
                set { this.keywordText = value; }
            }

            public string value
            {
                get { return this.valueText; }
                set { this.valueText = value; }

            }
        }
    }

    /// <summary>
    /// A Window subtype that carries another window in a public field; nothing shown here sets it.
    /// </summary>
    public class SettingsWindow : System.Windows.Window
    {
        public System.Windows.Window window;
    }

    /// <summary>
    /// The interface that needs to be implemented
    /// to make the addon a tile.
    /// </summary>
    public interface Tile
    {
        /// <summary>
        /// The main UI control for this addon.
        /// </summary>
        System.Windows.Controls.UserControl MainControl();

        /// <summary>
        /// The settings window (container) for this addon.
        /// </summary>
        System.Windows.Window SettingsWindow();

        /// <summary>
        /// The height of this addon.
        /// </summary>
        int Height();
    }
}
