/*
 * Drives the app through PhoneRun command scripts and checks the printed output, the last screen
 * dump and the files in its storage folder. Each test gets a fresh PhoneRun that is disposed at
 * the end. The tests cover four things: unit conversion in settings, the graph of a session
 * written straight to storage, the spacing of live graph points, and speech requests while
 * recording.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace RennoTro.Tests
{
    public class SlipTests
    {
        [Fact]
        public void ImperialWeightAndHeightAreAcceptedAndShownInImperial()
        {
            using (PhoneRun phone = new PhoneRun())
            {
                // Choosing entry 1 of pickUnits before typing means 170 and 5.9 are checked
                // against that unit's range, so neither limit message may appear.
                string printed = phone.Run("ok", "wait 1", "tap btnDockMore", "tap btnSettings", "wait 1",
                    "pick pickUnits 1", "type txtWeight 170", "type txtSize 5.9", "screen");
                Assert.DoesNotContain("Minimum value", printed);
                Assert.DoesNotContain("Maximum value", printed);
                string screen = PhoneRun.LastScreen(printed);
                Assert.Contains("txtWeight: [170.0]", screen);
                // The screen keeps the typed 170.0 while the settings store holds 77.11, which is
                // 170 × 0.4536 in kilograms, so the stored weight is metric and only the display
                // converts.
                Assert.Contains("Weight\tSystem.Double\t77.11", File.ReadAllText(phone.StorageFile("__ApplicationSettings")));
                Assert.Contains("txtSize: [5.9]", screen);
            }
        }

        [Fact]
        public void LoadedSessionGraphShowsTheRecordedSpeed()
        {
            using (PhoneRun phone = new PhoneRun())
            {
                // 30 fixes a second apart, 5 m/s (18 km/h) north: 0.000045° of latitude is 5.0 m.
                DateTime start = DateTime.Now.Date.AddHours(10);
                // The session id is the start time to the second; it names both files and is the
                // item tapped in the sessions list.
                string id = start.ToString("yyyyMMdd-HHmmss");
                Directory.CreateDirectory(phone.StorageFile("Sessions"));
                // The summary agrees with the fixes: elapsedtime 29 and distance 145 are 29
                // one-second intervals of 5 m, and maxspeed 18 is that 5 m/s in km/h.
                File.WriteAllText(phone.StorageFile("Sessions/" + id + ".dat"), "version=1.6\nname=Run\nactivity=0\nelapsedtime=29\ncalories=10.000\ndistance=145.000\nmaxspeed=18.000\nmaxaltitude=400.000\n");
                File.WriteAllLines(phone.StorageFile("Sessions/" + id + ".gps"), Enumerable.Range(0, 30).Select(i =>
                    start.AddSeconds(i).ToString("yyyyMMddHHmmssfff") + "-0," + (47 + i * 0.000045).ToString("0.00000000", System.Globalization.CultureInfo.InvariantCulture) + ",8.00000000,400.00,5.0"));
                string printed = phone.Run("ok", "wait 1", "tap btnDockMore", "tap btnSessions", "wait 2",
                    "tap " + id, "tap btnLoad", "wait 2", "tap btnDockGraph", "screen");
                Assert.Contains("txtGraph1Top: 18.0 km/h", PhoneRun.LastScreen(printed));
            }
        }

        [Fact]
        public void NewestGraphPointIsOneStepAfterThePrevious()
        {
            using (PhoneRun phone = new PhoneRun())
            {
                // Recording runs about 12 s with the graph open, then two dumps 2 s apart give two
                // snapshots of pathGraph1 to compare.
                string printed = phone.Run("ok", "wait 4", "tap btnStart", "tap btnDockGraph", "wait 12", "screen", "wait 2", "screen");
                foreach (string line in printed.Split('\n').Where(l => l.Contains("pathGraph1: graph")))
                {
                    // The points after "through " are space-separated x,y pairs, and only the x
                    // coordinates are kept.
                    int[] x = line.Substring(line.IndexOf("through ") + 8).Split(' ').Select(p => int.Parse(p.Split(',')[0])).ToArray();
                    int[] steps = x.Skip(1).Select((v, i) => v - x[i]).ToArray();
                    // Consecutive x gaps may differ by at most 1, so gaps 20, 20, 21 pass but 20,
                    // 20, 40 fail; more than four gaps means at least six points.
                    Assert.True(steps.Length > 4 && steps.Max() - steps.Min() <= 1, line);
                }
            }
        }

        [Fact]
        public void SpeechRequestsTheChosenItemsEachInterval()
        {
            using (PhoneRun phone = new PhoneRun())
            {
                // Time and speed appear in the expected text without a tap, and the six taps add
                // the other items; speech frequency 0 is the first choice in the picker.
                string printed = phone.Run("ok", "wait 1", "tap btnDockMore", "tap btnSettings", "wait 1", "tap chkSpeechOutput", "ok",
                    "pick pickSpeechFrequency 0", "tap chkSpeechDistance", "tap chkSpeechAverageSpeed", "tap chkSpeechPace", "tap chkSpeechAveragePace",
                    "tap chkSpeechAltitude", "tap chkSpeechCalories", "back", "wait 1", "tap btnStart", "wait 35", "screen", "wait 40");
                // The text before the only screen dump covers the first 35 s, in which no speech
                // request may go out; the announcement must come in the 40 s after it.
                int mark = printed.LastIndexOf("[screen", StringComparison.Ordinal);
                Assert.DoesNotContain("[media]", printed.Substring(0, mark));
                // The first speech URL after the dump is unescaped so its words can be matched in
                // order.
                string media = Uri.UnescapeDataString(printed.Substring(mark).Split('\n').First(l => l.StartsWith("[media] http://rennotro.example/speak/en/")));
                // Time, distance, speed, average speed, pace, average pace, altitude and calories, in this order.
                Assert.Matches(@"/en/ .*\d seconds\.\s+[\d.]+ km \.\s+[\d.]+ kmh\.\s+average speed\s+[\d.]+ kmh\.\s+pace\s.*seconds\.\s+average pace\s.*seconds\.\s+altitude\s+\d+ m\.\s+\d+ calories\.\.wav$", media);
                // Besides the request, the fetched audio must have been played.
                Assert.Matches(@"\[media\] played \d+ bytes", printed.Substring(mark));
            }
        }
    }
}
