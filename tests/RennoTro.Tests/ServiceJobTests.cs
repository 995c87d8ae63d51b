/*
 * Runs the app end to end through PhoneRun and checks what it prints, the settings file it writes
 * and the files the local web service stores. Helpers prepare sessions on disk before a run: two
 * files per session, with three position fixes 30 s apart. Other helpers read back the saved
 * settings and the stored service records. After slices the output for one command. Most tests run
 * the app twice on one storage folder: the first run changes state and the second checks it after
 * a restart. The web service data folder is shared by all tests in the process, so tests pick
 * their own records out by ID or by a unique name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace RennoTro.Tests
{
    /// <summary>Jobs 8 and 11-13 (live tracking, sessions page, session options, settings) and their rules.</summary>
    public class ServiceJobTests
    {
        /// <summary>
        /// The first day of the current month at midnight; every written session is dated relative
        /// to it.
        /// </summary>
        private static readonly DateTime ThisMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
        /// <summary>
        /// Two commands in one string: Run joins commands with newlines, so the embedded newline
        /// yields two input lines.
        /// </summary>
        private const string Menu = "tap btnDockMore\nwait 1";

        /// <summary>Writes Sessions\ID.dat and .gps as MainPage.SaveSession does; gives the ID.</summary>
        private static string WriteSession(PhoneRun phone, DateTime start, string name, int activity, int seconds, double meters)
        {
            // The ID is the start time, for example 7:00 on the 1st of a month gives
            // yyyyMM01-070000, and it names both files.
            string id = start.ToString("yyyyMMdd-HHmmss");
            Directory.CreateDirectory(phone.StorageFile("Sessions"));
            // One key=value per line; distance uses three decimals in the invariant culture, so
            // 2000 becomes 2000.000.
            File.WriteAllText(phone.StorageFile("Sessions/" + id + ".dat"), "version=1.6\nname=" + name + "\nactivity=" + activity +
                "\nelapsedtime=" + seconds + "\ncalories=100.000\ndistance=" + meters.ToString("0.000", CultureInfo.InvariantCulture) + "\nmaxspeed=15.000\nmaxaltitude=410.000\n");
            // Three fixes 30 s apart, with latitudes 47.3769, 47.3779 and 47.3789 and a fixed
            // longitude of 8.5417.
            File.WriteAllLines(phone.StorageFile("Sessions/" + id + ".gps"), Enumerable.Range(0, 3).Select(i =>
                start.AddSeconds(30 * i).ToString("yyyyMMddHHmmssfff") + "-0," + (47.3769 + 0.001 * i).ToString("0.00000000", CultureInfo.InvariantCulture) + ",8.54170000,408.00,6.0"));
            return id;
        }

        private static Dictionary<string, string> SavedSettings(PhoneRun phone)
        {
            // Each line is tab-separated with the URI-escaped key in field 0 and the value in
            // field 2; a repeated key would make ToDictionary throw.
            return File.ReadAllLines(phone.StorageFile("__ApplicationSettings")).Select(l => l.Split('\t'))
                .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => Uri.UnescapeDataString(p[2]));
        }

        /// <summary>
        /// The service stores one text file per record ID under a folder such as sessions, live or
        /// outbox.
        /// </summary>
        private static string Served(string folder, string id) { return File.ReadAllText(Path.Combine(PhoneRun.ServiceData, folder, id + ".txt")); }

        /// <summary>
        /// Month name in lower case with a two-digit year, formatted in the current culture, as the
        /// page title shows it.
        /// </summary>
        private static string Title(DateTime month) { return "PageTitle: " + month.ToString("MMMM yy").ToLower(); }

        /// <summary>The printed text from the line `> command` up to the next command line.</summary>
        private static string After(string printed, string command)
        {
            // The first occurrence of the command line; a missing command fails with the command
            // as the message.
            int start = printed.IndexOf("> " + command + "\n", StringComparison.Ordinal);
            Assert.True(start >= 0, command);
            // The search starts just past "> " plus the command, and stops at the next command
            // line or runs to the end of the output.
            int end = printed.IndexOf("\n> ", start + 2 + command.Length, StringComparison.Ordinal);
            return end < 0 ? printed.Substring(start) : printed.Substring(start, end - start);
        }

        [Fact]
        public void LiveTrackingUploadsPostsAndSendsEachFix()
        {
            using (PhoneRun phone = new PhoneRun())
            {
                // The first tracking session posts one wall entry. The second, after the tweet box
                // is ticked in settings, posts again and also tweets.
                string printed = phone.Run("ok", "wait 2", Menu, "tap btnLiveTracking", "tap btnStart", "wait 8", "tap btnStop",
                    "tap btnSettings", "wait 1", "tap chkLiveTwitter", "back", "wait 1", "tap btnStart", "wait 6", "screen");
                Assert.Contains("[facebook] signing in the stand-in user", printed);
                Assert.Contains("btnLiveTracking: (live tracking: on)", PhoneRun.LastScreen(printed));
                Assert.Equal("True", SavedSettings(phone)["LiveTracking"]);
                // The trailing number of each wall post line is the service's session ID; exactly
                // two sessions must be posted.
                string[] posts = Regex.Matches(printed, @"\[facebook\] wall post: .*/t/(\d+)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();
                Assert.Equal(2, posts.Length);
                Match tweet = Regex.Match(printed, @"\[twitter\] tweet: .*/(\d+)$", RegexOptions.Multiline);
                // The tweet carries the second session's ID, since tweeting was only enabled for
                // that one.
                Assert.Equal(posts[1], tweet.Groups[1].Value);
                Assert.Contains("fid=100001\n", Served("sessions", posts[0]));
                Assert.Contains("tid=200002\n", Served("sessions", posts[1]));
                foreach (string id in posts)
                {
                    // Each live-tracked session must have received at least three fixes in the
                    // stored line format.
                    string[] fixes = Served("live", id).Split('\n', StringSplitOptions.RemoveEmptyEntries);
                    Assert.True(fixes.Length >= 3, id + ": " + fixes.Length + " fixes");
                    Assert.All(fixes, f => Assert.Matches(@"^time=\d{8}-\d{6}; lat=47\.37\d+; long=8\.54\d+; ", f));
                }
            }
        }

        [Fact]
        public void SessionsPageListsTheMonthAndSwipesToThePreviousOne()
        {
            using (PhoneRun phone = new PhoneRun())
            {
                // Two sessions fall in this month and one in the previous month; activity 1 with
                // 1200 s must show as bicycling, 20:00 min.
                WriteSession(phone, ThisMonth.AddHours(7), "Early run", 0, 600, 2000);
                WriteSession(phone, ThisMonth.AddDays(1).AddHours(18), "Evening walk", 3, 1800, 3000);
                WriteSession(phone, ThisMonth.AddMonths(-1).AddDays(4).AddHours(9), "Old ride", 1, 1200, 9000);
                // Swiping right moves to the previous month and swiping left moves back.
                string printed = phone.Run("ok", "wait 2", Menu, "tap btnSessions", "wait 1", "screen", "swipe right", "wait 1", "screen", "swipe left", "wait 1", "screen");
                // Splitting on "[screen " and skipping the text before the first one gives one
                // entry per screen command.
                string[] screens = printed.Split("[screen ").Skip(1).ToArray();
                Assert.Contains(Title(ThisMonth), screens[0]);
                Assert.Contains("Early run | ", screens[0]);
                Assert.Contains("Evening walk | ", screens[0]);
                Assert.DoesNotContain("Old ride", screens[0]);
                Assert.Contains(Title(ThisMonth.AddMonths(-1)), screens[1]);
                Assert.Contains("Old ride | ", screens[1]);
                Assert.Contains(" - bicycling - 20:00 min", screens[1]);
                Assert.DoesNotContain("Early run", screens[1]);
                Assert.Contains(Title(ThisMonth), screens[2]);
                Assert.Contains("Evening walk | ", screens[2]);
            }
            // With fresh, empty storage, the page shows a message and the app stays on the main
            // page.
            using (PhoneRun phone = new PhoneRun())
            {
                string printed = phone.Run("ok", "wait 2", Menu, "tap btnSessions", "wait 1", "screen");
                Assert.Contains("[message] G-Sports: No sessions found.", printed);
                Assert.StartsWith("[screen MainPage]", PhoneRun.LastScreen(printed));
            }
        }

        [Fact]
        public void SessionsPageSwipesStopAtTheEarliestAndLatestMonth()
        {
            using (PhoneRun phone = new PhoneRun())
            {
                // Sessions exist in this month and two months back, with nothing in between.
                WriteSession(phone, ThisMonth.AddHours(7), "Recent run", 0, 600, 2000);
                WriteSession(phone, ThisMonth.AddMonths(-2).AddHours(7), "First run", 0, 600, 2000);
                // A left swipe on the latest month stays put; three right swipes reach the
                // earliest month, and the third swipe goes no further.
                string printed = phone.Run("ok", "wait 2", Menu, "tap btnSessions", "wait 1", "swipe left", "wait 1", "screen",
                    "swipe right", "swipe right", "swipe right", "wait 1", "screen");
                string[] screens = printed.Split("[screen ").Skip(1).ToArray();
                Assert.Contains(Title(ThisMonth), screens[0]);
                Assert.Contains("Recent run | ", screens[0]);
                Assert.Contains(Title(ThisMonth.AddMonths(-2)), screens[1]);
                Assert.Contains("First run | ", screens[1]);
            }
        }

        [Fact]
        public void SessionOptionsExportLoadAndDelete()
        {
            using (PhoneRun phone = new PhoneRun())
            {
                // A unique name lets the test find its own mail in the outbox shared with other
                // runs.
                string name = "Hill run " + Guid.NewGuid().ToString("N").Substring(0, 6);
                string id = WriteSession(phone, ThisMonth.AddHours(6), name, 0, 600, 2000);
                string other = WriteSession(phone, ThisMonth.AddHours(20), "Keep me", 3, 900, 1000);
                // A session is running when the old one is loaded: it is stopped and saved first.
                string printed = phone.Run("ok", "wait 2", "tap btnStart", "wait 4", Menu, "tap btnSessions", "wait 1", "tap " + id, "tap btnEmail", "wait 1", "screen",
                    "type txtEMail me@example.org", "back", "wait 1", "tap btnEmail", "wait 3", "tap btnFacebook", "wait 3", "tap btnTwitter", "wait 3",
                    "tap btnLoad", "ok", "wait 2", "screen");
                // The first e-mail tap without an address shows a message and opens settings; the
                // address is typed there before returning.
                Assert.Contains("[message] G-Sports: Please enter your e-mail address in the settings first.\n", printed);
                Assert.Contains("[screen Settings]", printed);
                // The first "wait 3" command follows the second e-mail tap, so the export message
                // must appear in that slice.
                Assert.Contains("[message] Export successful.", After(printed, "wait 3"));
                // Single fails if no mail or more than one mail has this subject.
                string mail = Directory.GetFiles(Path.Combine(PhoneRun.ServiceData, "outbox")).Select(File.ReadAllText).Single(m => m.Contains("Subject: " + name + "\n"));
                Assert.StartsWith("To: me@example.org\n", mail);
                Assert.Contains("distance: 2.00 km\n", mail);
                // The mail lists fixes as longitude, latitude and more; the second fix has
                // latitude 47.3779, and all three fixes must appear.
                Assert.Contains("\n8.54170000,47.37790000,408.0,6.0,", mail);
                Assert.Equal(3, mail.Split("\n8.54170000,47.37").Length - 1);
                // The lazy pattern spans lines, so a multi-line post text still yields the
                // trailing ID.
                string fb = Regex.Match(printed, @"\[facebook\] wall post: (?s:.)*? http://service\.example/t/(\d+)$", RegexOptions.Multiline).Groups[1].Value;
                Assert.Contains("time=" + id + "\nname=" + name + "\n", Served("sessions", fb));
                string tw = Regex.Match(printed, @"\[twitter\] tweet: .*http://short\.example/(\d+)$", RegexOptions.Multiline).Groups[1].Value;
                Assert.Contains("name=" + name + "\n", Served("sessions", tw));
                string screen = PhoneRun.LastScreen(printed);
                Assert.StartsWith("[screen MainPage]", screen);
                Assert.Contains("btnTitle: (" + name + ")", screen);
                // 600 s shows as 10:00 and 2000 m as 2.00.
                Assert.Contains("tbMainTime: 10:00", screen);
                Assert.Contains("tbMainDistance: 2.00", screen);
                Assert.Contains("btnStart: (start)", screen);
                // Three .dat files: the two written here plus the running session, which was saved
                // when it was stopped.
                Assert.Equal(3, Directory.GetFiles(phone.StorageFile("Sessions"), "*.dat").Length);

                // The second run uses the same storage folder and deletes the loaded session after
                // confirmation.
                printed = phone.Run("wait 2", Menu, "tap btnSessions", "wait 1", "tap " + id, "tap btnDelete", "ok", "wait 1", "screen");
                Assert.Contains("[message] G-Sports: Do you want to delete this session?", printed);
                // Both files of the deleted session must be gone while the other session's files
                // stay.
                Assert.False(File.Exists(phone.StorageFile("Sessions/" + id + ".dat")) || File.Exists(phone.StorageFile("Sessions/" + id + ".gps")));
                Assert.True(File.Exists(phone.StorageFile("Sessions/" + other + ".gps")));
                Assert.DoesNotContain(name, PhoneRun.LastScreen(printed));
                Assert.Contains("Keep me | ", PhoneRun.LastScreen(printed));
            }
        }

        [Fact]
        public void SettingsPageSavesEveryControlAndShowsThemOnTheNextStart()
        {
            using (PhoneRun phone = new PhoneRun())
            {
                string[] speech = { "Time", "LapTime", "Distance", "Speed", "AverageSpeed", "Pace", "AveragePace", "Calories", "Altitude" };
                string printed = phone.Run(new[] { "ok", "wait 2", Menu, "tap btnSettings", "wait 1", "pick pickGender 1", "type txtAge 200", "screen",
                    "type txtAge 44", "type txtWeight 30", "type txtWeight 80", "type txtSize 180", "tap btnActivity", "3", "type txtEMail me@example.org", "pick pickUnits 1",
                    "pick pickDiagramUnits 1", "tap chkAutoSplit", "tap chkRunInBackground", "ok", "tap chkSpeechOutput", "ok", "pick pickSpeechFrequency 0",
                    "slide sldSpeechVolume 0.3" }.Concat(speech.Select(k => "tap chkSpeech" + k)).Concat(new[] { "tap chkLiveFacebook", "tap chkLiveTwitter",
                    "tap hbWebsite", "tap btnSupport", "tap btnBuy", "tap chkLocationService", "ok", "wait 1", "back", "wait 1", "screen" }).ToArray());
                // The first "screen" command directly follows the age entry of 200, so the
                // rejection and the kept age of 30 are both in these slices.
                string rejected = After(printed, "type txtAge 200") + After(printed, "screen");
                Assert.Contains("[message] Maximum value: 120", rejected);
                Assert.Contains("txtAge: [30]", rejected);
                Assert.Contains("[message] Minimum value: 40", After(printed, "type txtWeight 30"));
                Assert.Contains("[browser] http://www.syvarel.example/\n", printed);
                Assert.Contains("[browser] http://www.syvarel.example/mobile_contact/?lang=en&app=G-Sports&version=1.6", printed);
                Assert.Contains("[store] ", After(printed, "tap btnBuy"));
                Assert.Contains("txtGPSStatus: GPS: off", PhoneRun.LastScreen(printed));
                Dictionary<string, string> saved = SavedSettings(phone);
                // RunInBackground is saved as LockscreenActive; SpeechTime and SpeechSpeed are
                // False because their boxes were tapped off.
                string expected = "Gender=1 Age=44 Weight=80 Size=180 Activity=3 EMail=me@example.org Units=1 DiagramUnits=1 AutoSplit=False LockscreenActive=False " +
                    "SpeechOutput=True SpeechFrequency=0 SpeechVolume=0.3 LiveFacebook=False LiveTwitter=True LocationService=False SpeechTime=False SpeechSpeed=False";
                foreach (string k in speech.Except(new[] { "Time", "Speed" })) expected += " Speech" + k + "=True";
                // Comparing key=value strings makes a failure name the key, and an absent key
                // shows as "(missing)".
                Assert.All(expected.Split(' '), e => Assert.Equal(e, e.Split('=')[0] + "=" + saved.GetValueOrDefault(e.Split('=')[0], "(missing)")));

                // Then every box is ticked the other way, which must save too.
                string[] boxes = new[] { "LocationService", "RunInBackground", "AutoSplit", "SpeechOutput", "LiveFacebook", "LiveTwitter" }.Concat(speech.Select(k => "Speech" + k)).ToArray();
                // The second run taps every box once, which flips each value.
                printed = phone.Run(new[] { "wait 2", Menu, "tap btnSettings", "wait 1", "screen" }.Concat(boxes.Select(b => "tap chk" + b)).ToArray());
                Assert.Contains("[message] The location service is turned off.", printed);
                string screen = PhoneRun.LastScreen(printed);
                // With imperial units, 80 kg shows as 176.4; speech frequency choice 0 shows as 1
                // min, and a volume of 0.3 shows as 30 %.
                foreach (string shown in new[] { "pickGender: <female>", "txtAge: [44]", "txtWeight: [176.4]", "btnActivity: (walking)", "txtEMail: [me@example.org]",
                    "pickUnits: <imperial>", "pickDiagramUnits: <pace>", "chkLocationService: [ ]", "chkRunInBackground: [ ]", "chkAutoSplit: [ ]",
                    "chkSpeechOutput: [x]", "pickSpeechFrequency: <1 min>", "txtSpeechVolume: 30 %", "chkSpeechTime: [ ]", "chkSpeechSpeed: [ ]",
                    "chkSpeechPace: [x]", "chkSpeechAltitude: [x]", "chkLiveFacebook: [ ]", "chkLiveTwitter: [x]" })
                    Assert.Contains(shown, screen);
                Dictionary<string, string> again = SavedSettings(phone);
                // The box named RunInBackground is stored under the key LockscreenActive.
                Func<string, string> key = b => b == "RunInBackground" ? "LockscreenActive" : b;
                // The expected value is the text of (old value == "False"), so True becomes False
                // and False becomes True.
                Assert.All(boxes, b => Assert.Equal(key(b) + "=" + (saved[key(b)] == "False"), key(b) + "=" + again.GetValueOrDefault(key(b), "(missing)")));
            }
        }

        [Fact]
        public void SettingsEMailCheckRejectsInvalidAddressesAndAllowsEmpty()
        {
            string[] valid = { "me@example.org", "first.last@mail.example.co.uk", "a_b-c@example.museum", "x1@example.info" };
            string[] invalid = { "not-an-address", "me@example", ".me@example.org", "me@@example.org", "me@example.toolong", "me @example.org" };
            using (PhoneRun phone = new PhoneRun())
            {
                List<string> commands = new List<string> { "ok", "wait 2", Menu, "tap btnSettings", "wait 1" };
                // For each valid address, every invalid one is typed after it and then the screen
                // is printed, which must still show the valid address.
                foreach (string v in valid) commands.AddRange(new[] { "type txtEMail " + v }.Concat(invalid.Select(i => "type txtEMail " + i)).Append("screen"));
                // A final empty entry must be accepted and saved.
                string printed = phone.Run(commands.Append("type txtEMail ").ToArray());
                string[] steps = printed.Split("\n> type txtEMail ").Skip(1).ToArray();
                // 4 × (6 + 1) + 1 = 29 entries, one per typed address.
                Assert.Equal(valid.Length * (invalid.Length + 1) + 1, steps.Length);
                foreach (string step in steps)
                {
                    string address = step.Split('\n')[0];
                    // The invalid message appears exactly for the invalid addresses.
                    Assert.Equal(invalid.Contains(address), step.Contains("[message] The e-mail address is not valid."));
                }
                Assert.Equal(valid, Regex.Matches(printed, @"txtEMail: \[(.*)\]").Select(m => m.Groups[1].Value));
                // The empty address typed last is what the settings file keeps.
                Assert.Equal("", SavedSettings(phone)["EMail"]);
            }
        }
    }
}
