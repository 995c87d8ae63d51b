/*
 * Holds the state of one tracked activity session: name, date, rounds, recorded GPS positions,
 * running totals and maxima. A static CurrentSession field holds one session for shared access.
 * Elapsed time adds a stopwatch's running time to a stored offset in seconds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Device.Location;
using RennoTro.lang;

namespace RennoTro
{
    public class Session
    {
        public string LiveID = "";
        public string SessionName = AppResources.newsession;
        public string SessionID = "";
        public DateTime Date = new DateTime();
        public List<Round> Rounds = new List<Round>();
        public List<GeoPosition<GeoCoordinate>> geoPositions;
        public double Distance;
        /// <summary>
        /// Left null until assigned; ElapsedTime then counts only AddSeconds.
        /// </summary>
        public Stopwatch stopWatch;
        public long AddSeconds;
        public double Calories;
        public Activities Activity;
        public double MaxSpeed;
        public double MaxAltitude;
        public double MaxSpeedRound;
        public double MaxAltitudeRound;
        public double RemoveCalories;
        public double RemoveDistance;
        public long RemoveElapsedTime;

        public enum Activities
        {
            running,
            bicycling,
            rollerblading,
            walking,
            skiing,
            snowshoeing,
            swimming,
            hiking,
            other
        }

        public static Session CurrentSession;

        /// <summary>
        /// Result is in milliseconds, e.g. AddSeconds 90 with the stopwatch at 5000 ms gives 95000,
        /// or 90000 when stopWatch is null.
        /// </summary>
        public long ElapsedTime
        {
            get
            {
                if (stopWatch == null)
                    return AddSeconds * 1000;
                
                return stopWatch.ElapsedMilliseconds + AddSeconds * 1000;
            }
        }
    }
}
