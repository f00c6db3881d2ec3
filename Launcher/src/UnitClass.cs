/*
 * Plain data for one launcher row: label, icon path, command.
 */
namespace Launcher
{
    public class UnitClass
    {
        public string label;
        public string icon;
        public string cmd;
    }
}
