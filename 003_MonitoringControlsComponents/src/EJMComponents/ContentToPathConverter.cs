/*
 * Converts a ContentPresenter into a PathSegmentCollection that traces an outline sized from the
 * presenter's actual width and height. Both sizes start at 10, and a side larger than 10 is
 * replaced by 1.2 times its actual value. For example, height 20 and width 50 give dist 24 and
 * dist2 60. The path then runs down to (1, 16.8), curves to (4.8, 24), runs along to (60, 24) and
 * curves up to (91.2, 0). In the designer it returns the same shape using the base size of 10. A
 * null value yields null.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Markup;


namespace MonitoringControls.Components.EJMComponents
{
    public class ContentToPathConverter : MarkupExtension, IValueConverter
        {
            /// <summary>
            /// Created once at type initialization and exposed through Value; it is a different
            /// instance from the one ProvideValue caches in _instance.
            /// </summary>
            private static readonly ContentToPathConverter value = new ContentToPathConverter();
            public static ContentToPathConverter Value => value;
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                double dist = 10;

                double dist2 = 10;
                if (ApplicationIsInDesignMode)
                {
                    PathSegmentCollection _psc2 = new PathSegmentCollection() {
                    new LineSegment(new Point(1, 0.7 * dist), true),
                    new BezierSegment(new Point(1, 0.9 * dist), new Point(0.1 * dist, dist), new Point(0.2 * dist, dist), true),
                    new LineSegment(new Point(dist2, dist), true),
                    new BezierSegment(new Point(dist2 + 0.6 * dist, dist), new Point(dist2 + dist, 0), new Point(dist2 + dist * 1.3, 0), true) };
                    return _psc2;
                }


                if (value != null)
                {
                    ContentPresenter cp = value as ContentPresenter;
                    // A non-ContentPresenter value, or one with ActualHeight of 10 or less, keeps
                    // the minimum size of 10.
                    dist = cp != null && cp.ActualHeight > 10 ? 1.2 * cp.ActualHeight : 10;
                    dist2 = cp != null && cp.ActualWidth > 10 ? 1.2 * cp.ActualWidth : 10;
                }
                else
                    return null;


                PathSegmentCollection _psc = new PathSegmentCollection() {
                    new LineSegment(new Point(1, 0.7 * dist), true),
                    new BezierSegment(new Point(1, 0.9 * dist), new Point(0.1 * dist, dist), new Point(0.2 * dist, dist), true),
                    new LineSegment(new Point(dist2, dist), true),
                    new BezierSegment(new Point(dist2 + 0.6 * dist, dist), new Point(dist2 + dist, 0), new Point(dist2 + dist * 1.3, 0), true) };

                return _psc;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The conversion is one-way only.
                throw new NotSupportedException();
            }

            private static bool ApplicationIsInDesignMode
            {
                get
                {
                    // Reads the default of the IsInDesignMode property's metadata, which a
                    // design-time host overrides to true; at run time it stays false.
                    return (bool)DesignerProperties.IsInDesignModeProperty
                      .GetMetadata(typeof(DependencyObject)).DefaultValue;
                }
            }

            private static ContentToPathConverter _instance;

            public override object ProvideValue(IServiceProvider serviceProvider)
            {
                // Lazily creates one shared instance, so every XAML use of the extension gets the
                // same converter.
                return _instance ?? (_instance = new ContentToPathConverter());
            }
        }
    }
