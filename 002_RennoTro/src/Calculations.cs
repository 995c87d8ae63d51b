/*
 * Converts GPS positions into a distance in meters and formats weights, lengths, altitudes,
 * speeds, paces and durations as display strings with localized unit labels. Every formatter reads
 * Settings.Units on each call: 0 gives metric output, 1 gives imperial, and any other value falls
 * through to an empty string. The plain numeric converters are shared by those formatters, and the
 * pace methods invert a speed into the time taken per kilometre or per mile.
 */
using System;
using System.Device.Location;

namespace RennoTro
{
    public class Calculations
    {
        public static double Distance(GeoCoordinate coor1, GeoCoordinate coor2)
        {
            double nLat1 = coor1.Latitude;
            double nLat2 = coor2.Latitude;
            double nLon1 = coor1.Longitude;
            double nLon2 = coor2.Longitude;

            // Identical points return 0 before the formula runs, so Acos is never handed an
            // argument that rounding has pushed just above 1, which would give NaN.
            if (nLat1 == nLat2 && nLon1 == nLon2)
                return 0;

            double dist;
            double RADIAN = 0.017453292519943295;        //Radians for 1 degree = PI/180  

            nLat1 *= RADIAN;
            nLat2 *= RADIAN;
            nLon1 *= RADIAN;
            nLon2 *= RADIAN;

            // Acos yields the central angle in radians. Dividing by RADIAN turns it into degrees,
            // and multiplying by 60 gives arc minutes, which equal nautical miles. For example,
            // two points one degree of latitude apart on one meridian give 60 nm, which is 111,120
            // m after NmToMeters.
            dist = 60 * ((
              System.Math.Acos(
                System.Math.Sin(nLat1) * System.Math.Sin(nLat2) +
                System.Math.Cos(nLat1) * System.Math.Cos(nLat2) *
                System.Math.Cos(nLon2 - nLon1))) / RADIAN);

            try
            {
                return NmToMeters(dist);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Formats to one decimal place. With Units 1 the value becomes pounds, so 10 kg shows as
        /// "22.0" followed by the pound label. When withUnit is false the label is left off.
        /// </summary>
        public static string KiloToUnit(double kilo, bool withUnit = true)
        {
            if (withUnit)
            {
                if (Settings.Units == 0)
                    return kilo.ToString("0.0") + " " + lang.AppResources.kg;
                else if (Settings.Units == 1)
                {
                    double pounds = KiloToPounds(kilo);
                    return pounds.ToString("0.0") + " " + lang.AppResources.lb;
                }
            }
            else
            {
                if (Settings.Units == 0)
                    return kilo.ToString("0.0");
                else if (Settings.Units == 1)
                    return KiloToPounds(kilo).ToString("0.0");
            }

            return "";
        }

        public static double KiloToPounds(double kilo)
        {
            return kilo * 2.20462262;
        }

        /// <summary>
        /// Imperial output first turns centimetres into meters and then into feet, so 30.48 cm
        /// becomes "1.0" followed by the feet label.
        /// </summary>
        public static string CmToUnit(double cm, bool withUnit = true)
        {
            if (withUnit)
            {
                if (Settings.Units == 0)
                    return cm.ToString("0.0") + " " + lang.AppResources.cm;
                else if (Settings.Units == 1)
                {
                    double feet = MetersToFeet(cm / 100);
                    return feet.ToString("0.0") + " " + lang.AppResources.feet;
                }
            }
            else
            {
                if (Settings.Units == 0)
                    return cm.ToString("0.0");
                else if (Settings.Units == 1)
                    return MetersToFeet(cm / 100).ToString("0.0");
            }

            return "";
        }

        /// <summary>
        /// Shows two decimals in kilometres or miles. For example, 1609 m gives 0.99979 miles,
        /// which displays as "1.00".
        /// </summary>
        public static string MetersToUnit(double metres)
        {
            if (Settings.Units == 0)
            {
                double kms = MetersToKM(metres);
                return kms.ToString("0.00") + " " + lang.AppResources.km;
            }
            else if (Settings.Units == 1)
            {
                double miles = MetersToMiles(metres);
                return miles.ToString("0.00") + " " + lang.AppResources.mile;
            }

            return "";
        }

        /// <summary>
        /// A NaN altitude shows as "-". Other values are rounded to whole meters or whole feet.
        /// </summary>
        public static string MetersToAlt(double metres)
        {
            if (double.IsNaN(metres))
                return "-";

            if (Settings.Units == 0)
                return metres.ToString("0") + " " + lang.AppResources.meter;
            else if (Settings.Units == 1)
            {
                double feet = MetersToFeet(metres);
                return feet.ToString("0") + " " + lang.AppResources.feet;
            }

            return "";
        }

        public static string KphToUnit(double kph)
        {
            if (Settings.Units == 0)
                return kph.ToString("0.0") + " " + lang.AppResources.kph;
            else if (Settings.Units == 1)
            {
                // The km-to-miles factor works unchanged on speeds, because both units share the
                // per-hour part.
                double mph = KmToMiles(kph);
                return mph.ToString("0.0") + " " + lang.AppResources.mph;
            }

            return "";

        }

        public static double KnotsToMph(double Knots)
        {
            return Knots * 1.151;
        }

        public static double KnotsToKph(double Knots)
        {
            return Knots * 1.852;
        }

        public static double MetersToFeet(double metres)
        {
            return metres * 3.280839895013122;
        }

        public static double MetersToInches(double metres)
        {
            return metres * 39.37007874015748;
        }

        public static double MetersToYards(double metres)
        {
            return (metres * 1.0936132983377087);
        }

        public static double MetersToKM(double metres)
        {
            return metres * 0.001;
        }

        public static double MetersToCm(double metres)
        {
            return metres * 100;
        }

        public static double MetersToMm(double metres)
        {
            return metres * 1000;
        }

        public static double MetersToMiles(double metres)
        {
            return metres * 0.00062137119223733473;
        }

        public static double KmToMiles(double km)
        {
            return km * 0.62137119223733473;
        }

        public static double NmToMeters(double nm)
        {
            return nm * 1852;
        }

        public static double NmToMiles(double nm)
        {
            return nm * 1.151;
        }

        /// <summary>
        /// The hours part is shown only when it is non-zero, and the label reads hour or minute to
        /// match. TimeSpan.Hours wraps at 24 and days are not shown, so 90000 s (25 h) displays as
        /// "1:00:00".
        /// </summary>
        public static string SecToTime(int sec)
        {
            System.TimeSpan timeSpan = new System.TimeSpan(0, 0, sec);

            string time = "";

            if (timeSpan.Hours > 0)
                time = timeSpan.Hours.ToString() + ":";

            time += timeSpan.Minutes.ToString("00") + ":";
            time += timeSpan.Seconds.ToString("00");

            if (timeSpan.Hours > 0)
                time += " " + lang.AppResources.hour;
            else
                time += " " + lang.AppResources.minute;

            return time;
        }

        public static string MSToTime(long ms)
        {
            // Integer division truncates, so 1999 ms becomes 1 s.
            return SecToTime((int)(ms / 1000));
        }

        /// <summary>
        /// Returns the time needed per kilometre, or per mile in imperial mode. Speeds below 0.1
        /// return a zero pace instead of dividing by a near-zero value.
        /// </summary>
        public static string KphToPace(double Kph)
        {
            if (Kph < 0.1)
                return "00:00 " + lang.AppResources.minute;

            if (Settings.Units == 1)
                Kph = KmToMiles(Kph);

            // Seconds per unit of distance, rounded to the nearest second when the TimeSpan is
            // built. For example, 12 kph gives 300 s, shown as "05:00". A pace above one hour
            // switches to the h:mm:ss form.
            double pace = 3600 / Kph;

            TimeSpan timeSpan = new TimeSpan(0, 0, (int)(pace + 0.5));

            if (pace > 3600)
            {
                return timeSpan.Hours.ToString() + ":" + timeSpan.Minutes.ToString("00") + ":" + timeSpan.Seconds.ToString("00") + " " + lang.AppResources.hour;
            }
            else
            {
                return timeSpan.Minutes.ToString("00") + ":" + timeSpan.Seconds.ToString("00") + " " + lang.AppResources.minute;
            }
        }

        /// <summary>
        /// Uses the same pace calculation as KphToPace but returns the TimeSpan itself rather than
        /// a formatted string.
        /// </summary>
        public static TimeSpan KphToPaceTS(double Kph)
        {
            if (Kph < 0.1)
                return new TimeSpan(0, 0, 0);

            if (Settings.Units == 1)
                Kph = KmToMiles(Kph);

            double pace = 3600 / Kph;
            return new TimeSpan(0, 0, (int)(pace + 0.5));
        }
    }
}
