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
                string printed = phone.Run("ok", "wait 4", "swipe left", "wait 1", "screen");
                Assert.Contains("[message] Welcome", printed);
                string screen = PhoneRun.LastScreen(printed);
                Assert.Contains("txtTrial: Trial version", screen);
                Assert.Contains("txtGPSStatus: GPS: on", screen);
                Assert.Contains("elElTime: elapsed time:", screen);
            }
        }
    }
}
