/*
 * Detects a text file's encoding by feeding the whole file to the Ude charset detector. If the
 * detector reports no charset, it falls back to windows-1251, which the static constructor makes
 * available by registering the code-page provider.
 */
using System;
using System.IO;
using System.Text;
using Ude;

namespace Oscilloscope.Data
{
    internal static class EncodingHelper
    {
        // windows-1251, the fallback below, needs the code-page provider on .NET.
        static EncodingHelper() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        internal static Encoding DetectFileEncoding(String filePath)
        {
            string charset;
            using (FileStream file = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                var cdet = new CharsetDetector();
                cdet.Feed(file);
                cdet.DataEnd();
                charset = cdet.Charset;
            }

            return Encoding.GetEncoding(charset == null ? "windows-1251" : charset);
        }
    }
}
