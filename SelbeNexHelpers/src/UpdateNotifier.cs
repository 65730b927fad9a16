/*
 * Checks an installers folder for a newer build of one target. CheckUpdate lists the installer
 * files that match the target, hands them to the Build list and compares the latest Version with
 * the running one. It then raises UpdateStatus once per call, on the calling thread. The event
 * carries either UpdateAvailableEventArgs with the version and installer path, or the base args
 * with LatestInstalled or NotChecked. Handlers receive a plain EventArgs and must cast it to read
 * Result.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SelbeNex.Helpers {
    public enum UpdateTarget {
        SelbeNex,
        SelbeNexPro
    }

    public enum CheckUpdateResult {
        NotChecked,
        LatestInstalled,
        UpdateAvailable
    }

    public class UpdateNotifierEventArgs : EventArgs {
        public CheckUpdateResult Result { get; }

        public UpdateNotifierEventArgs(CheckUpdateResult result) {
            this.Result = result;
        }
    }

    public class UpdateAvailableEventArgs : UpdateNotifierEventArgs {
        public Version Version { get; }
        public string InstallerPath { get; }

        internal UpdateAvailableEventArgs(Build build) : base(CheckUpdateResult.UpdateAvailable) {
            this.Version = build.Version;
            this.InstallerPath = build.InstallerPath;
        }
    }

    /// <summary>
    /// Looks for the target's installers (setup_v1.2-b3.exe, setup_pro_v1.2-b3.exe for the Pro
    /// target) in the folder the user settings name, and reports the result through UpdateStatus.
    /// </summary>
    public class UpdateNotifier {
        private readonly UpdateTarget target;
        private readonly Version currentVersion;
        private readonly string installersFolder;

        public event EventHandler UpdateStatus;

        public UpdateNotifier(UpdateTarget target, Version currentVersion, string installersFolder) {
            this.target = target;
            this.currentVersion = currentVersion;
            this.installersFolder = installersFolder;
        }

        /// <summary>
        /// Any exception in listing or reading the builds, such as a missing folder, is reported as
        /// NotChecked instead of being thrown.
        /// </summary>
        public void CheckUpdate() {
            UpdateNotifierEventArgs status;
            try {
                var builds = new List<Build>();
                builds.AddByPath(Directory.GetFiles(this.installersFolder,
                    this.target == UpdateTarget.SelbeNexPro ? "setup_pro_v*.exe" : "setup_v*.exe"));
                Build latest = builds.Latest();
                // Only a strictly newer version counts: latest 1.3.0 against 1.2.3 is an update.
                // An equal version, or no matching file (null), gives LatestInstalled.
                status = latest != null && latest.Version > this.currentVersion
                    ? new UpdateAvailableEventArgs(latest)
                    : new UpdateNotifierEventArgs(CheckUpdateResult.LatestInstalled);
            }
            catch (Exception) {
                status = new UpdateNotifierEventArgs(CheckUpdateResult.NotChecked);
            }
            // With no subscribers the result is dropped.
            this.UpdateStatus?.Invoke(this, status);
        }
    }

    /// <summary>
    /// Revision is left out. A version made from two parts has Build −1, so 1.2 gives "1.2-b-1".
    /// </summary>
    public static class VersionExtensions {
        /// <summary>
        /// The version as the installers name it: 1.2.3 is "1.2-b3".
        /// </summary>
        public static string ToInstallerVersion(this Version version) => $"{version.Major}.{version.Minor}-b{version.Build}";
    }
}
