// Stand-in for the phone's Silverlight media types (System.Windows.Media, .Imaging, .Animation):
// colours, brushes, geometry held as data, images read from the app's resources, and storyboards
// whose Completed comes through the dispatcher as if the animation ran.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media.Animation;
using PhoneHost;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }
        public override string ToString() { return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B); }
    }

    public class Brush : DependencyObject { }

    public class SolidColorBrush : Brush
    {
        public Color Color { get; set; }
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
    }

    public class ImageSource : DependencyObject { }

    public class ImageBrush : Brush
    {
        public ImageSource ImageSource { get; set; }
    }

    public class PointCollection : Collection<Point> { }

    public class Geometry : DependencyObject { }

    public class PathGeometry : Geometry
    {
        public PathFigureCollection Figures { get; set; }
        public PathGeometry() { Figures = new PathFigureCollection(); }
    }

    public class PathFigureCollection : Collection<PathFigure> { }
    public class PathSegmentCollection : Collection<PathSegment> { }

    public class PathFigure : DependencyObject
    {
        public PathSegmentCollection Segments { get; set; }
        public Point StartPoint { get; set; }
        public bool IsClosed { get; set; }
        public PathFigure() { Segments = new PathSegmentCollection(); }
    }

    public class PathSegment : DependencyObject { }

    public class BezierSegment : PathSegment
    {
        public Point Point1 { get; set; }
        public Point Point2 { get; set; }
        public Point Point3 { get; set; }
    }

    public class Projection : DependencyObject { }

    public class PlaneProjection : Projection
    {
        public double RotationX { get; set; }
        public double RotationY { get; set; }
    }

    public class CacheMode : DependencyObject { }
    public class BitmapCache : CacheMode { }

    public static class VisualTreeHelper
    {
        public static DependencyObject GetParent(DependencyObject reference)
        {
            UIElement element = reference as UIElement;
            return element != null ? element.VisualParent : null;
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource { }

    /// <summary>Reads its image: a "/Assembly;component/path" URI from the app's embedded resources.</summary>
    public class BitmapImage : BitmapSource
    {
        public Uri UriSource { get; private set; }
        internal byte[] Bytes { get; private set; }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
            // An absolute URI leaves Bytes null and nothing is fetched, whereas Silverlight's
            // BitmapImage downloads from such a URI.
            if (!uriSource.IsAbsoluteUri)
                Bytes = XamlLoader.ReadResource(uriSource);
        }
    }
}

namespace System.Windows.Media.Animation
{
    public enum EasingMode { EaseOut, EaseIn, EaseInOut }
    public enum FillBehavior { HoldEnd, Stop }
    public enum ClockState { Active, Filling, Stopped }

    public interface IEasingFunction { }

    public abstract class EasingFunctionBase : DependencyObject, IEasingFunction
    {
        public EasingMode EasingMode { get; set; }
    }

    public class CubicEase : EasingFunctionBase { }

    public class Timeline : DependencyObject
    {
        internal DependencyObject Target;
        internal PropertyPath TargetProperty;
        public TimeSpan? BeginTime { get; set; }
        public Duration Duration { get; set; }
        public FillBehavior FillBehavior { get; set; }
        public event EventHandler Completed;
        internal void RaiseCompleted() { if (Completed != null) Completed(this, EventArgs.Empty); }
    }

    public class TimelineCollection : Collection<Timeline> { }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
        public IEasingFunction EasingFunction { get; set; }
    }

    [Markup.ContentProperty("Children")]
    public class Storyboard : Timeline
    {
        private ClockState state = ClockState.Stopped;
        private int run;
        public TimelineCollection Children { get; private set; }

        public Storyboard() { Children = new TimelineCollection(); }

        public static void SetTarget(Timeline timeline, DependencyObject target) { timeline.Target = target; }
        public static void SetTargetProperty(Timeline element, PropertyPath path) { element.TargetProperty = path; }

        public ClockState GetCurrentState() { return state; }

        /// <summary>Completed comes through the dispatcher, as if the animation had run to its end.</summary>
        public void Begin()
        {
            state = ClockState.Active;
            int thisRun = ++run;
            // Nothing is animated: target values never change, and Duration, BeginTime,
            // FillBehavior and the children's own Completed events are ignored. Completed comes as
            // soon as the dispatcher reaches this work, leaving the state Filling even under
            // FillBehavior.Stop. Calling Begin again or Stop first drops the pending completion
            // through the run count and state check.
            Dispatcher.BeginInvoke(() =>
            {
                if (thisRun != run || state != ClockState.Active) return;
                state = ClockState.Filling;
                RaiseCompleted();
            });
        }

        public void Stop()
        {
            state = ClockState.Stopped;
        }
    }
}
