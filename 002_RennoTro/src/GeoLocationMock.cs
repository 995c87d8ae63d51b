/*
 * Simulates a location watcher that replays scripted coordinates on a timer. GeoLocationMock
 * implements the watcher interface and drives a System.Threading.Timer: each tick asks the
 * subclass to produce a position, which the subclass reports back through UpdateLocation, and then
 * the timer is rescheduled with the subclass's next interval. EventListGeoLocationMock supplies
 * those positions and delays from a looping list of GeoCoordinateEventMock entries, whose
 * constructors generate an altitude that drifts across instances. Status starts at Ready, turns
 * Initializing on the first tick and returns to Ready when a changed position arrives.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Threading;

namespace RennoTro
    {
    public abstract class GeoLocationMock : IGeoPositionWatcher<GeoCoordinate>
        {
        /// <summary>
        /// Holds the last reported position; it is only ever replaced with a new object, in
        /// UpdateLocation, when the point changes.
        /// </summary>
        private GeoPosition<GeoCoordinate> _current;
        private Timer _timer;

        public GeoLocationMock()
            {
            _current = new GeoPosition<GeoCoordinate>();
            this.Status = GeoPositionStatus.Ready;
            RaiseStatusChanged();
            }

        protected abstract TimeSpan GetNextInterval();

        protected abstract void StartGetCurrentPosition();

        private void RaiseStatusChanged()
            {
            GeoPositionStatusChangedEventArgs args = new GeoPositionStatusChangedEventArgs(Status);
            if (StatusChanged != null)
                StatusChanged(this, args);
            }

        private void RaisePositionChanged()
            {
            GeoPositionChangedEventArgs<GeoCoordinate> args =
                new GeoPositionChangedEventArgs<GeoCoordinate>(_current);

            if (PositionChanged != null)
                PositionChanged(this, args);
            }

        #region IGeoPositionWatcher<GeoCoordinate> Members

        public GeoPositionPermission Permission
            {
            get
                {
                return GeoPositionPermission.Granted;
                }
            }

        public GeoPosition<GeoCoordinate> Position
            {
            get { return _current; }
            }

        public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged;

        public void Start(bool suppressPermissionPrompt)
            {
            Start();
            }

        public void Start()
            {
            var interval = GetNextInterval();
            // The timer fires first after the first interval, not immediately; each callback then
            // reschedules with a fresh interval. A timer from an earlier start is dropped.
            if (_timer != null)
                _timer.Dispose();
            _timer = new Timer(OnTimerCallback, null, interval, interval);
            }

        public GeoPositionStatus Status
            {
            get;
            protected set;
            }

        public event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;


        public void Stop()
            {
            // Change(-1, -1) halts callbacks but keeps the timer, so a later Start disposes it and
            // creates a new one.
            _timer.Change(-1, -1);
            this.Status = GeoPositionStatus.Disabled;
            RaiseStatusChanged();
            }

        /// <summary>
        /// Both arguments are ignored; the watcher starts and the result is always true.
        /// </summary>
        public bool TryStart(bool suppressPermissionPrompt, TimeSpan timeout)
            {
            Start();
            return true;
            }

        #endregion

        /// <summary>
        /// Runs on a thread-pool thread, so StatusChanged and PositionChanged handlers run off the
        /// UI thread. GetNextInterval is called after StartGetCurrentPosition, so the list mock
        /// reads the delay of the event it will report next.
        /// </summary>
        public void OnTimerCallback(object state)
            {
            try
                {
                if (Status == GeoPositionStatus.Ready)
                    {
                    Status = GeoPositionStatus.Initializing;
                    RaiseStatusChanged();
                    }
                this.StartGetCurrentPosition();
                var interval = GetNextInterval();
                _timer.Change(interval, interval);
                }
            catch (Exception)
                {
                throw;
                }
            }

        protected void UpdateLocation(double longitude, double latitude, double altitude)
            {
            GeoCoordinate point = new GeoCoordinate(latitude, longitude, altitude);
            Random rnd = new Random();
            // Accuracy is a random whole number from 1 to 99, since Next's upper bound is
            // exclusive.
            point.HorizontalAccuracy = rnd.Next(1, 100);
            //changes goes to the events
            if (!point.Equals(_current.Location))
                {
                // A repeated identical point raises no event; a new point becomes the position,
                // stamped with the current time.
                _current = new GeoPosition<GeoCoordinate>(DateTimeOffset.Now, point);
                if (this.Status != GeoPositionStatus.Ready)
                    {
                    Status = GeoPositionStatus.Ready;
                    RaiseStatusChanged();
                    }
                RaisePositionChanged();
                }
            }
        }

    public class GeoCoordinateEventMock
        {
        /// <summary>
        /// Shared by every instance; -1 means no instance has been built yet, which selects the
        /// fresh 300 to 999 range.
        /// </summary>
        static double lastAltitude = -1;
        public GeoCoordinateEventMock()
            {
            Thread.Sleep(2);
            // The seed mixes the tick count with the previous altitude.
            Random rnd = new Random(Environment.TickCount + (int)lastAltitude);
            if (lastAltitude < 0)
                {
                Altitude = rnd.Next(300, 1000);
                }
            else
                {
                // Random walk: from 500 the next altitude is 498 to 503, so the sequence drifts
                // upward on average.
                Altitude = rnd.Next((int)lastAltitude - 2, (int)lastAltitude + 4);
                }
            lastAltitude = Altitude;
            }
        public double Longitude { get; set; }

        public double Latitude { get; set; }

        public double Altitude;

        public TimeSpan Time { get; set; }
        }

    public class EventListGeoLocationMock : GeoLocationMock
        {
        List<GeoCoordinateEventMock> events;
        int currentEventId;
        public EventListGeoLocationMock(IEnumerable<GeoCoordinateEventMock> events)
            {
            // The source sequence is copied, so later changes to it do not affect replay; the list
            // must hold at least one event for Current's modulo.
            this.events = new List<GeoCoordinateEventMock>(events);
            this.currentEventId = 0;
            }

        private GeoCoordinateEventMock Current
            {
            get
                {
                // The index wraps, so the list repeats: with three events, id 4 reads events[1].
                return this.events[currentEventId % this.events.Count];
                }
            }

        protected override void StartGetCurrentPosition()
            {
            this.UpdateLocation(
                Current.Longitude,
                Current.Latitude,
                Current.Altitude);
            currentEventId++;
            }

        protected override TimeSpan GetNextInterval()
            {
            // Each event's Time is the delay before that event is reported: with times of 2s and
            // 5s, event 0 is reported 2s after Start and event 1 at 7s.
            return Current.Time;
            }
        }
    }
