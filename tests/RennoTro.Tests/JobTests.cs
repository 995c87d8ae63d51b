using System;
using System.Device.Location;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace RennoTro.Tests
{
    /// <summary>DESIGN.md's jobs done as a person does them; the classes run in parallel.</summary>
    public abstract class JobTests
    {
        /// <summary>
        /// Shared by every job test class, so at most four phone runs go at once however many
        /// classes run in parallel.
        /// </summary>
        internal static readonly SemaphoreSlim Slots = new SemaphoreSlim(4);
        internal static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        internal static async Task<string[]> Run(PhoneRun phone, params string[] commands)
        {
            await Slots.WaitAsync();
            try
            {
                string printed = await Task.Run(() => phone.Run(commands));
                // Element 0 is the whole printout; each "[screen Name]" header with its
                // two-space-indented lines follows in order, so s[1] answers the first "screen"
                // command.
                return new[] { printed }.Concat(Regex.Matches(printed, @"\[screen \w+\]\n(  .*\n)*").Select(m => m.Value)).ToArray();
            }
            finally { Slots.Release(); }
        }

        /// <summary>What NAME shows (null: not shown); Num: a tile's main line or a label as a number, mm:ss in seconds.</summary>
        internal static string On(string screen, string name)
        {
            Match m = Regex.Match(screen, "^  " + name + ": (.*)$", RegexOptions.Multiline);
            return m.Success ? m.Groups[1].Value.TrimEnd() : null;
        }

        internal static double Num(string screen, string name)
        {
            string text = On(screen, name);
            // A tile reads "label: | value | unit", or "label: | lap | total unit" for laps; the
            // part after the first " | " is used. For example "elapsed time: | 01:00 | 02:00 min"
            // gives "01:00".
            text = text.Contains(" | ") ? text.Split(" | ")[1] : text;
            Match t = Regex.Match(text, @"^(\d+):(\d\d)");
            // "08:03 min" gives 483 seconds; other text gives its first signed decimal number.
            return t.Success ? int.Parse(t.Groups[1].Value) * 60 + int.Parse(t.Groups[2].Value) : double.Parse(Regex.Match(text, @"-?\d+(\.\d+)?").Value, Inv);
        }

        /// <summary>
        /// Puts the map centre into the same "pin at lat, lon" form as a pin line, so the two
        /// compare as strings.
        /// </summary>
        internal static string Center(string screen) => "pin at " + Regex.Match(On(screen, "mapMain"), @"map at ([^,]+, [^,]+),").Groups[1].Value;

        /// <summary>
        /// Overwrites the whole settings file, dropping any other stored setting; each line is key,
        /// type and value split by tabs.
        /// </summary>
        internal static void MetersUsed(PhoneRun phone, string meters) => File.WriteAllText(phone.StorageFile("__ApplicationSettings"), "MetersUsed\tSystem.Double\t" + meters + "\n");

        /// <summary>
        /// Null when the key is not stored.
        /// </summary>
        internal static string Setting(PhoneRun phone, string key) =>
            File.ReadLines(phone.StorageFile("__ApplicationSettings")).Select(l => l.Split('\t')).Where(p => p[0] == key).Select(p => p[2]).FirstOrDefault();

        /// <summary>
        /// No folder gives an empty array, so Assert.Single fails instead of throwing.
        /// </summary>
        internal static string[] Dats(PhoneRun phone, string dir) => Directory.Exists(phone.StorageFile(dir)) ? Directory.GetFiles(phone.StorageFile(dir), "*.dat") : new string[0];

        /// <summary>
        /// Throws when the key is missing.
        /// </summary>
        internal static string Dat(string file, string key) => File.ReadLines(file).First(l => l.StartsWith(key + "=")).Substring(key.Length + 1);
    }

    public class GpsJobTests : JobTests
    {
        [Fact]
        public async Task StatusIconAndPositionTilesFollowTheFixes()
        {
            using PhoneRun phone = new PhoneRun();
            // Fixes come at 0, 1, 2 and 6 s; the last one jumps away and has accuracy 70 instead
            // of 8, which turns the icon from gps5 to gps1.
            File.WriteAllLines(phone.StorageFile("track.txt"), new[] { "0,47.1,8.5,500,8", "1,47.1001,8.5001,501,8", "2,47.1002,8.5002,502,8", "6,47.2,8.6,620,70" });
            phone.Env["PHONE_GPS_TRACK"] = phone.StorageFile("track.txt");
            File.WriteAllText(phone.StorageFile("__ApplicationSettings"), "DisplayLatitude\tSystem.Boolean\tTrue\nDisplayLongitude\tSystem.Boolean\tTrue\n");
            string[] s = await Run(phone, "ok", "screen", "wait 3.5", "swipe left", "wait 0.5", "screen", "wait 5", "screen");
            // s[1] is taken before any fix arrives.
            Assert.Equal("GPS: off", On(s[1], "txtGPSStatus"));
            Assert.Equal(new[] { "GPS: on", "image gps5.png", "latitude: | 47.10020°", "longitude: | 8.50020°", "altitude: | 502 | m" },
                new[] { "txtGPSStatus", "imgGPS", "elLatitude", "elLongitude", "elAltitude" }.Select(n => On(s[2], n)));
            Assert.True(Num(s[2], "elCurSpeed") > 0);
            Assert.Equal(new[] { "image gps1.png", "latitude: | 47.20000°", "longitude: | 8.60000°", "altitude: | 620 | m" },
                new[] { "imgGPS", "elLatitude", "elLongitude", "elAltitude" }.Select(n => On(s[3], n)));
        }
    }

    public class TrainingJobTests : JobTests
    {
        [Fact]
        public async Task StartStopShowsTotalsSavesSessionAndPins()
        {
            using PhoneRun phone = new PhoneRun();
            string[] s = await Run(phone, "ok", "wait 2", "tap btnStart", "wait 8", "tap btnStop", "swipe left", "wait 0.5", "screen", "tap btnDockMap", "screen");
            // The run waits 8 s between start and stop; the range leaves slack for timing.
            Assert.InRange(Num(s[1], "elElTime"), 7, 10);
            Assert.True(Num(s[1], "elCalories") > 0);
            string dat = Assert.Single(Dats(phone, "Sessions"));
            Assert.InRange(int.Parse(Dat(dat, "elapsedtime")), 7, 10);
            string[] fixes = File.ReadAllLines(Path.ChangeExtension(dat, ".gps"));
            Assert.InRange(fixes.Length, 6, 10);
            // The distance is the sum of the steps between the fixes; the speed the mean of the last (up to 10) steps' speeds.
            var at = fixes.Select(f => f.Split(',')).Select(p => (Time: DateTime.ParseExact(p[0].Substring(0, 17), "yyyyMMddHHmmssfff", Inv),
                Place: new GeoCoordinate(double.Parse(p[1], Inv), double.Parse(p[2], Inv)))).ToArray();
            double[] steps = at.Skip(1).Select((b, i) => Calculations.Distance(at[i].Place, b.Place)).ToArray();
            // Metres per step over that step's hours give km/h.
            double[] kmh = steps.Select((m, i) => m / 1000 / (at[i + 1].Time - at[i].Time).TotalHours).ToArray();
            Assert.InRange(double.Parse(Dat(dat, "distance"), Inv), steps.Sum() - 0.01, steps.Sum() + 0.01);
            Assert.Equal(steps.Sum() / 1000, Num(s[1], "elDistance"), 2);
            // The mean of the last ten step speeds, or of all of them when there are fewer.
            double speed = kmh.Skip(Math.Max(0, kmh.Length - 10)).Average();
            Assert.InRange(Num(s[1], "elCurSpeed"), speed - 0.1, speed + 0.1);
            // A pin shows the fix's latitude and longitude with five decimals.
            Func<string, string> pin = line => "pin at " + string.Join(", ", line.Split(',').Skip(1).Take(2).Select(v => double.Parse(v, Inv).ToString("0.00000", Inv)));
            Assert.Equal(new[] { pin(fixes.First()), pin(fixes.Last()) }, new[] { On(s[2], "ppStart"), On(s[2], "ppEnd") });
        }

        /// <summary>A fix with 600 m accuracy 1.1 km off adds no distance or speed; a 15 s pause adds no calories.</summary>
        [Fact]
        public async Task PoorFixAndPauseAddNothing()
        {
            using PhoneRun phone = new PhoneRun();
            // Forty fixes 1 s apart, each 0.000036° further north, about 4 m, or 14.4 km/h, which
            // is why maxspeed must fall between 10 and 20. Fix 6 jumps to 47.01 with accuracy 600.
            File.WriteAllLines(phone.StorageFile("track.txt"), Enumerable.Range(0, 40).Select(i => i + "," + (i == 6 ? "47.01" : (47 + i * 0.000036).ToString("0.000000", Inv)) + ",8.5,400," + (i == 6 ? "600" : "8")));
            phone.Env["PHONE_GPS_TRACK"] = phone.StorageFile("track.txt");
            await Run(phone, "ok", "wait 2", "tap btnStart", "wait 9", "tap btnStop", "wait 15", "tap btnStart", "wait 2", "tap btnStop");
            string dat = Assert.Single(Dats(phone, "Sessions"));
            GeoCoordinate[] at = File.ReadAllLines(Path.ChangeExtension(dat, ".gps")).Select(f => f.Split(',')).Select(p => new GeoCoordinate(double.Parse(p[1], Inv), double.Parse(p[2], Inv))).ToArray();
            double steps = at.Skip(1).Select((b, i) => Calculations.Distance(at[i], b)).Sum();
            Assert.InRange(double.Parse(Dat(dat, "distance"), Inv), steps - 0.01, steps + 0.01);
            double maxSpeed = double.Parse(Dat(dat, "maxspeed"), Inv);
            Assert.InRange(maxSpeed, 10, 20);
            // Calories stay below the running rate of maxspeed × 70 kg per hour over the elapsed
            // time plus one second, so the 15 s pause cannot have added any.
            Assert.True(double.Parse(Dat(dat, "calories"), Inv) < maxSpeed * 70 * (int.Parse(Dat(dat, "elapsedtime")) + 1) / 3600);
        }
    }

    public class GraphsJobTests : JobTests
    {
        [Fact]
        public async Task PanelsDockAndGraphsCarryAxisLabels()
        {
            using PhoneRun phone = new PhoneRun();
            string[] s = await Run(phone, "ok", "wait 2", "tap btnStart", "wait 8", "screen", "tap btnDockGraph", "screen", "tap btnDockMap", "screen", "tap btnDockHome", "screen", "tap btnStop");
            // The "0" prefix turns a graph that is not shown into a count of 0, where parsing
            // would otherwise fail.
            Func<string, string, int> segments = (screen, name) => int.Parse("0" + Regex.Match(On(screen, name) ?? "", @"graph of (\d+)").Groups[1].Value);
            Assert.Equal(new[] { true, true, true, true }, new[] { segments(s[1], "pathGraphMain"), segments(s[2], "pathGraph1"), segments(s[2], "pathGraph2"), segments(s[4], "pathGraphMain") }.Select(n => n >= 2));
            // Only the panel in view is drawn: the second graph is not drawn on the home screen,
            // the main graph not on the graph screen, and the map not on the home screen.
            Assert.Equal(new string[] { null, null, null, null }, new[] { On(s[1], "pathGraph1"), On(s[2], "pathGraphMain"), On(s[3], "pathGraph1"), On(s[4], "mapMain") });
            Assert.NotNull(On(s[3], "mapMain"));
            foreach (string axis in new[] { "txtGraph1", "txtGraph2" })
            {
                double top = Num(s[2], axis + "Top"), mid = Num(s[2], axis + "Mid"), bottom = Num(s[2], axis + "Bottom");
                Assert.True(bottom < top, axis);
                // The middle label may differ from the mean of top and bottom by the rounding of
                // the shown labels.
                double slack = axis == "txtGraph1" ? 0.11 : 1;
                Assert.InRange(mid, (top + bottom) / 2 - slack, (top + bottom) / 2 + slack);
            }
            Assert.EndsWith(" km/h", On(s[2], "txtGraph1Top"));
            Assert.EndsWith(" m", On(s[2], "txtGraph2Top"));
        }
    }

    public class MapJobTests : JobTests
    {
        [Fact]
        public async Task RouteModeFollowingAndZoomToCurrent()
        {
            using PhoneRun phone = new PhoneRun();
            string[] s = await Run(phone, "ok", "wait 2", "tap btnStart", "wait 6", "tap btnStop", "tap btnDockMap", "wait 1.5", "screen",
                "tap btnMapTerrain", "swipe left", "wait 2.5", "screen", "tap btnMapPosition", "screen", "swipe left", "wait 2.5", "tap btnZoomCurrent", "screen");
            // Zoom 17 and the aerial view are the defaults; 6 s of training gives from 4 to 19
            // route points.
            Assert.Matches(@"zoom 17, aerial, route of ([4-9]|1\d) points", On(s[1], "mapMain"));
            Assert.Equal(Center(s[1]), On(s[1], "ppLocation"));
            Assert.Contains(", road, ", On(s[2], "mapMain"));
            // Once the map has been swiped, it no longer keeps the current position in the middle.
            Assert.NotEqual(Center(s[2]), On(s[2], "ppLocation"));
            // Tapping btnMapPosition centres the map on the current position again.
            Assert.Equal(Center(s[3]), On(s[3], "ppLocation"));
            Assert.Contains("zoom 17,", On(s[4], "mapMain"));
            Assert.Equal(Center(s[4]), On(s[4], "ppLocation"));
            // The road type chosen by the terrain tap is stored as 1 and still applies on the next
            // run.
            Assert.Equal("1", Setting(phone, "MapType"));
            Assert.Contains(", road, ", On((await Run(phone, "tap btnDockMap", "screen"))[1], "mapMain"));
        }
    }

    public class TrialJobTests : JobTests
    {
        [Fact]
        public async Task TrainingStopsAt20KmAndBuyOpensTheStore()
        {
            using PhoneRun phone = new PhoneRun();
            // 10 m are left before the 20 km limit, and 7 s of training uses them up.
            MetersUsed(phone, "19990");
            string[] s = await Run(phone, "ok", "wait 2", "tap btnStart", "wait 7", "screen", "tap btnTrialBuy");
            Assert.Equal("Trial version expired", On(s[1], "txtTrial"));
            Assert.Null(On(s[1], "btnStop"));
            Assert.NotNull(On(s[1], "btnTrialBuy"));
            Assert.Contains("> tap btnTrialBuy\n[store] ", s[0]);
            Assert.True(double.Parse(Setting(phone, "MetersUsed"), Inv) >= 20000);
        }

        [Fact]
        public async Task StartIsRefusedAtTheLimitNotJustUnder()
        {
            using PhoneRun at = new PhoneRun();
            using PhoneRun under = new PhoneRun();
            // The limit is reached at exactly 20000 m, so start is refused there, while 19999.9 m
            // still starts.
            MetersUsed(at, "20000");
            MetersUsed(under, "19999.9");
            string[][] s = await Task.WhenAll(Run(at, "ok", "tap btnStart", "screen"), Run(under, "ok", "tap btnStart", "screen"));
            Assert.Equal(new[] { true, false, false, true }, new[] { On(s[0][1], "btnTrialBuy"), On(s[0][1], "btnStop"), On(s[1][1], "btnTrialBuy"), On(s[1][1], "btnStop") }.Select(x => x != null));
        }
    }

    public class SessionNameJobTests : JobTests
    {
        [Fact]
        public async Task RenameBlankBackToPlaceholderAndChooseActivity()
        {
            using PhoneRun phone = new PhoneRun();
            // "1" picks bicycling in the activity list; typing nothing blanks the name, which goes
            // back to "New session".
            string[] s = await Run(phone, "ok", "tap btnTitle", "type txtSessionName Morning run", "tap btnActivity", "1", "wait 0.2", "screen", "back", "screen",
                "tap btnTitle", "type txtSessionName", "screen", "back", "screen");
            // Square brackets show a text box's text, round ones a button's caption.
            Assert.Equal(new[] { "[Morning run]", "(bicycling)", "(Morning run)", "[New session]", "(New session)" },
                new[] { On(s[1], "txtSessionName"), On(s[1], "btnActivity"), On(s[2], "btnTitle"), On(s[3], "txtSessionName"), On(s[4], "btnTitle") });
            Assert.Equal("(bicycling)", On(s[2], "btnActivity"));
        }
    }

    public class MenuJobTests : JobTests
    {
        [Fact]
        public async Task ActivityPickerAndMenuNewSessionSessionsSettings()
        {
            using PhoneRun phone = new PhoneRun();
            string[] s = await Run(phone, "ok", "tap btnActivity", "3", "wait 2", "screen", "tap btnStart", "wait 3", "tap btnDockMore", "tap btnNewSession", "cancel", "screen",
                "tap btnBuy", "tap btnNewSession", "ok", "screen", "back", "tap btnSessions", "wait 0.5", "screen", "back", "tap btnSettings", "screen");
            Assert.Equal("(walking)", On(s[1], "btnActivity"));
            // The question comes twice: once answered with cancel, once (after buy) with ok.
            Assert.Equal(2, Regex.Matches(s[0], "A session is running. Do you want to stop it and start a new session").Count);
            Assert.Contains("> tap btnBuy\n[store] ", s[0]);
            Assert.NotNull(On(s[2], "btnStop"));
            Assert.Equal("[New session]", On(s[3], "txtSessionName"));
            Assert.Equal("3", Dat(Assert.Single(Dats(phone, "Sessions")), "activity"));
            Assert.Matches(@"^\[screen SessionsPage\](.|\n)*: New session \| .* - walking - ", s[4]);
            // Offset 8 skips "[screen " to read the page name.
            Assert.Equal(new[] { "MainPage", "SessionNamePage", "Settings" }, new[] { s[2], s[3], s[5] }.Select(x => x.Substring(8, x.IndexOf(']') - 8)));
        }
    }

    public class DisplayJobTests : JobTests
    {
        [Fact]
        public async Task ChosenLatitudeTileAppearsOnTheMainPage()
        {
            using PhoneRun phone = new PhoneRun();
            string[] s = await Run(phone, "ok", "tap btnDockMore", "tap btnSettings", "tap btnInformation", "tap chkDisplayLatitude", "screen", "back", "back", "wait 4", "swipe left", "wait 0.5", "screen");
            Assert.Equal("[x] Latitude", On(s[1], "chkDisplayLatitude"));
            // The first fixes lie near latitude 47.37.
            Assert.Matches(@"^latitude: \| 47\.37\d+°$", On(s[2], "elLatitude"));
            Assert.Null(On(s[2], "elLongitude"));
            Assert.Equal("True", Setting(phone, "DisplayLatitude"));
        }
    }

    public class LeavingJobTests : JobTests
    {
        /// <summary>
        /// Also the rules: the restored temporary session is deleted; closing while training (the input ends)
        /// saves it too, and the next start (Launching, not Activated) restores it.
        /// </summary>
        [Fact]
        public async Task DeactivatedTrainingIsRestoredAndResumed()
        {
            using PhoneRun phone = new PhoneRun();
            // Deactivating during training saves it under TmpSession.
            await Run(phone, "ok", "wait 2", "tap btnStart", "wait 5", "deactivate");
            string tmp = Assert.Single(Dats(phone, "TmpSession"));
            int first = int.Parse(Dat(tmp, "elapsedtime"));
            Assert.InRange(first, 4, 6);
            string[] s = await Run(phone, "wait 4", "swipe left", "wait 0.5", "screen");
            Assert.NotNull(On(s[1], "btnStop"));
            // Time goes on counting after the restore, past the stored elapsed time.
            Assert.True(Num(s[1], "elElTime") > first + 1);
            int second = int.Parse(Dat(Assert.Single(Dats(phone, "TmpSession")), "elapsedtime"));
            await Run(phone, "wait 4", "tap btnStop");
            Assert.False(Directory.Exists(phone.StorageFile("TmpSession")));
            string dat = Assert.Single(Dats(phone, "Sessions"));
            // The saved session keeps the temporary file's name.
            Assert.Equal(Path.GetFileName(tmp), Path.GetFileName(dat));
            Assert.True(int.Parse(Dat(dat, "elapsedtime")) > second);
        }
    }

    public class BackKeyJobTests : JobTests
    {
        [Fact]
        public async Task ClosesOverlaysInTurnAndAsksWhileTraining()
        {
            using PhoneRun overlays = new PhoneRun();
            using PhoneRun training = new PhoneRun();
            // At the limit, start shows the trial overlay; back closes it first, then the menu,
            // then the app.
            MetersUsed(overlays, "20000");
            string[][] r = await Task.WhenAll(Run(overlays, "ok", "tap btnStart", "tap btnDockMore", "back", "screen", "back", "screen", "back", "screen"),
                Run(training, "ok", "wait 2", "tap btnDockMore", "tap btnLiveTracking", "tap btnDockMore", "wait 1", "tap btnStart", "screen", "back", "screen",
                    "wait 2", "back", "cancel", "screen", "back", "ok", "screen"));
            string[] o = r[0], t = r[1];
            Assert.Equal(new[] { false, true, false }, new[] { On(o[1], "btnTrialBuy"), On(o[1], "btnNewSession"), On(o[2], "btnNewSession") }.Select(x => x != null));
            Assert.EndsWith("\n> back\n[closed]\n", o[0]);
            // Back closes the live-tracking sign-in and turns live tracking off.
            Assert.Equal(new[] { true, false }, new[] { t[1], t[2] }.Select(x => x.Contains("Signing in to share this session live")));
            Assert.Equal("False", Setting(training, "LiveTracking"));
            Assert.Equal(2, Regex.Matches(t[0], "A session is still running. Do you want to close G-Sports anyway").Count);
            Assert.NotNull(On(t[3], "btnStop"));
            Assert.EndsWith("\n> ok\n[closed]\n", t[0]);
            // Closing with ok stops the training, so no temporary session remains.
            Assert.Equal("False", Setting(training, "TmpIsTraining"));
            Assert.False(Directory.Exists(training.StorageFile("TmpSession")));
        }
    }

    public class RulesJobTests : JobTests
    {
        /// <summary>kcal = factor × 70 kg × the hours between speed updates, which begin at the 5th stored fix.</summary>
        [Fact]
        public async Task CaloriesFollowActivityAndGender()
        {
            // Running, a woman running, then bicycling, walking, rollerblading, skiing, snowshoeing, swimming and hiking.
            string[][] setups = new[] { new[] { "ok" }, new[] { "ok", "tap btnDockMore", "tap btnSettings", "pick pickGender 1", "back" } }
                .Concat(new[] { 1, 3, 2, 4, 5, 6, 7 }.Select(a => new[] { "ok", "tap btnActivity", a.ToString() })).ToArray();
            // One rate per setup in the order above, as a function of maxspeed v; the woman's is
            // 0.9 × the running rate.
            Func<double, double>[] factor = { v => v, v => 0.9 * v, v => 4.0 + (v - 14.5) / 1.6, v => v, v => v / 2, v => 7 + (v - 4) / 3.2, v => 8, v => 6 + (v - 1.7) / 0.5, v => 6 };
            PhoneRun[] phones = setups.Select(x => new PhoneRun()).ToArray();
            try
            {
                await Task.WhenAll(phones.Select((p, i) => Run(p, setups[i].Concat(new[] { "wait 2", "tap btnStart", "wait 9", "tap btnStop" }).ToArray())));
                for (int i = 0; i < phones.Length; i++)
                {
                    string dat = Assert.Single(Dats(phones[i], "Sessions"));
                    int fixes = File.ReadAllLines(Path.ChangeExtension(dat, ".gps")).Length;
                    // Speed updates start at the 5th fix and come one per second, so hours =
                    // (fixes − 5) / 3600; 14 fixes give 9 / 3600 h.
                    double perHourPerKg = double.Parse(Dat(dat, "calories"), Inv) / (70 * (fixes - 5) / 3600.0);
                    double expected = factor[i](double.Parse(Dat(dat, "maxspeed"), Inv));
                    // 6% slack for timing.
                    Assert.InRange(perHourPerKg, expected * 0.94, expected * 1.06);
                }
            }
            finally { foreach (PhoneRun p in phones) p.Dispose(); }
        }

        /// <summary>A session with a lap, a clock change from UTC-2 to UTC and a 600 m fix, loaded on the sessions page.</summary>
        [Fact]
        public async Task SessionFilesLoadWithLapOffsetsAndBadFix()
        {
            using PhoneRun phone = new PhoneRun();
            // The id is built from the current time, so the new session is dated now.
            string id = DateTime.Now.ToString("yyyyMMdd-HHmmss");
            Directory.CreateDirectory(phone.StorageFile("Sessions"));
            File.WriteAllLines(phone.StorageFile("Sessions/" + id + ".dat"), new[] { "version=1.6", "name=Lap test", "activity=1", "elapsedtime=120", "calories=10.000",
                "distance=500.000", "maxspeed=15.000", "maxaltitude=420.000", "round=0|4.000|300.000|60000|415.000|14.000" });
            // Fixes 0 to 3 carry offset −120 and fixes 4 and 5 offset 0, with the clock 2 h later,
            // so fix 4 is 1 s after fix 3. Fix 5 jumps to 47.5, 8.5 with accuracy 600.
            File.WriteAllLines(phone.StorageFile("Sessions/" + id + ".gps"), Enumerable.Range(0, 6).Select(i => (i < 4 ? "2026010110000" + i + "000--120," : "2026010112000" + i + "000-0,")
                + (i < 5 ? (47 + i * 0.000036).ToString("0.000000", Inv) + "," + (8 + i * 0.000012).ToString("0.000000", Inv) : "47.5,8.5") + ",40" + i + ".00," + (i < 5 ? "8.0" : "600.0")));
            // This track file is never written, so only the saved fixes appear.
            phone.Env["PHONE_GPS_TRACK"] = phone.StorageFile("none.txt");
            string[] s = await Run(phone, "ok", "tap btnDockMore", "tap btnSessions", "wait 0.5", "tap " + id, "tap btnLoad", "wait 1", "swipe left", "wait 0.5", "screen",
                "tap btnDockMap", "screen", "tap btnDockGraph", "screen");
            // The lap line is the total minus the stored lap: 120 − 60 s = 01:00, 0.50 − 0.30 =
            // 0.20 km, 10 − 4 = 6 kcal.
            Assert.Equal(new[] { "(Lap test)", "Lap: 2", "elapsed time: | 01:00 | 02:00 min", "distance: | 0.20 | 0.50 km", "calories: | 6 | 10 kcal" },
                new[] { "btnTitle", "txtRounds", "elElTime", "elDistance", "elCalories" }.Select(n => On(s[1], n)));
            // The 600 m fix is left off the route and the pins.
            Assert.Contains("route of 5 points", On(s[2], "mapMain"));
            Assert.Equal(new[] { "pin at 47.00000, 8.00000", "pin at 47.00014, 8.00005" }, new[] { On(s[2], "ppStart"), On(s[2], "ppEnd") });
            // The first UTC fix is 1 s after the last UTC-2 one: its speed is no lower, so it is drawn at the top.
            double[] ys = Regex.Matches(On(s[3], "pathGraph1"), @"\d+,(\d+)").Select(m => double.Parse(m.Groups[1].Value, Inv)).ToArray();
            Assert.Equal(ys.Min(), ys.Last());
        }

        [Fact]
        public async Task DisplayAndSpeechChoicesHaveDefaultsAndAreKept()
        {
            using PhoneRun phone = new PhoneRun();
            string[] speech = { "Time", "Speed", "Pace", "Distance", "Calories", "Altitude", "LapTime", "AverageSpeed", "AveragePace" };
            string[] display = { "Time", "Speed", "Pace", "Distance", "Calories", "Altitude", "AverageSpeed", "AveragePace", "MaxAltitude", "MaxSpeed", "MaxPace", "Longitude", "Latitude" };
            Func<string, string, string> box = (screen, name) => On(screen, name).Substring(0, 3);
            // Every display box is ticked the other way, then back on the next start.
            string[] taps = display.Select(k => "tap chkDisplay" + k).ToArray();
            string[] s = await Run(phone, new[] { "ok", "tap btnDockMore", "tap btnSettings", "screen", "tap chkSpeechPace", "tap chkSpeechTime", "tap btnInformation", "screen" }
                .Concat(taps).Concat(new[] { "back", "back" }).ToArray());
            // Only Time and Speed are spoken by default.
            Assert.Equal(speech.Select((k, i) => i < 2 ? "[x]" : "[ ]"), speech.Select(k => box(s[1], "chkSpeech" + k)));
            // The first six display tiles are shown by default.
            Assert.Equal(display.Select((k, i) => i < 6 ? "[x]" : "[ ]"), display.Select(k => box(s[2], "chkDisplay" + k)));
            Assert.Equal(display.Select((k, i) => i < 6 ? "False" : "True"), display.Select(k => Setting(phone, "Display" + k)));
            Assert.Equal("True", Setting(phone, "SpeechPace"));
            string[] n = await Run(phone, new[] { "swipe left", "wait 0.5", "screen", "tap btnDockMore", "tap btnSettings", "screen", "tap btnInformation", "screen" }.Concat(taps).ToArray());
            Assert.NotNull(On(n[1], "elMaxSpeed"));
            // Speed was switched off above, so its tile is gone while MaxSpeed shows.
            Assert.Null(On(n[1], "elCurSpeed"));
            // The earlier taps were kept: Time is now off and Pace is on.
            Assert.Equal(new[] { "[ ]", "[x]", "[x]" }, new[] { box(n[2], "chkSpeechTime"), box(n[2], "chkSpeechSpeed"), box(n[2], "chkSpeechPace") });
            Assert.Equal(display.Select((k, i) => i < 6 ? "[ ]" : "[x]"), display.Select(k => box(n[3], "chkDisplay" + k)));
            Assert.Equal(display.Select((k, i) => i < 6 ? "True" : "False"), display.Select(k => Setting(phone, "Display" + k)));
        }
    }
}
