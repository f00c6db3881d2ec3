/*
 * Offers a color choice as radio buttons inside Container_stkpnl, using each button's Background
 * as its color. DoSelectColor checks buttons by their hex text, SelectedColor reads back the first
 * checked button, and SelectionChanged attaches a caller's handler to every button's Checked
 * event.
 */
namespace MetroSidebarTile.Controls
{
    /// <summary>
    /// Interaction logic for ColorPicker.xaml
    /// </summary>
    public partial class ColorPicker
    {
        public ColorPicker()
        {
            this.InitializeComponent();
        }

        public void DoSelectColor(string brush)
        {
            try
            {
                // A null brush, or a child that is not a RadioButton, throws inside this loop and
                // is swallowed, so no further buttons are compared.
                foreach (System.Windows.Controls.RadioButton color in this.Container_stkpnl.Children)
                {
                    // A solid brush prints as #AARRGGBB, so brush must be eight hex digits without
                    // the '#', e.g. "FF008000"; case is ignored on both sides.
                    if (color.Background.ToString().ToLower() == "#" + brush.ToLower())
                    {
                        color.IsChecked = true;
                    }
                }
            }
            catch
            {
            }
        }

        public System.Windows.Media.Brush SelectedColor()
        {
            foreach (System.Windows.Controls.RadioButton color in this.Container_stkpnl.Children)
            {
                if (color.IsChecked == true)
                {
                    return color.Background;
                }
            }
            return System.Windows.Media.Brushes.Green;
        }

        public void SelectionChanged(System.Windows.RoutedEventHandler e)
        {
            foreach (System.Windows.Controls.RadioButton color in this.Container_stkpnl.Children)
            {
                color.Checked += e;
            }
        }
    }
}
