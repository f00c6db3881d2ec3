/*
 * Plugs the launcher into the tile host: each call builds a new main control or settings window,
 * with a fixed height of 66.
 */
namespace Launcher {
    public class Tile : MetroSidebarTile.Tile {
        public System.Windows.Controls.UserControl MainControl() {
            return new MainControl();
        }
        public System.Windows.Window SettingsWindow() {
            return new SettingsWindow();
        }
        public int Height() {
            return 66;
        }
    }
}
