using System.IO;
using Xunit;

namespace ZenlaRel.Tests
{
    /// <summary>
    /// The command-line jobs: --check, and the install with the --silent launch. The test command
    /// runs them under Xvfb with a 1366x768 screen, whose whole area is the working area, so every
    /// window gets position 109,54 and size 1147,660.
    /// </summary>
    public class InstallTests
    {
        private const string Rect = "--window-position=109,54 --window-size=1147,660";

        private static readonly string[][] Apps =
        {
            new[] { "master", "星灵 · SoldaRen", "https://portal.example/" },
            new[] { "wolong", "星策 · Wolong Oracle", "https://portal.example/wolong/" },
            new[] { "reply", "星客 · SoldaRen Reply", "https://portal.example/soldaren/" },
            new[] { "video", "星影 · SoldaRen Video", "https://portal.example/studio/" },
            new[] { "air", "星翼 · SoldaRen Air", "https://portal.example/air/" },
            new[] { "venia", "星月 · SoldaRen Venia", "https://portal.example/venia/" }
        };

        [Theory]
        [InlineData(true, 0)]
        [InlineData(false, 2)]
        public void CheckReportsTheBrowserAndWritesNothing(bool withBrowser, int exitCode)
        {
            using (var run = new InstallerRun(withBrowser))
            {
                Assert.Equal(exitCode, run.Start("--check").Wait());
                string browser = withBrowser ? Path.Combine(run.LocalShare, "Google\\Chrome\\Application\\chrome.exe") : "none";
                Assert.Equal("SETUP_CINEMA_V5_OK browser=" + browser, run.Output.Trim());
                Assert.False(Directory.Exists(Path.Combine(run.LocalShare, "SoldaRen")));
                Assert.False(Directory.Exists(run.StartMenu));
                Assert.Empty(Directory.GetFileSystemEntries(run.Desktop));
            }
        }

        [Fact]
        public void SilentInstallsEveryAppAndLaunchesAir()
        {
            using (var run = new InstallerRun(true))
            {
                Assert.Equal(0, run.Start("--silent").Wait());
                string soldaRen = Path.Combine(run.LocalShare, "SoldaRen");
                string browser = Path.Combine(run.LocalShare, "Google\\Chrome\\Application\\chrome.exe");
                foreach (string[] app in Apps)
                {
                    string icon = Path.Combine(soldaRen, "icons", app[0] + ".ico");
                    string profile = Path.Combine(soldaRen, "Profiles", app[0]);
                    Assert.True(File.Exists(icon), icon);
                    Assert.True(Directory.Exists(profile), profile);
                    string[] expected =
                    {
                        "TargetPath=" + browser,
                        "Arguments=--app=\"" + app[2] + "\" --user-data-dir=\"" + profile + "\" " + Rect + " --no-first-run --no-default-browser-check",
                        "Description=" + app[1],
                        "IconLocation=" + icon + ",0"
                    };
                    Assert.Equal(expected, File.ReadAllLines(Path.Combine(run.Desktop, app[1] + ".lnk")));
                    Assert.Equal(expected, File.ReadAllLines(Path.Combine(run.StartMenu, app[1] + ".lnk")));
                }
                Assert.Equal(6, Directory.GetFiles(run.Desktop).Length);
                Assert.Equal(6, Directory.GetFiles(run.StartMenu).Length);
                Assert.Equal("chrome.exe --app=https://portal.example/air/ --user-data-dir=" + Path.Combine(soldaRen, "Profiles", "air") + " " + Rect + " --no-first-run --no-default-browser-check",
                    run.Output.Trim());
            }
        }
    }
}
