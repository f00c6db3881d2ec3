using System.Windows.Controls;

namespace Pictures
{
    public class Tile:MetroSidebarTile.Tile
    {
        /// <summary>
        /// Gives the tile host a new MainControl each time it is called.
        /// </summary>
        public System.Windows.Controls.UserControl MainControl()
        {
            return new MainControl();
        }
        public System.Windows.Window SettingsWindow()
        {
            return new SettingsWindow();
        }
        /// <summary>
        /// Fixed tile height of 120.
        /// </summary>
        public int Height()
        {
            return 120;
        }
    }
}
