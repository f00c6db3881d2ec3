/*
 * Shows a list of launcher rows read from an XML data file and lets the user add rows by dropping
 * files. The data file sits in a launcher folder under the settings folder, and its name comes
 * from _settingsManager.ID, which UserControl_Loaded sets before the first Load. GetItems creates
 * the file with default entries when it is missing, parses it, and builds one Unit per Item with
 * alternating row backgrounds. A drop inserts a row at the top, and SaveUnits then rewrites the
 * whole file from each row's UnitClass Tag.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MetroSidebarTile;
using System.Xml.Linq;

namespace Launcher
{
    public partial class MainControl : UserControl
    {
        private SettingsManager _settingsManager = new SettingsManager();
        public SettingsWindow _settingsWindow = new SettingsWindow();
        XDocument doc = new XDocument();

        public static string AppPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// Alternation state for SetRowColor; it flips on every call, and a drop first sets it
        /// from the top row.
        /// </summary>
        bool isPair = false;        

        /// <summary>
        /// Set once the data file has been read, so that a drop never overwrites a file that could
        /// not be read.
        /// </summary>
        bool isLoaded = false;

        public MainControl()
        {
            this.InitializeComponent();

            _settingsWindow._sender = this;
        }
        
        public void Load()
        {
            try
            {
                // The setting is parsed as a hex colour after a leading "#" is added. Any failure,
                // such as a missing setting or bad hex, leaves the current background, and the
                // list is rebuilt either way.
                string color = _settingsManager.GetSetting("background");               

                container_grd.Background = (Brush)new BrushConverter().ConvertFromInvariantString("#" + color);
            }
            catch { }

            GetItems();
        }

        void GetItems()
        {
            try
            {
                // SettingsFolder is joined by plain concatenation, so it must end with a path
                // separator; SaveUnits builds the same path.
                string path = _settingsManager.SettingsFolder + @"launcher\" + _settingsManager.ID + ".data";

                if (!Directory.Exists(_settingsManager.SettingsFolder + @"launcher\"))
                {
                    Directory.CreateDirectory(_settingsManager.SettingsFolder + @"launcher\");
                }

                if (!File.Exists(path))
                {
                    // Default list. The install path is passed through SecurityElement.Escape so
                    // that characters such as & or quotes cannot break the icon attributes.
                    string data =

                    @"<?xml version=""1.0"" encoding=""utf-8""?>" +
                    @"<Items>" +
                    @"<Item label=""Computer"" icon=""" + SecurityElement.Escape(_settingsManager.Path) + @"icons\Computer.png"" cmd=""::{20d04fe0-3aea-1069-a2d8-08002b30309d}""/>" +
                    @"<Item label=""Control Panel"" icon=""" + SecurityElement.Escape(_settingsManager.Path) + @"icons\ControlPanel.png"" cmd=""control.exe""/>" +
                    @"<Item label=""Recycle Bin"" icon=""" + SecurityElement.Escape(_settingsManager.Path) + @"icons\Recycle Bin.png"" cmd=""::{645FF040-5081-101B-9F08-00AA002F954E}""/>" +
                    @"<Item label=""Internet Explorer"" icon=""" + SecurityElement.Escape(_settingsManager.Path) + @"icons\Iexplore.png"" cmd=""iexplore""/>" +
                    @"<Item label=""Notepad"" icon=""" + SecurityElement.Escape(_settingsManager.Path) + @"icons\Notepad.png"" cmd=""notepad""/>" +
                    @"<Item label=""Calculator"" icon=""" + SecurityElement.Escape(_settingsManager.Path) + @"icons\Calc.png"" cmd=""calc.exe""/>" +
                    @"<Item label=""Paint"" icon=""" + SecurityElement.Escape(_settingsManager.Path) + @"icons\Paint.png"" cmd=""mspaint.exe""/>" +
                    @"</Items>";

                    File.WriteAllText(path, data);
                }

                // If reading or parsing throws, doc keeps its earlier content, which is empty on
                // first use and yields no entries, and isLoaded keeps its value.
                doc = XDocument.Parse(GeneralHelper.GetXml(path));
                isLoaded = true;
            }
            catch { }


            var items = doc.Descendants("Item")
                           .Select(x => new
                           {
                               label = x.Attribute("label").Value,
                               icon = x.Attribute("icon").Value,
                               cmd = x.Attribute("cmd").Value,
                           });

            // Clearing first makes Refresh rebuild the list rather than append to it.
            UnitsContainer_stkpnl.Children.Clear();

            foreach (var item in items)
            {
                UnitClass unitClass = new UnitClass();
                Unit unit = new Unit();
                
                unitClass.label = item.label;
                unit.Title_txtbk.Text = item.label;

                // If the icon cannot be loaded, icon.png under _settingsManager.Path is used; if
                // that fails as well, the row has no image.
                try
                {
                    unitClass.icon = item.icon;
                    SetIcon(unit, item.icon);
                }
                catch
                {
                    try
                    {
                        unit.Icon_img.Source = new BitmapImage(new Uri(_settingsManager.Path + "icon.png", UriKind.Absolute));
                    }
                    catch { }
                }

                unit._cmd = item.cmd; 
                unitClass.cmd = item.cmd;

                SetRowColor(unit);

                // SaveUnits writes the list back from this Tag, not from the row's displayed text.
                unit.Tag = unitClass;
                UnitsContainer_stkpnl.Children.Add(unit);
            }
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

        /// <summary>
        /// Only the first dropped file is added. It goes to the top, and the whole list is
        /// rewritten at once. Nothing is added before the data file has been read.
        /// </summary>
        private void me_Drop(object sender, DragEventArgs e)
        {
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (files == null || files.Length == 0 || !isLoaded)
                return;
            string file = files[0]; 

            UnitClass unitClass = new UnitClass();
            Unit unit = new Unit();

            unitClass.label = Path.GetFileNameWithoutExtension(file);
            unit.Title_txtbk.Text = Path.GetFileNameWithoutExtension(file);

            try
            {
                unitClass.icon = file;
                SetIcon(unit, file);
            }
            catch
            {
                try
                {
                    unit.Icon_img.Source = new BitmapImage(new Uri(_settingsManager.Path + "icon.png", UriKind.Absolute));
                }
                catch { }
            }

            unitClass.cmd = file;
            unit._cmd = file;

            // The new top row takes the other shade than the row it goes above.
            isPair = UnitsContainer_stkpnl.Children.Count > 0 && ((SolidColorBrush)((Unit)UnitsContainer_stkpnl.Children[0]).MainContainer_grd.Background).Color.A == 0;
            SetRowColor(unit);

            unit.Tag = unitClass;
            // Index 0 puts the dropped file at the top of the list, and the saved file keeps that
            // order.
            UnitsContainer_stkpnl.Children.Insert(0, unit);

            SaveUnits();
        }

        /// <summary>
        /// The extension check ignores case. Listed image types load as a bitmap from an absolute
        /// URI, so a relative path throws; callers catch this. Other paths go through
        /// IconExtractor.
        /// </summary>
        public void SetIcon(Unit unit, string path)
        {
            if (path.ToLower().EndsWith(".png") || path.ToLower().EndsWith(".bmp") ||
                path.ToLower().EndsWith(".jpg") || path.ToLower().EndsWith(".jpeg") ||
                path.ToLower().EndsWith(".tiff") || path.ToLower().EndsWith(".ico"))
            {
                unit.Icon_img.Source = new BitmapImage(new Uri(path, UriKind.Absolute));
            }
            else
            {
                unit.Icon_img.Source = IconExtractor.GetIcon(path);
            }
        }

        /// <summary>
        /// Flips isPair on each call, so starting from false, rows are transparent, shaded,
        /// transparent, and so on.
        /// </summary>
        public void SetRowColor(Unit unit)
        {
            if (isPair)
            {
                unit.MainContainer_grd.Background = (Brush)new BrushConverter().ConvertFromInvariantString("#14F9F9F9");
                isPair = false;
            }
            else
            {
                unit.MainContainer_grd.Background = (Brush)new BrushConverter().ConvertFromInvariantString("#00000000");
                isPair = true;
            }
        }

        private void me_DragEnter(object sender, DragEventArgs e)
        {
            // Only file drops get the Link effect; other data keeps the default effect.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effects = DragDropEffects.Link;
        }

        /// <summary>
        /// Serialises the rows in on-screen order, escaping each attribute. Every child must be a
        /// Unit whose Tag is a UnitClass, since the loop casts both, and the result overwrites the
        /// data file.
        /// </summary>
        public void SaveUnits()
        {
            string s = @"<?xml version=""1.0"" encoding=""utf-8""?><Items>";

            foreach (Unit unit in UnitsContainer_stkpnl.Children)
            {
                string xml = @"<Item label=""" + SecurityElement.Escape(((UnitClass)unit.Tag).label) + @""" icon=""" + SecurityElement.Escape(((UnitClass)unit.Tag).icon) + @""" cmd=""" + SecurityElement.Escape(((UnitClass)unit.Tag).cmd) + @"""/>";
                s += xml;
            }

            s += @"</Items>";

            File.WriteAllText(_settingsManager.SettingsFolder + @"launcher\" + _settingsManager.ID + ".data", s);
        }
    }
}
