// Stand-in for the phone's devices and system services: the GPS (System.Device.Location, which
// replays a track file), touch gestures and media player (XNA), the FM radio, input events,
// HttpUtility, and the namespaces the app imports without using.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using PhoneHost;

namespace System.Device.Location
{
    public enum GeoPositionStatus { Ready, Initializing, NoData, Disabled }
    public enum GeoPositionPermission { Unknown, Granted, Denied }
    public enum GeoPositionAccuracy { Default, High }

    public class GeoCoordinate
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double HorizontalAccuracy { get; set; }

        public GeoCoordinate() : this(double.NaN, double.NaN) { }
        public GeoCoordinate(double latitude, double longitude) : this(latitude, longitude, double.NaN) { }
        public GeoCoordinate(double latitude, double longitude, double altitude)
        {
            // The stub does no range check, unlike the real GeoCoordinate, which throws
            // ArgumentOutOfRangeException for a latitude outside -90 to 90 or a longitude outside
            // -180 to 180.
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
            HorizontalAccuracy = double.NaN;
        }

        /// <summary>Two coordinates are equal when their latitude and longitude are.</summary>
        public override bool Equals(object obj)
        {
            GeoCoordinate other = obj as GeoCoordinate;
            return other != null && other.Latitude.Equals(Latitude) && other.Longitude.Equals(Longitude);
        }

        public override int GetHashCode() { return Latitude.GetHashCode() ^ Longitude.GetHashCode(); }

        public override string ToString() { return Latitude.ToString("0.00000", CultureInfo.InvariantCulture) + ", " + Longitude.ToString("0.00000", CultureInfo.InvariantCulture); }
    }

    public class GeoPosition<T>
    {
        public DateTimeOffset Timestamp { get; set; }
        public T Location { get; set; }
        public GeoPosition() { }
        public GeoPosition(DateTimeOffset timestamp, T position) { Timestamp = timestamp; Location = position; }
    }

    public class GeoPositionChangedEventArgs<T> : EventArgs
    {
        public GeoPosition<T> Position { get; private set; }
        public GeoPositionChangedEventArgs(GeoPosition<T> position) { Position = position; }
    }

    public class GeoPositionStatusChangedEventArgs : EventArgs
    {
        public GeoPositionStatus Status { get; private set; }
        public GeoPositionStatusChangedEventArgs(GeoPositionStatus status) { Status = status; }
    }

    public interface IGeoPositionWatcher<T>
    {
        GeoPosition<T> Position { get; }
        GeoPositionStatus Status { get; }
        event EventHandler<GeoPositionChangedEventArgs<T>> PositionChanged;
        event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;
        void Start();
        void Start(bool suppressPermissionPrompt);
        bool TryStart(bool suppressPermissionPrompt, TimeSpan timeout);
        void Stop();
    }

    /// <summary>
    /// The GPS receiver: Start reports Initializing, then Ready, and replays the host's track file
    /// (one fix a line: seconds from start, latitude, longitude, altitude, horizontal accuracy), each
    /// fix at its time and off the UI thread; with no track it reports NoData.
    /// </summary>
    public class GeoCoordinateWatcher : IGeoPositionWatcher<GeoCoordinate>
    {
        private int run;

        /// <summary>
        /// desiredAccuracy is ignored here, so each fix carries whatever accuracy its line in the
        /// track file gives.
        /// </summary>
        public GeoCoordinateWatcher(GeoPositionAccuracy desiredAccuracy)
        {
            Status = GeoPositionStatus.NoData;
            // Before the first fix, Position.Location is null in this stub, whereas the real
            // watcher gives GeoCoordinate.Unknown.
            Position = new GeoPosition<GeoCoordinate>();
        }

        /// <summary>
        /// Always Granted here, while on the phone it reflects whether the person allows location
        /// services.
        /// </summary>
        public GeoPositionPermission Permission { get { return GeoPositionPermission.Granted; } }
        public GeoPositionStatus Status { get; private set; }
        public GeoPosition<GeoCoordinate> Position { get; private set; }
        /// <summary>
        /// Stored but ignored, so every fix in the track raises PositionChanged. The real watcher
        /// raises it only after the position has moved by at least this many meters.
        /// </summary>
        public double MovementThreshold { get; set; }
        public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged;
        public event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;

        public void Start() { Start(false); }

        public void Start(bool suppressPermissionPrompt)
        {
            int thisRun = Interlocked.Increment(ref run);
            new Thread(() => Replay(thisRun)) { IsBackground = true }.Start();
        }

        public bool TryStart(bool suppressPermissionPrompt, TimeSpan timeout)
        {
            // Returns true at once, without waiting for a fix or for the timeout. The real
            // TryStart waits up to timeout and returns false when data acquisition has not started
            // in that time.
            Start();
            return true;
        }

        public void Stop()
        {
            Interlocked.Increment(ref run);
            SetStatus(GeoPositionStatus.Disabled);
        }

        private void Replay(int thisRun)
        {
            SetStatus(GeoPositionStatus.Initializing);
            string track = ConsoleHost.TrackFile;
            if (string.IsNullOrEmpty(track) || !File.Exists(track))
            {
                SetStatus(GeoPositionStatus.NoData);
                return;
            }
            SetStatus(GeoPositionStatus.Ready);
            DateTimeOffset start = DateTimeOffset.Now;
            foreach (string line in File.ReadLines(track))
            {
                double[] fix = line.Split(new[] { ',', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                if (fix.Length < 5) continue;
                DateTimeOffset at = start.AddSeconds(fix[0]);
                TimeSpan wait = at - DateTimeOffset.Now;
                if (wait > TimeSpan.Zero) Thread.Sleep(wait);
                if (thisRun != run) return;
                Position = new GeoPosition<GeoCoordinate>(at, new GeoCoordinate(fix[1], fix[2], fix[3]) { HorizontalAccuracy = fix[4] });
                if (PositionChanged != null) PositionChanged(this, new GeoPositionChangedEventArgs<GeoCoordinate>(Position));
            }
        }

        private void SetStatus(GeoPositionStatus status)
        {
            Status = status;
            if (StatusChanged != null) StatusChanged(this, new GeoPositionStatusChangedEventArgs(status));
        }
    }
}

namespace Microsoft.Xna.Framework
{
    /// <summary>XNA's dispatcher pump; the stand-in's XNA parts need no pumping.</summary>
    public static class FrameworkDispatcher
    {
        public static void Update() { }
    }

    public struct Vector2
    {
        public float X;
        public float Y;
        public Vector2(float x, float y) { X = x; Y = y; }
    }
}

namespace Microsoft.Xna.Framework.Input.Touch
{
    [Flags]
    public enum GestureType { None = 0, Tap = 1, DoubleTap = 2, Hold = 4, HorizontalDrag = 8, VerticalDrag = 16, FreeDrag = 32, Pinch = 64, Flick = 128, DragComplete = 256, PinchComplete = 512 }

    public struct GestureSample
    {
        public GestureType GestureType { get; private set; }
        public Vector2 Delta { get; private set; }
        public GestureSample(GestureType gestureType, Vector2 delta) : this() { GestureType = gestureType; Delta = delta; }
    }

    /// <summary>The touch screen's gesture queue; the host queues the gestures of a swipe.</summary>
    public static class TouchPanel
    {
        private static readonly Queue<GestureSample> gestures = new Queue<GestureSample>();
        public static GestureType EnabledGestures { get; set; }
        public static bool IsGestureAvailable { get { return gestures.Count > 0; } }
        public static GestureSample ReadGesture() { return gestures.Dequeue(); }

        /// <summary>Queues a drag of deltaX pixels, as far as the gestures are enabled.</summary>
        internal static void Drag(float deltaX)
        {
            foreach (GestureType type in new[] { GestureType.HorizontalDrag, GestureType.FreeDrag, GestureType.DragComplete })
                if ((EnabledGestures & type) != 0)
                    gestures.Enqueue(new GestureSample(type, type == GestureType.DragComplete ? new Vector2() : new Vector2(deltaX, 0)));
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public enum MediaState { Stopped, Playing, Paused }

    /// <summary>The phone's music player: it is stopped, so there is nothing to resume.</summary>
    public static class MediaPlayer
    {
        public static MediaState State { get { return MediaState.Stopped; } }
        public static void Resume() { }
    }
}

namespace Microsoft.Devices.Radio
{
    public enum RadioPowerMode { On, Off }

    /// <summary>The FM radio: it receives no signal.</summary>
    public class FMRadio
    {
        private static readonly FMRadio instance = new FMRadio { PowerMode = RadioPowerMode.Off };
        public static FMRadio Instance { get { return instance; } }
        public double SignalStrength { get { return 0; } }
        public RadioPowerMode PowerMode { get; set; }
    }
}

namespace System.Windows.Input
{
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public class MouseEventArgs : RoutedEventArgs { }
    public class MouseButtonEventArgs : MouseEventArgs { }

    public sealed class ManipulationDelta
    {
        public Point Translation { get; internal set; }
    }

    public sealed class ManipulationCompletedEventArgs : RoutedEventArgs
    {
        public ManipulationDelta TotalManipulation { get; private set; }
        internal ManipulationCompletedEventArgs(Point translation) { TotalManipulation = new ManipulationDelta { Translation = translation }; }
    }
}

namespace System.Net
{
    public static class HttpUtility
    {
        public static string UrlEncode(string url) { return WebUtility.UrlEncode(url); }
    }
}

// The app's files import these namespaces and use none of their types.
namespace System.Windows.Ink { public class StrokeCollection { } }
namespace System.Windows.Documents { public class LineBreak { } }
namespace System.Windows.Media.Effects { public class Effect { } }
