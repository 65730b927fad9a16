/*
 * Turns installer paths into builds and picks the build with the highest parsed version.
 */
using System.Collections.Generic;
using System.Linq;

namespace SelbeNex.Helpers {
    internal static class Extensions {
        internal static void AddByPath(this ICollection<Build> list, IEnumerable<string> paths) {
            // Null arguments make this a no-op.
            if (list != null && paths != null) {
                foreach (string item in paths) {
                    list.Add(new Build(item));
                }
            }
        }

        public static Build Latest(this IEnumerable<Build> list) {
            // Strictly greater replaces the current pick, so equal versions keep the earliest;
            // empty input returns null.
            Build result = list.FirstOrDefault();
            if (result != null) {
                foreach (Build build in list) {
                    if (build.Version > result.Version) {
                        result = build;
                    }
                }
            }
            return result;
        }
    }
}
