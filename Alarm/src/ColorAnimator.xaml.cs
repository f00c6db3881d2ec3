/*
 * Shows a rectangle whose fill cycles through the full hue range at full saturation and brightness
 * while the control is visible. StartAnimation shows the control and starts a DispatcherTimer.
 * Each tick advances a counter, maps it to a hue between 0 and 1, and turns that into a color
 * through HsbToRgb, whose range checks rely on the two Require helpers. StopAnimation hides the
 * control and halts the timer, and the rectangle keeps its last color.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Alarm
{
    /// <summary>
    /// Interaction logic for ColorAnimator.xaml
    /// </summary>
    public partial class ColorAnimator : UserControl
    {
        DispatcherTimer timer = new DispatcherTimer();

        public ColorAnimator()
        {
            InitializeComponent();
            // Starts hidden, so nothing shows until StartAnimation is called.
            this.Visibility = Visibility.Hidden;
            // With a 5 ms interval and 0.3 added per tick, one full hue cycle takes about 334
            // ticks, roughly 1.7 s at the nominal rate.
            timer.Interval = new TimeSpan(0, 0, 0, 0, 5);
            timer.Tick += timer_Tick;
        }

        public void StartAnimation()
        {
            this.Visibility = Visibility.Visible;
            timer.Start();
        }
        public void StopAnimation()
        {
            this.Visibility = Visibility.Hidden;
            timer.Stop();
        }

        double r = 0;
        double count = 0;
        private void timer_Tick(object sender, EventArgs e)
        {
            // count runs from 0 to just under 100 and then resets, so r = count * 0.01 stays
            // inside the 0..1 hue range that HsbToRgb requires; for example, count 50.1 gives hue
            // 0.501.
            count += 0.3;
            if (count >= 100)
                count = 0;
            r = count * 0.01;
            rect.Fill = new SolidColorBrush(HsbToRgb(r,1,1));
        }

        public static void RequireNotNullOrEmpty(string stringParameter, string parameterName)
        {
            if (stringParameter == null)
            {
                throw new ArgumentNullException(parameterName);
            }
            if (stringParameter.Length == 0)
            {
                throw new ArgumentOutOfRangeException(parameterName);
            }
        }
        public static void RequireArgumentRange(bool truth, string parameterName)
        {
            // The parameter name is checked before the condition, so a missing name throws for
            // parameterName instead of for the value being tested.
            RequireNotNullOrEmpty(parameterName, "parameterName");
            if (!truth)
            {
                throw new ArgumentOutOfRangeException(parameterName);
            }
        }

        public static Color HsbToRgb(double hue, double saturation, double brightness)
        {
            RequireArgumentRange(hue >= 0 && hue <= 1, "hue");
            RequireArgumentRange(saturation >= 0 && saturation <= 1, "saturation");
            RequireArgumentRange(brightness >= 0 && brightness <= 1, "brightness");

            double red = 0.0;
            double green = 0.0;
            double blue = 0.0;

            if (saturation == 0)
            {
                red = brightness;
                blue = brightness;
                green = brightness;
            }
            else
            {
                // Splits the hue wheel into six sectors: i is the position measured in sectors,
                // iOffset is the sector and f is the fraction inside it. Hue 1 wraps to 0, so both
                // give pure red. For example, hue 0.501 gives i = 3.006, sector 3, f = 0.006, p =
                // 0 and q = 0.994, which produces red 0, green 0.994 and blue 1.
                double i = (hue - Math.Floor(hue)) * 6.0;
                int iOffset = (int)i;
                double f = i - iOffset;
                double p = brightness * (1.0 - saturation);
                double q = brightness * (1.0 - saturation * f);
                double t = brightness * (1.0 - saturation * (1.0 - f));
                switch (iOffset % 6)
                {
                    case 0:
                        red = brightness;
                        green = t;
                        blue = p;
                        break;
                    case 1:
                        red = q;
                        green = brightness;
                        blue = p;
                        break;
                    case 2:
                        red = p;
                        green = brightness;
                        blue = t;
                        break;
                    case 3:
                        red = p;
                        green = q;
                        blue = brightness;
                        break;
                    case 4:
                        red = t;
                        green = p;
                        blue = brightness;
                        break;
                    case 5:
                        red = brightness;
                        green = p;
                        blue = q;
                        break;
                }
            }

            // Clamps each channel to 0..1 before building an opaque color from scRGB float
            // channels.
            red = Math.Min(1, Math.Max(0, red));
            green = Math.Min(1, Math.Max(0, green));
            blue = Math.Min(1, Math.Max(0, blue));
            return Color.FromScRgb(1, (float)red, (float)green, (float)blue);
        }
    }
}
