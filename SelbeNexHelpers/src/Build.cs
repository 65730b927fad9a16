/*
 * Parses a version from an installer file name; ToString reports it.
 */
using System;

namespace SelbeNex.Helpers {
    internal class Build {
        internal readonly string InstallerPath;

        internal Build(string path) {
            this.InstallerPath = path;
        }

        internal Version Version {
            get {
                string filename = System.IO.Path.GetFileNameWithoutExtension(this.InstallerPath);
                int start = filename.IndexOf("_v");
                // Keeps everything after the first "_v" and turns "-b" into a dot, so
                // "setup_v1.2-b3.exe" yields 1.2.3.
                return new Version(filename.Remove(0, start + 2).Replace("-b", "."));
            }
        }

        public override string ToString() => this.Version.ToString();
    }
}
