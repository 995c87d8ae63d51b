/*
 * Tests small app parts one by one, in this process rather than through a console run. The parts
 * are the looping position mock, the brush converters, the pushpin clone, the shared localized
 * strings, the timer service, the visual tree helper and the tile controls. The class sits in the
 * "App statics" collection, so xUnit runs it apart from other classes in that collection, which
 * matters because one test may create and then reuse the process-wide Application.Current.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ElementLibrary;
using RennoTro.Converters;
using RennoTro.lang;
using RennoTro.Models;
using Xunit;

namespace RennoTro.Tests
{
    /// <summary>The app's small public parts, in this process (job 17).</summary>
    [Collection("App statics")]
    public class PartsTests
    {
        [Fact]
        public void EventListMockReplaysChangedPointsInALoopAndReportsStatus()
        {
            // Three points with latitudes 47.1, 47.1 and 47.2, each longitude being latitude minus
            // 38.6 (47.1 gives 8.5), and 40 ms per step, so a full loop takes well under the 5 s
            // wait below.
            var points = new[] { 47.1, 47.1, 47.2 }.Select(lat => new GeoCoordinateEventMock { Latitude = lat, Longitude = lat - 38.6, Time = TimeSpan.FromMilliseconds(40) }).ToList();
            var mock = new EventListGeoLocationMock(points);
            var seen = new List<GeoCoordinate>();
            var statuses = new List<GeoPositionStatus>();
            // Events arrive on another thread, so both handlers take the same lock on seen, and
            // the asserts below read under that lock too.
            mock.PositionChanged += (sender, e) => { lock (seen) seen.Add(e.Position.Location); };
            mock.StatusChanged += (sender, e) => { lock (seen) statuses.Add(e.Status); };
            // Before Start, the mock already reports Ready.
            Assert.Equal(GeoPositionStatus.Ready, mock.Status);
            mock.Start();
            // Waits up to 5000 ms for at least three position reports; SpinUntil returns false on
            // timeout, which fails the test.
            Assert.True(SpinWait.SpinUntil(() => { lock (seen) return seen.Count >= 3; }, 5000));
            mock.Stop();
            lock (seen)
            {
                // The repeated point is no change: A, B, then A again as the list loops.
                Assert.Equal(new[] { 47.1, 47.2, 47.1 }, seen.Take(3).Select(p => p.Latitude));
                // Checks that the altitudes of the first two reports come from source points 0 and
                // 2, and that the first report's longitude equals point 0's longitude.
                Assert.Equal(new[] { points[0].Altitude, points[2].Altitude, points[0].Longitude }, seen.Take(2).Select(p => p.Altitude).Append(seen[0].Longitude));
                Assert.All(seen, p => Assert.InRange(p.HorizontalAccuracy, 1, 99));
                // Only the first two statuses and the last one are compared, so any statuses in
                // between do not matter; Disabled comes from Stop.
                Assert.Equal(new[] { GeoPositionStatus.Initializing, GeoPositionStatus.Ready, GeoPositionStatus.Disabled }, statuses.Take(2).Append(statuses.Last()));
            }
            Assert.Equal(GeoPositionStatus.Disabled, mock.Status);
        }

        [Fact]
        public void ColorToBrushConverterMakesSolidBrushesOneWay()
        {
            var converter = new ColorToBrushConverter();
            Color color = Color.FromArgb(255, 30, 144, 255);
            // A non-null colour comes back as a SolidColorBrush with the same colour.
            Assert.Equal(color, ((SolidColorBrush)converter.Convert(color, typeof(Brush), null, null)).Color);
            Assert.Null(converter.Convert(null, typeof(Brush), null, null));
            // Converting back is not supported and throws.
            Assert.Throws<NotSupportedException>(() => converter.ConvertBack(new SolidColorBrush(color), typeof(Color), null, null));
        }

        [Fact]
        public void ClonedPushpinKeepsItsTypeWhoseBrushComesFromTheResources()
        {
            var icon = new Uri("/gfx/pin.png", UriKind.Relative);
            var start = new PushpinModel { Location = new GeoCoordinate(47, 8), Icon = icon, TypeName = "JobStart" };
            var there = new GeoCoordinate(48, 9);
            // Clone takes the new location and keeps the same Icon object.
            PushpinModel clone = start.Clone(there);
            Assert.NotSame(start, clone);
            Assert.Same(there, clone.Location);
            Assert.Same(icon, clone.Icon);
            // It needs Application.Current: a plain Application (not App) when there is none.
            Thread make = new Thread(() => new Application());
            // WPF allows one Application per AppDomain, so one is created only when none exists;
            // Join waits until Application.Current is set.
            if (Application.Current == null) { make.Start(); make.Join(); }
            Brush red = new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));
            // The converter looks up the key made of the type name plus "Brush", here
            // "JobStartBrush", in the application resources.
            Application.Current.Resources["JobStartBrush"] = red;
            var converter = new PushpinTypeBrushConverter();
            Assert.Same(red, converter.Convert(clone.TypeName, typeof(Brush), null, null));
            // An unknown type name has no resource, so the converter falls back to the shared
            // DefaultBrush.
            Assert.Same(PushpinTypeBrushConverter.DefaultBrush, converter.Convert("NoSuchType", typeof(Brush), null, null));
        }

        [Fact]
        public void LocalizedStringsShareOneResourceSetForBindings()
        {
            var strings = new LocalizedStrings();
            // Two separate instances hand out the very same resource object.
            Assert.Same(strings.Localizedresources, new LocalizedStrings().Localizedresources);
            // As a binding reads Path=Localizedresources.newsession.
            Assert.Equal("New session", typeof(AppResources).GetProperty("newsession").GetValue(strings.Localizedresources));
        }

        [Fact]
        public void XnaDispatcherServiceRunsItsTimerBetweenStartAndStop()
        {
            IApplicationService service = new XNAFrameworkDispatcherService();
            // Reads the private field frameworkDispatcherTimer by reflection, so renaming that
            // field breaks this test.
            var timer = (DispatcherTimer)service.GetType().GetField("frameworkDispatcherTimer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(service);
            Assert.False(timer.IsEnabled);
            service.StartService(new ApplicationServiceContext());
            Assert.True(timer.IsEnabled);
            service.StopService();
            Assert.False(timer.IsEnabled);
        }

        [Fact]
        public void TreeHelpersListVisualAncestorsNearestFirst()
        {
            var root = new Grid();
            var border = new Border();
            var text = new TextBlock();
            root.Children.Add(border);
            border.Child = text;
            // TreeHelpers is found by name in the app assembly and its static method is invoked
            // with a null target.
            MethodInfo ancestors = typeof(App).Assembly.GetType("RennoTro.TreeHelpers").GetMethod("GetVisualAncestors");
            // Ancestors of text come nearest first, border and then root; the root has none, so
            // the result is empty.
            Assert.Equal(new FrameworkElement[] { border, root }, (IEnumerable<FrameworkElement>)ancestors.Invoke(null, new object[] { text }));
            Assert.Empty((IEnumerable<FrameworkElement>)ancestors.Invoke(null, new object[] { root }));
        }

        [Fact]
        public void TileControlsTakeTheirValuesAndKeepTheLastTitle()
        {
            var tile = new Element("elDistance", "distance:", "0.37", "km");
            var round = new RoundElement("r0", "Lap 1", "01:00", "0.2 km", "6 kcal", "12 km/h", "05:00");
            var session = new SessionElement("se0", "Morning run", "running - 30:00 min");
            // Element takes name, title, content and third line in that order, and has a fixed
            // size of 221 by 100.
            Assert.Equal(new object[] { "elDistance", "distance:", "0.37", "km", 221.0, 100.0 }, new object[] { tile.Name, tile.Title, tile.Content, tile.ThirdLine, tile.Width, tile.Height });
            // RoundElement leaves Content empty; its five trailing arguments go to Time, Distance,
            // Calories, Speed and Pace.
            Assert.Equal(new object[] { "r0", "Lap 1", "", "01:00", "0.2 km", "6 kcal", "12 km/h", "05:00", 442.0, 90.0 },
                new object[] { round.Name, round.Title, round.Content, round.Time, round.Distance, round.Calories, round.Speed, round.Pace, round.Width, round.Height });
            Assert.Equal(new object[] { "se0", "Morning run", "running - 30:00 min", 400.0, 80.0 }, new object[] { session.Name, session.Title, session.Content, session.Width, session.Height });
            // Chained assignment sets all three titles; setting "two" twice afterwards must still
            // leave "two".
            tile.Title = round.Title = session.Title = "one";
            tile.Title = round.Title = session.Title = "two";
            tile.Title = "two";
            Assert.Equal(new[] { "two", "two", "two" }, new[] { tile.Title, round.Title, session.Title });
        }
    }
}
