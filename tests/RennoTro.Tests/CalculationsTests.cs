using System.Device.Location;
using Xunit;

namespace RennoTro.Tests
{
    /// <summary>
    /// Settings.Units is static, so every test class that sets it shares this collection, and xUnit
    /// runs those classes one after another.
    /// </summary>
    [Collection("App statics")]
    public class CalculationsTests
    {
        [Fact]
        public void FormattersShowMetricUnits()
        {
            Settings.Units = 0;
            Assert.Equal("70.0 kg", Calculations.KiloToUnit(70));
            Assert.Equal("70.0", Calculations.KiloToUnit(70, false));
            Assert.Equal("180.0 cm", Calculations.CmToUnit(180));
            Assert.Equal("2.50 km", Calculations.MetersToUnit(2500));
            Assert.Equal("412 m", Calculations.MetersToAlt(412.4));
            Assert.Equal("-", Calculations.MetersToAlt(double.NaN));
            Assert.Equal("12.5 km/h", Calculations.KphToUnit(12.5));
        }

        [Fact]
        public void FormattersShowImperialUnits()
        {
            Settings.Units = 1;
            try
            {
                Assert.Equal("154.3 lb", Calculations.KiloToUnit(70));
                Assert.Equal("5.9", Calculations.CmToUnit(180, false));
                Assert.Equal("1.55 mi", Calculations.MetersToUnit(2500));
                Assert.Equal("328 ft", Calculations.MetersToAlt(100));
                Assert.Equal("6.2 mph", Calculations.KphToUnit(10));
                // 12 km/h is about 7.456 mph, and 60 / 7.456 ≈ 8.047 min, which shows as 08:03.
                Assert.Equal("08:03 min", Calculations.KphToPace(12));
            }
            finally
            {
                Settings.Units = 0;
            }
        }

        [Fact]
        public void TimesShowMinutesBelowAnHourAndHoursAbove()
        {
            Settings.Units = 0;
            Assert.Equal("01:05 min", Calculations.SecToTime(65));
            // 3605999 ms is 1:00:05.999; the fraction is cut off, not rounded.
            Assert.Equal("1:00:05 h", Calculations.MSToTime(3605999));
            Assert.Equal("05:00 min", Calculations.KphToPace(12));
            // 0.6 km/h is 100 min per km, which shows as 1:40:00.
            Assert.Equal("1:40:00 h", Calculations.KphToPace(0.6));
            // 0.05 km/h would be 1200 min per km; that pace shows as zero.
            Assert.Equal("00:00 min", Calculations.KphToPace(0.05));
            Assert.Equal(System.TimeSpan.Zero, Calculations.KphToPaceTS(0.05));
        }

        [Fact]
        public void DistanceBetweenCoordinatesIsInMetres()
        {
            // One degree of latitude is 60 nautical miles × 1852 m = 111120 m.
            Assert.Equal(111120, Calculations.Distance(new GeoCoordinate(47, 8), new GeoCoordinate(48, 8)), 0);
            Assert.Equal(0, Calculations.Distance(new GeoCoordinate(47, 8), new GeoCoordinate(47, 8)));
        }

        [Fact]
        public void NauticalMilesAndMetresConvertToMilesAndInches()
        {
            Assert.Equal(1.151, Calculations.NmToMiles(1), 3);
            Assert.Equal(39.3701, Calculations.MetersToInches(1), 4);
        }
    }
}
