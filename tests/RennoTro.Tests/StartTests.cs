/*
 * Checks what the first launch shows and stores, each test on a fresh PhoneRun whose script begins
 * with the answer to the opening prompt.
 */
using System.Linq;
using Xunit;

namespace RennoTro.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartShowsTrialPromptAndTiles()
        {
            using (PhoneRun phone = new PhoneRun())
            {
                // ok accepts the first-start prompt, and a screen is dumped after the left swipe
                // and again after the right one.
                string printed = phone.Run("ok", "wait 4", "swipe left", "wait 1", "screen", "swipe right", "wait 1", "screen");
                Assert.Contains("[message] Welcome", printed);
                // Splitting on the dump marker and dropping the text before the first marker
                // leaves one piece per screen, in order.
                string[] screens = printed.Split("[screen ").Skip(1).ToArray();
                Assert.Contains("txtTrial: Trial version", screens[0]);
                Assert.Contains("txtGPSStatus: GPS: on", screens[0]);
                Assert.Contains("elElTime: elapsed time:", screens[0]);
                // A swipe swaps the home values and the tiles: each view hides the other.
                Assert.DoesNotContain("tbMainTimeTitle:", screens[0]);
                Assert.Contains("tbMainTimeTitle:", screens[1]);
                Assert.DoesNotContain("elElTime:", screens[1]);
            }
        }

        [Fact]
        public void FirstStartCancelKeepsLocationAndLockScreenOffAtTheNextStart()
        {
            using (PhoneRun phone = new PhoneRun())
            {
                // cancel as the only command answers the prompt and ends the run, leaving the
                // stored settings behind.
                phone.Run("cancel");
                string settings = System.IO.File.ReadAllText(phone.StorageFile("__ApplicationSettings"));
                Assert.Contains("LocationService\tSystem.Boolean\tFalse", settings);
                Assert.Contains("LockscreenActive\tSystem.Boolean\tFalse", settings);
                // A second Run on the same PhoneRun reads those stored settings, so it acts as the
                // next start.
                Assert.Contains("txtGPSStatus: GPS: off", PhoneRun.LastScreen(phone.Run("wait 2", "screen")));
            }
        }
    }
}
