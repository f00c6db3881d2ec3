using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

namespace Launcher
{
    /// <summary>
    /// Interaction logic for Unit.xaml
    /// </summary>
    public partial class Unit : UserControl
    {
        public string _cmd;

        public Unit()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts _cmd through Process; shell execution, the .NET Framework default, also opens
        /// documents and shell paths. Failures are ignored, and the Process is disposed either way.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Process ps = new Process();

            try
            {
                ps.StartInfo.FileName = _cmd;
                ps.Start();
            }
            catch { }
            ps.Dispose();
        }
    }
}
