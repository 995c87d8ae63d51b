/*
 * Holds a map pin's coordinate, icon and type name; Clone makes a new pin at a given coordinate
 * that keeps this pin's icon and type name.
 */
using System;
using System.Device.Location;

namespace RennoTro.Models
{
    public class PushpinModel
    {
        public GeoCoordinate Location { get; set; }

        public Uri Icon { get; set; }

        public string TypeName { get; set; }

        /// <summary>
        /// The copy refers to the same Icon Uri object; only Location is replaced.
        /// </summary>
        public PushpinModel Clone(GeoCoordinate location)
        {
            return new PushpinModel
                {
                    Location = location,
                    TypeName = TypeName,
                    Icon = Icon,
                };
        }
    }
}
