using System.Threading;
using Xunit;

namespace ZenlaRel.Tests
{
    /// <summary>
    /// The finish dialog of a run with a browser and no flag, driven by xdotool at points of the
    /// 490x408 form: the title label at 100,38, "稍后打开" at 92,357 and the primary button at
    /// 314,357. Keys go to the window under the pointer, as Xvfb has no window manager.
    /// </summary>
    public class DialogTests
    {
        private const string AirLaunch = "chrome.exe --app=https://portal.example/air/ --user-data-dir=";

        private static string OpenDialog(InstallerRun run)
        {
            run.Start();
            string form = InstallerRun.Xdotool("search", "--sync", "--onlyvisible", "--maxdepth", "1", "--name", "^SoldaRen ");
            Thread.Sleep(1000);
            return form;
        }

        private static void Click(string form, int x, int y, int button)
        {
            InstallerRun.Xdotool("mousemove", "--window", form, x.ToString(), y.ToString(), "click", button.ToString());
            Thread.Sleep(1000);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PrimaryButtonOrEnterLaunchesAirAndCloses(bool enter)
        {
            using (var run = new InstallerRun(true))
            {
                string form = OpenDialog(run);
                if (enter) InstallerRun.Xdotool("mousemove", "--window", form, "240", "90", "key", "Return");
                else Click(form, 314, 357, 1);
                Assert.Equal(0, run.Wait());
                Assert.StartsWith(AirLaunch, run.Output.Trim());
            }
        }

        [Fact]
        public void LeftPressDragsRightPressDoesNotAndLaterClosesWithoutLaunch()
        {
            using (var run = new InstallerRun(true))
            {
                string form = OpenDialog(run);
                Click(form, 100, 38, 3);
                Assert.DoesNotContain("SendMessage", run.Error);
                Click(form, 100, 38, 1);
                Assert.Contains("SendMessage msg=0xA1 wParam=2 lParam=0", run.Error);
                Assert.False(run.HasExited);
                Click(form, 92, 357, 1);
                Assert.Equal(0, run.Wait());
                Assert.Equal("", run.Output);
            }
        }
    }
}
