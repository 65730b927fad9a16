using System.Collections.Generic;
using System.IO;
using Oscilloscope.Data;

namespace TextFileHelper
{
    /// <summary>
    /// Text file of "name = value" lines, e.g. user formulas "Uab = Ua-Ub [В]".
    /// </summary>
    public static class ValueListTextFile
    {
        /// <summary>
        /// Pairs in file order, split at the first '='; lines without a name before '=' are
        /// skipped. Cyrillic text may be in windows-1251 or UTF-8.
        /// </summary>
        public static List<KeyValuePair<string, string>> ReadTextFile(string path)
        {
            var result = new List<KeyValuePair<string, string>>();
            foreach (var line in File.ReadAllLines(path, EncodingHelper.DetectFileEncoding(path)))
            {
                var text = line.Trim();
                int i = text.IndexOf('=');
                if (i <= 0)
                    continue;
                result.Add(new KeyValuePair<string, string>(text.Substring(0, i).Trim(), text.Substring(i + 1).Trim()));
            }
            return result;
        }
    }
}
