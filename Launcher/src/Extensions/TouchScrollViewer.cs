/*
 * Lets the user drag the scrolled content with any mouse button and fling it. A press records the
 * start point and offsets and stops any running animation. Moves past the system drag distance
 * capture the mouse and set VirtualHorizontalOffset and VirtualVerticalOffset. The change
 * callbacks for those properties clamp each value into the real scroll position and, unless
 * ConstrainToExtents is set, show any overshoot as a damped translate on the content. On release,
 * an axis that overshot animates back to its edge; otherwise a recent last move starts a throw.
 * The callbacks use the transform that OnApplyTemplate creates, so the template must be applied
 * before the virtual offsets change.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Launcher.Extensions
{
    [Localizability(LocalizationCategory.Ignore)]
    [TemplatePart(Name = scrollContentPresenterName, Type = typeof(ScrollContentPresenter))]
    [TemplatePart(Name = "PART_HorizontalScrollBar", Type = typeof(ScrollBar))]
    [DefaultEvent("ScrollChangedEvent")]
    [TemplatePart(Name = "PART_VerticalScrollBar", Type = typeof(ScrollBar))]
    public class TouchScrollViewer : ScrollViewer
    {
        #region Members

        /// <summary>
        /// Divisor for overshoot past an edge: a virtual offset of -50 gives -50 / 5 = -10, so the
        /// content shifts 10 pixels instead of 50.
        /// </summary>
        private const double defaultEdgeResistance = 5.0;
        private const int defaultSnapAnimationDuration = 300;
        private const int defaultThrowAnimationDuration = 600;
        /// <summary>
        /// Multiplies the last per-move offset change into a throw distance: a change of 12 pixels
        /// throws 120 pixels further.
        /// </summary>
        private const double defaultThrowCoefficient = 10.0;
        private const string scrollContentPresenterName = "PART_ScrollContentPresenter";
        /// <summary>
        /// A release more than this long after the last drag move counts as stopped, and no throw
        /// starts.
        /// </summary>
        private const int velocityExpirationMilliseconds = 100;

        /// <summary>
        /// Created in OnApplyTemplate; it carries only the overshoot, while the real scroll offset
        /// carries the rest.
        /// </summary>
        private TranslateTransform _contentTranslateTransform;
        /// <summary>
        /// DecelerationRatio 1.0 slows the animation down over its whole duration. The same
        /// instance serves the horizontal snap and throw, and starting either one replaces whatever
        /// ran on that property.
        /// </summary>
        private readonly DoubleAnimation _horizontalAnimation = new DoubleAnimation { DecelerationRatio = 1.0 };
        /// <summary>
        /// Offset change between the last two drag moves, in pixels per move event rather than per
        /// unit of time.
        /// </summary>
        private double _horizontalVelocity;
        /// <summary>
        /// Set from an accepted press until release; _isTouchScrolling becomes true only after the
        /// drag threshold is passed.
        /// </summary>
        private bool _isMouseDown;
        private bool _isTouchScrolling;
        /// <summary>
        /// Real scroll offsets at the press; each move is measured from these and from
        /// _touchStartLocation, so the total pointer travel sets the position rather than summed
        /// deltas.
        /// </summary>
        private Point _scrollStartOffset;
        private Point _touchStartLocation;
        private DateTime _velocityTimeStamp;
        private readonly DoubleAnimation _verticalAnimation = new DoubleAnimation { DecelerationRatio = 1.0 };
        private double _verticalVelocity;

        #endregion

        #region Dependency Properties

        /// <summary>
        /// When true, drags are clamped to [0, ScrollableWidth] and [0, ScrollableHeight], and the
        /// overshoot transform is not set.
        /// </summary>
        public static readonly DependencyProperty ConstrainToExtentsProperty = DependencyProperty.Register(
            "ConstrainToExtents",
            typeof(bool),
            typeof(TouchScrollViewer),
            new PropertyMetadata(false));

        public static readonly DependencyProperty EdgeResistanceProperty = DependencyProperty.Register(
            "EdgeResistance",
            typeof(double),
            typeof(TouchScrollViewer),
            new PropertyMetadata(defaultEdgeResistance));

        public static readonly DependencyProperty SnapAnimationDurationProperty = DependencyProperty.Register(
            "SnapAnimationDuration",
            typeof(TimeSpan),
            typeof(TouchScrollViewer),
            new PropertyMetadata(TimeSpan.FromMilliseconds(defaultSnapAnimationDuration)));

        public static readonly DependencyProperty ThrowAnimationDurationProperty = DependencyProperty.Register(
            "ThrowAnimationDuration",
            typeof(TimeSpan),
            typeof(TouchScrollViewer),
            new PropertyMetadata(TimeSpan.FromMilliseconds(defaultThrowAnimationDuration)));

        public static readonly DependencyProperty ThrowCoefficientProperty = DependencyProperty.Register(
            "ThrowCoefficient",
            typeof(double),
            typeof(TouchScrollViewer),
            new PropertyMetadata(defaultThrowCoefficient));

        /// <summary>
        /// Requested offset that may lie outside the scrollable range; drags and animations write
        /// here, and the callback turns it into real scrolling plus overshoot. Its default is 0,
        /// since the metadata gives only a callback.
        /// </summary>
        public static readonly DependencyProperty VirtualHorizontalOffsetProperty = DependencyProperty.Register(
            "VirtualHorizontalOffset",
            typeof(double),
            typeof(TouchScrollViewer),
            new PropertyMetadata(VirtualHorizontalOffsetPropertyChanged));

        public static readonly DependencyProperty VirtualVerticalOffsetProperty = DependencyProperty.Register(
            "VirtualVerticalOffset",
            typeof(double),
            typeof(TouchScrollViewer),
            new PropertyMetadata(VirtualVerticalOffsetPropertyChanged));

        public bool ConstrainToExtents
        {
            get { return (bool)GetValue(ConstrainToExtentsProperty); }
            set { SetValue(ConstrainToExtentsProperty, value); }
        }

        public double EdgeResistance
        {
            get { return (double)GetValue(EdgeResistanceProperty); }
            set { SetValue(EdgeResistanceProperty, value); }
        }

        public TimeSpan SnapAnimationDuration
        {
            get { return (TimeSpan)GetValue(SnapAnimationDurationProperty); }
            set { SetValue(SnapAnimationDurationProperty, value); }
        }

        public TimeSpan ThrowAnimationDuration
        {
            get { return (TimeSpan)GetValue(ThrowAnimationDurationProperty); }
            set { SetValue(ThrowAnimationDurationProperty, value); }
        }

        public double ThrowCoefficient
        {
            get { return (double)GetValue(ThrowCoefficientProperty); }
            set { SetValue(ThrowCoefficientProperty, value); }
        }

        public double VirtualHorizontalOffset
        {
            get { return (double)GetValue(VirtualHorizontalOffsetProperty); }
            set { SetValue(VirtualHorizontalOffsetProperty, value); }
        }

        public double VirtualVerticalOffset
        {
            get { return (double)GetValue(VirtualVerticalOffsetProperty); }
            set { SetValue(VirtualVerticalOffsetProperty, value); }
        }

        #endregion Dependency Properties

        #region Utility Methods

        /// <summary>
        /// Returns true only if it started an animation back to the nearest edge: an offset of -30
        /// goes to 0, and 530 with maxOffset 500 goes to 500. An offset inside the range starts
        /// nothing and returns false.
        /// </summary>
        private bool AnimateExtentSnap(DoubleAnimation animation, DependencyProperty offsetProperty, double maxOffset)
        {
            double offset = (double)GetValue(offsetProperty);

            if (offset < 0 || offset > maxOffset)
            {
                animation.To = offset < 0 ? 0 : maxOffset;
                animation.Duration = SnapAnimationDuration;
                this.BeginAnimation(offsetProperty, animation);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Aims the throw at the current offset plus velocity times ThrowCoefficient, clamped to
        /// the range: offset 200, velocity 15, coefficient 10 gives 350, or 300 if maxOffset is
        /// 300, so a throw never overshoots.
        /// </summary>
        private void AnimateThrow(DoubleAnimation animation, double velocity, DependencyProperty offsetProperty, double maxOffset)
        {
            double offset = (double)GetValue(offsetProperty);
            double constrainedValue = Math.Max(0.0, Math.Min(maxOffset, offset + (velocity * ThrowCoefficient)));

            animation.To = constrainedValue;
            animation.Duration = ThrowAnimationDuration;
            this.BeginAnimation(offsetProperty, animation);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.PreviewMouseDown += TouchRegion_PreviewMouseDown;
            this.PreviewMouseUp += TouchRegion_PreviewMouseUp;
            this.PreviewMouseMove += TouchRegion_PreviewMouseMove;
            // Keeps content shifted by the overshoot transform from drawing outside the viewer.
            this.ClipToBounds = true;

            // The template must supply a ScrollContentPresenter with this name; the following
            // lines dereference it.
            ScrollContentPresenter scrollContentPresenter = (ScrollContentPresenter)GetTemplateChild(scrollContentPresenterName);
            _contentTranslateTransform = new TranslateTransform(0, 0);
            // Replaces any RenderTransform the presenter had with a group holding only the
            // overshoot translate.
            scrollContentPresenter.RenderTransform = new TransformGroup();
            ((TransformGroup)scrollContentPresenter.RenderTransform).Children.Add(_contentTranslateTransform);
        }

        /// <summary>
        /// Shared by both axes through the scroll delegate and the translate property. With
        /// maxOffset 500, EdgeResistance 5 and offset 560, it scrolls to 500 and translates by -(60
        /// / 5) = -12; offset -40 scrolls to 0 and translates by +8.
        /// </summary>
        private void ScrollToVirtualOffset(double offset, double maxOffset, Action<double> scrollToOffset, DependencyProperty translateProperty)
        {
            double constrainedOffset = Math.Max(0, Math.Min(maxOffset, offset));
            scrollToOffset(constrainedOffset);

            if (!ConstrainToExtents)
            {
                double resistanceOffset = offset < 0 ? offset : offset > maxOffset ? offset - maxOffset : 0;

                // An EdgeResistance of 0 leaves the overshoot unscaled instead of dividing by it.
                if (EdgeResistance != 0)
                {
                    resistanceOffset /= EdgeResistance;
                }

                _contentTranslateTransform.SetValue(translateProperty, -resistanceOffset);
            }
        }

        /// <summary>
        /// Each axis is decided on its own: snapping back from an overshoot takes precedence, and a
        /// throw runs only when the axis is in range and the velocity is recent.
        /// </summary>
        private void StartTouchScrollAnimations()
        {
            // If the last move was at time t, a release at t + 80 ms throws, while a release at t
            // + 150 ms does not.
            bool isThrowVelocityReleased = DateTime.Now < _velocityTimeStamp.AddMilliseconds(velocityExpirationMilliseconds);

            if (!AnimateExtentSnap(_horizontalAnimation, VirtualHorizontalOffsetProperty, ScrollableWidth) &&
                isThrowVelocityReleased)
            {
                AnimateThrow(_horizontalAnimation, _horizontalVelocity, VirtualHorizontalOffsetProperty, ScrollableWidth);
            }

            if (!AnimateExtentSnap(_verticalAnimation, VirtualVerticalOffsetProperty, ScrollableHeight) &&
                isThrowVelocityReleased)
            {
                AnimateThrow(_verticalAnimation, _verticalVelocity, VirtualVerticalOffsetProperty, ScrollableHeight);
            }
        }

        /// <summary>
        /// Reading the properties yields the animated value. Storing it as the local value before
        /// removing the animations holds the content where it is; removing them alone would drop
        /// back to the old base value.
        /// </summary>
        private void StopTouchScrollAnimations()
        {
            VirtualHorizontalOffset = VirtualHorizontalOffset;
            VirtualVerticalOffset = VirtualVerticalOffset;

            this.BeginAnimation(VirtualHorizontalOffsetProperty, null);
            this.BeginAnimation(VirtualVerticalOffsetProperty, null);
        }

        /// <summary>
        /// The press is ignored when nothing can scroll, when TryFindParent finds a ScrollBar or
        /// Slider, or when the TouchScrollViewer it finds is not this one.
        /// </summary>
        private void TouchRegion_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!_isMouseDown && (ScrollableWidth > 0 || ScrollableHeight > 0))
            {
                var originalSource = (DependencyObject)e.OriginalSource;

                if (originalSource.TryFindParent<ScrollBar>() == null &&
                    originalSource.TryFindParent<Slider>() == null &&
                    originalSource.TryFindParent<TouchScrollViewer>() == this)
                {
                    _isMouseDown = true;
                    _isTouchScrolling = false;
                    _touchStartLocation = e.GetPosition(this);
                    _scrollStartOffset = new Point(HorizontalOffset, VerticalOffset);

                    // Halts any running snap or throw so that the new drag starts from the
                    // content's current place.
                    StopTouchScrollAnimations();
                }
            }
        }

        private void TouchRegion_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_isMouseDown)
            {
                // A release that never reached the viewer, e.g. after capture was lost on a switch
                // to another window, ends the drag at the next move with no button down.
                if (e.LeftButton == MouseButtonState.Released && e.MiddleButton == MouseButtonState.Released &&
                    e.RightButton == MouseButtonState.Released && e.XButton1 == MouseButtonState.Released &&
                    e.XButton2 == MouseButtonState.Released)
                {
                    // The up handler does not read its event arguments, so null is passed.
                    TouchRegion_PreviewMouseUp(sender, null);
                    return;
                }

                Point mouseLocation = e.GetPosition(this);
                Point mouseOffset = new Point(mouseLocation.X - _touchStartLocation.X, mouseLocation.Y - _touchStartLocation.Y);

                // Below the system drag distance on both axes the press stays an ordinary click
                // for the child under it. The mouse is captured only past that distance, and from
                // then on moves keep arriving even outside the viewer.
                if (!_isTouchScrolling &&
                    (Math.Abs(mouseOffset.X) > SystemParameters.MinimumHorizontalDragDistance ||
                     Math.Abs(mouseOffset.Y) > SystemParameters.MinimumVerticalDragDistance))
                {
                    _isTouchScrolling = true;
                    this.CaptureMouse();
                }

                if (_isTouchScrolling)
                {
                    // The content follows the pointer: from a start offset of 100, moving right by
                    // 40 gives 60. An axis with no scrollable range stays at 0.
                    double offsetX = ScrollableWidth > 0 ? _scrollStartOffset.X - mouseOffset.X : 0;
                    double offsetY = ScrollableHeight > 0 ? _scrollStartOffset.Y - mouseOffset.Y : 0;

                    if (ConstrainToExtents)
                    {
                        offsetX = Math.Max(0, Math.Min(ScrollableWidth, offsetX));
                        offsetY = Math.Max(0, Math.Min(ScrollableHeight, offsetY));
                    }

                    // Change from the previous virtual offset: going from 60 to 52 gives -8, which
                    // a throw with coefficient 10 turns into 80 more pixels in the same direction.
                    _horizontalVelocity = offsetX - VirtualHorizontalOffset;
                    _verticalVelocity = offsetY - VirtualVerticalOffset;
                    _velocityTimeStamp = DateTime.Now;

                    VirtualHorizontalOffset = offsetX;
                    VirtualVerticalOffset = offsetY;
                }
            }
        }

        private void TouchRegion_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_isMouseDown)
            {
                // Runs for any accepted press, including one that never passed the drag threshold;
                // without a recent move it only snaps back from an overshoot.
                StartTouchScrollAnimations();
                this.ReleaseMouseCapture();

                _isMouseDown = false;
                _isTouchScrolling = false;
            }
        }

        /// <summary>
        /// Runs on every change, including each animation frame, so the animations drive the real
        /// scroll position.
        /// </summary>
        private static void VirtualHorizontalOffsetPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TouchScrollViewer touchScrollViewer = (TouchScrollViewer)d;
            double offset = (double)e.NewValue;

            touchScrollViewer.ScrollToVirtualOffset(offset, touchScrollViewer.ScrollableWidth, touchScrollViewer.ScrollToHorizontalOffset, TranslateTransform.XProperty);
        }

        private static void VirtualVerticalOffsetPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TouchScrollViewer touchScrollViewer = (TouchScrollViewer)d;
            double offset = (double)e.NewValue;

            touchScrollViewer.ScrollToVirtualOffset(offset, touchScrollViewer.ScrollableHeight, touchScrollViewer.ScrollToVerticalOffset, TranslateTransform.YProperty);
        }

        #endregion Utility Methods
    }
}
