/*
 * Plugs the search control into the sidebar tile host, returning a new MainControl and a new
 * SettingsWindow on each call and a fixed height of 120.
 */
using System.Windows;
using MetroSidebarTile;

namespace WebSearch
{
    public class Tile : MetroSidebarTile.Tile
    {     
        public System.Windows.Controls.UserControl MainControl()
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
