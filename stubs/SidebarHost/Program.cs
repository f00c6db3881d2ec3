// Stand-in for the MetroSidebar host program, which is not here. It does the host's part for one
// tile: SidebarHost.exe <tile assembly> [id] creates the tile, shows its control in a ContentPresenter
// whose Tag is { id, control, tile folder } (what SettingsManager.ID reads; the id, 1 when it is
// missing, picks the settings file tile<id>.ini), and opens the tile's settings window on a
// right-click with the same Tag.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace SidebarHost
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            string file = Path.GetFullPath(args[0]);
            Type type = Assembly.LoadFrom(file).GetTypes().First(t => typeof(MetroSidebarTile.Tile).IsAssignableFrom(t) && !t.IsInterface);
            MetroSidebarTile.Tile tile = (MetroSidebarTile.Tile)Activator.CreateInstance(type);

            UserControl control = tile.MainControl();
            object[] data = new object[] { args.Length > 1 ? int.Parse(args[1]) : 1, control, Path.GetDirectoryName(file) };
            ContentPresenter presenter = new ContentPresenter { Content = control, Tag = data, Width = 264, Height = tile.Height() };
            presenter.PreviewMouseRightButtonUp += (sender, e) =>
            {
                Window settings = tile.SettingsWindow();
                settings.Tag = data;
                settings.Show();
            };

            Window window = new Window { Title = type.FullName, Content = presenter, SizeToContent = SizeToContent.WidthAndHeight, ResizeMode = ResizeMode.NoResize };
            new Application().Run(window);
        }
    }
}
