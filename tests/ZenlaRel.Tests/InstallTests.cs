using System.IO;
using Xunit;

namespace ZenlaRel.Tests
{
    /// <summary>
    /// The command-line jobs, run under Xvfb by the test command.
    /// </summary>
    public class InstallTests
    {
        [Theory]
        [InlineData(true, 0)]
        [InlineData(false, 2)]
        public void CheckReportsTheBrowserAndWritesNothing(bool withBrowser, int exitCode)
        {
            using (var run = new InstallerRun(withBrowser))
            {
                Assert.Equal(exitCode, run.Start("--check").Wait());
                string browser = withBrowser ? run.LocalShare + "/Google\\Chrome\\Application\\chrome.exe" : "none";
                Assert.Equal("SETUP_CINEMA_V5_OK browser=" + browser, run.Output.Trim());
                Assert.False(Directory.Exists(Path.Combine(run.LocalShare, "SoldaRen")));
                Assert.False(Directory.Exists(run.StartMenu));
                Assert.Empty(Directory.GetFileSystemEntries(run.Desktop));
            }
        }
    }
}
