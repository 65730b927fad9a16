/*
 * Checks how installer file names are parsed into versions, and how UpdateNotifier reports an
 * update from an installers folder. Check wires a handler to UpdateStatus and returns the last
 * event raised during CheckUpdate.
 */
using SelbeNex.Helpers;
using Xunit;

namespace Oscilloscope.Tests;

public class UpdateTests
{
    [Fact]
    public void BuildVersionAndLatest()
    {
        // "_v1.2-b3" gives version 1.2.3, and neither the folder nor the "-beta" in the name
        // changes it.
        Assert.Equal(new Version(1, 2, 3), new Build(Path.Combine("updates", "setup_v1.2-b3.exe")).Version);
        Assert.Equal(new Version(1, 2, 3), new Build("setup-beta_v1.2-b3.exe").Version);

        var builds = new List<Build>();
        builds.AddByPath(new[] { "setup_v1.2-b3.exe", "setup_v1.10-b1.exe", "setup_v1.2-b10.exe" });
        // Versions are compared as numbers, so 1.10 is later than 1.2 and build 10 later than
        // build 3.
        Assert.Equal("setup_v1.10-b1.exe", builds.Latest().InstallerPath);
        // An empty list has no latest build.
        Assert.Null(new List<Build>().Latest());
    }

    private static EventArgs Check(string folder, Version running)
    {
        EventArgs status = null;
        var notifier = new UpdateNotifier(UpdateTarget.SelbeNex, running, folder);
        notifier.UpdateStatus += (sender, e) => status = e;
        notifier.CheckUpdate();
        return status;
    }

    [Fact]
    public void CheckUpdateReportsTheInstallersFolder()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        try
        {
            // Only the target's installers count: not the Pro ones, not other files.
            foreach (string name in new[] { "setup_v1.2-b3.exe", "setup_v1.10-b1.exe", "setup_v1.2-b10.exe", "setup_pro_v9.0-b1.exe", "readme.txt" })
            {
                File.WriteAllText(Path.Combine(folder, name), "");
            }

            var available = Assert.IsType<UpdateAvailableEventArgs>(Check(folder, new Version(1, 2, 0, 5)));
            Assert.Equal(new Version(1, 10, 1), available.Version);
            Assert.Equal(Path.Combine(folder, "setup_v1.10-b1.exe"), available.InstallerPath);

            // When the running version equals the newest installer, the result is LatestInstalled.
            var latest = Assert.IsType<UpdateNotifierEventArgs>(Check(folder, new Version(1, 10, 1)));
            Assert.Equal(CheckUpdateResult.LatestInstalled, latest.Result);

            // A folder that does not exist gives NotChecked rather than an exception.
            var failed = Assert.IsType<UpdateNotifierEventArgs>(Check(Path.Combine(folder, "missing"), new Version(1, 2, 0, 5)));
            Assert.Equal(CheckUpdateResult.NotChecked, failed.Result);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
