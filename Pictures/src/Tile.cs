/*
 * Supplies the tile with a new MainControl, a new SettingsWindow and a fixed height of 120.
 */
using System.Windows;
using System.Windows.Controls;
using MetroSidebarTile;

namespace Pictures
{
    public class Tile : MetroSidebarTile.Tile
    {
        public UserControl MainControl()
        {
            return new MainControl();
        }

        public Window SettingsWindow()
        {
            return new SettingsWindow();
        }

        public int Height()
        {
            return 120;
        }
    }
}
