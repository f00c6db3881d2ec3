/// <summary>
/// Static helpers for a WPF UI. They hit-test the pointer against list items, walk the visual tree
/// up or down to find an element by type or name, compare doubles and points within a tolerance,
/// test membership and bit flags, and raise PropertyChanged. GetIndexOfItemAtPoint is built on
/// IsMouseOverTarget, and both take a GetPositionDelegate so the caller decides how the pointer
/// position is read, such as from a drag event's GetPosition. The tree searches keep no state
/// between calls, and each returns null when its walk ends without a match.
/// </summary>
public static class Extensions {
    /// <summary>
    /// Returns the index of the container under the pointer. If the pointer is over none of them
    /// and the list has items, it returns Items.Count, so a drop below the last item lands at the
    /// end; with three items and the pointer below all of them the result is 3. With an empty list
    /// the loop never runs and the result stays -1. Each container is cast to ListBoxItem, so the
    /// control must generate ListBoxItem containers.
    /// </summary>
    public static int GetIndexOfItemAtPoint(this System.Windows.Controls.ItemsControl listbox, Extensions.GetPositionDelegate getPosition) {
        int index = -1;
        bool pastLastItem = false;
        for (int i = 0; i < listbox.Items.Count; i++) {
            // Set before each test and cleared only on a hit, so after the loop it is true exactly
            // when items existed and none was hit.
            pastLastItem = true;
            System.Windows.Controls.ListBoxItem item = (System.Windows.Controls.ListBoxItem)listbox.ItemContainerGenerator.ContainerFromIndex(i);
            if (item.IsMouseOverTarget(getPosition)) {
                index = i;
                pastLastItem = false;
                break;
            }
        }
        if (pastLastItem) {
            index = listbox.Items.Count;
        }
        return index;
    }
    /// <summary>
    /// True when any bit of whichFlag is also set in bitFlag, not only when all of them are: flags
    /// 0b0110 tested against 0b0011 gives true. A whichFlag of zero always gives false.
    /// </summary>
    public static bool HasFlag<T>(this T bitFlag, T whichFlag) where T : struct, System.IConvertible {
        ulong flags = bitFlag.ToUInt64(null);
        ulong flag = whichFlag.ToUInt64(null);
        return (flags & flag) != 0;
    }
    public static bool IsCloseTo(this double value1, double value2) {
        if (value1 == value2) {
            return true;
        }
        // The tolerance scales with the magnitudes: double machine epsilon times (|a| + |b| + 10).
        // For 1.0 against 1.0000000000000002 it is about 12 × 2.22e-16 ≈ 2.7e-15, larger than the
        // 2.2e-16 difference, so they count as close; the +10 keeps a nonzero tolerance near zero.
        double epsilon = (System.Math.Abs(value1) + System.Math.Abs(value2) + 10.0) * 2.220446049250313E-16;
        double delta = value1 - value2;
        return -epsilon < delta && epsilon > delta;
    }
    public static bool IsCloseTo(this System.Windows.Point point1, System.Windows.Point point2) {
        // Points count as close when they differ by less than the system's minimum drag distance
        // on both axes, which tells a click apart from the start of a drag.
        return point1.Equals(point2)
            || (System.Math.Abs(point1.X - point2.X) < System.Windows.SystemParameters.MinimumHorizontalDragDistance
                && System.Math.Abs(point1.Y - point2.Y) < System.Windows.SystemParameters.MinimumVerticalDragDistance);
    }
    /// <summary>
    /// With no list, the call asks whether value is the type's default, so x.IsIn() is true for
    /// null or 0. Otherwise Equals is called on each list entry, so entries must not be null.
    /// </summary>
    public static bool IsIn<T>(this T value, params T[] checkList) {
        bool noList = checkList == null || checkList.Length == 0;
        if (noList && object.Equals(value, default(T))) {
            return true;
        }
        if (!noList) {
            foreach (T item in checkList) {
                if (item.Equals(value)) {
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// The empty-list case matches only a null string; otherwise each entry is compared using the
    /// given comparison, so "ABC".IsIn(StringComparison.OrdinalIgnoreCase, "abc") is true.
    /// </summary>
    public static bool IsIn(this string value, System.StringComparison comparison, params string[] checkList) {
        bool noList = checkList == null || checkList.Length == 0;
        if (noList && value == null) {
            return true;
        }
        if (!noList) {
            foreach (string item in checkList) {
                if (item.Equals(value, comparison)) {
                    return true;
                }
            }
        }
        return false;
    }
    public static bool IsMouseOverTarget(this System.Windows.Media.Visual target, Extensions.GetPositionDelegate getPosition) {
        // The bounds are in the target's own coordinate space and the pointer is read relative to
        // the target, so both are in the same coordinates; the cast requires the visual to be an
        // IInputElement.
        System.Windows.Rect bounds = System.Windows.Media.VisualTreeHelper.GetDescendantBounds(target);
        System.Windows.Point mousePosition = getPosition((System.Windows.IInputElement)target);
        return bounds.Contains(mousePosition);
    }
    public static bool IsNullable(this System.Type theType) {
        // True for int? and other Nullable<T> types; false for reference types such as string,
        // which accept null without being Nullable.
        return theType.IsGenericType && theType.GetGenericTypeDefinition().Equals(typeof(System.Nullable<>));
    }
    public static bool IsValueBetween(this int value, int startValue, int endValue) {
        // Both ends are inclusive, so 5.IsValueBetween(1, 5) is true; if startValue exceeds
        // endValue nothing matches.
        return value >= startValue && value <= endValue;
    }
    public static void Notify(this System.ComponentModel.PropertyChangedEventHandler handler, object sender, string propertyName) {
        if (handler != null) {
            handler(sender, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
    /// <summary>
    /// Assigns the field and raises PropertyChanged only when object.Equals finds the value
    /// changed, so setting the same value twice raises one event; a null handler is allowed because
    /// Notify checks it.
    /// </summary>
    public static void Notify<T>(this System.ComponentModel.PropertyChangedEventHandler handler, ref T field, T value, object sender, string propertyName) {
        if (!object.Equals(value, field)) {
            field = value;
            handler.Notify(sender, propertyName);
        }
    }
    /// <summary>
    /// Reads DateTime.Now before and after the action; if the action throws, the exception
    /// propagates and no time is returned.
    /// </summary>
    public static System.TimeSpan TimeIt(this System.Action action) {
        System.DateTime start = System.DateTime.Now;
        action();
        return System.DateTime.Now - start;
    }
    public static System.Windows.FrameworkElement TryFindChild(this System.Windows.DependencyObject element, string name) {
        // Follows only the first child at each level, so it finds a named element only along the
        // chain of first children; every element on that chain must be a FrameworkElement for the
        // cast.
        if (((System.Windows.FrameworkElement)element).Name == name) {
            return (System.Windows.FrameworkElement)element;
        }
        if (System.Windows.Media.VisualTreeHelper.GetChildrenCount(element) > 0) {
            return System.Windows.Media.VisualTreeHelper.GetChild(element, 0).TryFindChild(name);
        }
        return null;
    }
    public static T TryFindFirstChild<T>(this System.Windows.DependencyObject element) where T : System.Windows.DependencyObject {
        // Depth-first pre-order search: the element itself is tested first, then each child
        // subtree in order, so the result is the first match in that order.
        if (element is T) {
            return (T)element;
        }
        int childCount = System.Windows.Media.VisualTreeHelper.GetChildrenCount(element);
        for (int i = 0; i < childCount; i++) {
            T child = System.Windows.Media.VisualTreeHelper.GetChild(element, i).TryFindFirstChild<T>();
            if (child != null) {
                return child;
            }
        }
        return null;
    }
    public static T TryFindParent<T>(this System.Windows.DependencyObject element) where T : System.Windows.DependencyObject {
        // Starts from the parent, so the element itself is never returned; any exception during
        // the walk is turned into null by the catch.
        try {
            System.Windows.DependencyObject parent = System.Windows.Media.VisualTreeHelper.GetParent(element);
            if (parent == null) {
                return null;
            }
            T typedParent = parent as T;
            if (typedParent != null) {
                return typedParent;
            }
            return parent.TryFindParent<T>();
        } catch {
            return null;
        }
    }
    public static System.Windows.FrameworkElement TryFindParent(this System.Windows.DependencyObject element, string name) {
        // Unlike TryFindParent<T>, this tests the element itself first and has no catch, so a
        // non-FrameworkElement on the way up throws.
        if (((System.Windows.FrameworkElement)element).Name == name) {
            return (System.Windows.FrameworkElement)element;
        }
        if (System.Windows.Media.VisualTreeHelper.GetParent(element) != null) {
            return System.Windows.Media.VisualTreeHelper.GetParent(element).TryFindParent(name);
        }
        return null;
    }
    /// <summary>
    /// T may be an interface or any type, since the result keeps the DependencyObject type instead
    /// of being cast; like TryFindParent&lt;T&gt; it starts from the parent.
    /// </summary>
    public static System.Windows.DependencyObject TryFindParentWithoutCast<T>(this System.Windows.DependencyObject element) {
        System.Windows.DependencyObject parent = System.Windows.Media.VisualTreeHelper.GetParent(element);
        if (parent == null) {
            return null;
        }
        if (parent is T) {
            return parent;
        }
        return parent.TryFindParentWithoutCast<T>();
    }
    [System.Diagnostics.Conditional("DEBUG")]
    private static void VerifyProperty(object sender, string propertyName) {
        if (sender != null) {
            System.Type type = sender.GetType();
            if (type.GetProperty(propertyName) == null) {
                throw new System.ArgumentException(string.Format("{0} is not a public property of {1}", propertyName, type.FullName));
            }
        }
    }
    /// <summary>
    /// Supplies the pointer position relative to a given element, for example Mouse.GetPosition or
    /// a drag event's GetPosition.
    /// </summary>
    public delegate System.Windows.Point GetPositionDelegate(System.Windows.IInputElement element);
}
