// Stand-in for the OxyPlot.Reporting members the program calls that OxyPlot.Core 2.0.0 lacks:
// ItemsTableRow (a table item with a row style), ReportStyle.CustomStyles and
// ParagraphStyle.StyleId/StyleName. They are read by ReportingHelper.WordDocumentReporter.
using System.Runtime.CompilerServices;

namespace OxyPlot.Reporting
{
    /// <summary>
    /// An item of an items table: the object whose properties fill the row, and the id of the
    /// custom paragraph style of the row's text (or of single cells).
    /// </summary>
    public class ItemsTableRow
    {
        public ItemsTableRow(object data, string rowStyleId = null, string[] cellStyleIds = null)
        {
            Data = data;
            RowStyleId = rowStyleId;
            CellStyleIds = cellStyleIds;
        }

        public object Data { get; }

        public string RowStyleId { get; }

        /// <summary>
        /// Style ids by column; an empty entry takes the row style.
        /// </summary>
        public string[] CellStyleIds { get; }
    }

    public static class ReportingExtensions
    {
        private static readonly ConditionalWeakTable<ReportStyle, ParagraphStyle[]> mCustomStyles = new ConditionalWeakTable<ReportStyle, ParagraphStyle[]>();
        private static readonly ConditionalWeakTable<ParagraphStyle, string[]> mStyleNames = new ConditionalWeakTable<ParagraphStyle, string[]>();

        extension(ReportStyle style)
        {
            /// <summary>
            /// Styles that table rows name by their StyleId.
            /// </summary>
            public ParagraphStyle[] CustomStyles
            {
                get => mCustomStyles.TryGetValue(style, out var styles) ? styles : new ParagraphStyle[0];
                set => mCustomStyles.AddOrUpdate(style, value);
            }
        }

        extension(ParagraphStyle style)
        {
            public string StyleId
            {
                get => Names(style)[0];
                set => Names(style)[0] = value;
            }

            public string StyleName
            {
                get => Names(style)[1];
                set => Names(style)[1] = value;
            }
        }

        private static string[] Names(ParagraphStyle style) => mStyleNames.GetValue(style, s => new string[2]);
    }
}
