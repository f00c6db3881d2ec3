/*
 * Plugs the alarm into the MetroSidebarTile host by supplying its main control, its settings
 * window and a fixed height of 120.
 */
using System.Windows;

using System.Windows.Controls;
using MetroSidebarTile;




namespace Alarm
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
