using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using ReportStyle = OxyPlot.Reporting.ReportStyle;

namespace MicrosoftOfficeHelper.Word
{
    /// <summary>
    /// Writes a Word document (.docx) of headers and tables whose cells hold text or a picture.
    /// The document is saved when the helper is disposed.
    /// </summary>
    public class WordDocumentHelper : IDisposable
    {
        private readonly bool mVisible;
        private WordprocessingDocument mDocument;
        private Body mBody;
        private string mPath;
        private float[] mMarginInches = { 1f, 1f, 1f, 1f };

        /// <param name="visible">Open the document when it is saved</param>
        public WordDocumentHelper(bool visible)
        {
            mVisible = visible;
        }

        public string LastError { get; private set; }

        /// <summary>
        /// Creates the document; returns its full path, or null with LastError set.
        /// </summary>
        public string CreateDocument(string path, string title)
        {
            try
            {
                mPath = Path.GetFullPath(path);
                mDocument = WordParts.Create(mPath, title, new ReportStyle("Calibri Light", "Calibri", "Calibri"), out mBody);
                return mPath;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                return null;
            }
        }

        public void SetPageMarginInches(float left, float top, float right, float bottom)
        {
            mMarginInches = new[] { left, top, right, bottom };
        }

        /// <param name="level">Heading level</param>
        /// <param name="heading1Style">Word's built-in style number of heading 1 (-2); heading n is numbered n - 1 below it</param>
        public void AddHeader(int level, string text, int heading1Style)
        {
            mBody.Append(WordParts.CreateParagraph(text, "Heading" + (level - heading1Style - 2)));
        }

        public void AddTable(WordTableCellContent[,] cells, WordTableSettings settings)
        {
            var properties = new TableProperties();
            if (settings.StyleName != null)
                properties.Append(new TableStyle { Val = settings.StyleName });
            properties.Append(new TableLayout { Type = TableLayoutValues.Fixed });
            var table = new Table(properties, new TableGrid(settings.ColumnWidths.Select(w => new GridColumn { Width = ((int)(w * 20)).ToString() })));

            for (int r = 0; r < cells.GetLength(0); r++)
            {
                var row = new TableRow();
                if (r == 0 && settings.HeaderRow)
                    row.Append(new TableRowProperties(new TableHeader()));
                for (int c = 0; c < cells.GetLength(1); c++)
                {
                    var content = cells[r, c];
                    var paragraph = WordParts.CreateParagraph(content.Text, null, null, () =>
                    {
                        var runProperties = new RunProperties();
                        if (content.Bold)
                            runProperties.Append(new Bold());
                        if (content.Italic)
                            runProperties.Append(new Italic());
                        runProperties.Append(new FontSize { Val = ((int)(settings.FontSize * 2)).ToString() });
                        return runProperties;
                    });
                    if (content.ParagraphSpaceAfter.HasValue || content.ParagraphSetLineSpacing)
                    {
                        var spacing = new SpacingBetweenLines();
                        if (content.ParagraphSpaceAfter.HasValue)
                            spacing.After = ((int)(content.ParagraphSpaceAfter.Value * 20)).ToString();
                        if (content.ParagraphSetLineSpacing)
                        {
                            spacing.Line = "240";
                            spacing.LineRule = LineSpacingRuleValues.Auto;
                        }
                        paragraph.ParagraphProperties.Append(spacing);
                    }
                    if (!string.IsNullOrEmpty(content.ImageFilePath))
                    {
                        // The cell's side margins (0.08" each) are taken off the column width.
                        paragraph.Append(WordParts.CreateImageRun(mDocument.MainDocumentPart, content.ImageFilePath, (long)((settings.ColumnWidths[c] - 11.5) * WordParts.EmuPerPoint)));
                    }
                    row.Append(new TableCell(new TableCellProperties(new TableCellWidth { Width = ((int)(settings.ColumnWidths[c] * 20)).ToString(), Type = TableWidthUnitValues.Dxa }), paragraph));
                }
                table.Append(row);
            }
            mBody.Append(table);
        }

        public void Dispose()
        {
            if (mDocument == null)
                return;
            mBody.Append(WordParts.CreateSection(mMarginInches[0] * 1440, mMarginInches[1] * 1440, mMarginInches[2] * 1440, mMarginInches[3] * 1440));
            mDocument.Dispose();
            mDocument = null;
            if (mVisible)
                Process.Start(new ProcessStartInfo(mPath) { UseShellExecute = true });
        }

        /// <summary>
        /// Text and/or the path of a PNG picture of a table cell.
        /// </summary>
        public class WordTableCellContent
        {
            public WordTableCellContent(string text, string imageFilePath, bool bold, bool italic)
            {
                Text = text;
                ImageFilePath = imageFilePath;
                Bold = bold;
                Italic = italic;
            }

            public string Text { get; }

            public string ImageFilePath { get; }

            public bool Bold { get; }

            public bool Italic { get; }

            /// <summary>
            /// Space after the cell's paragraph in points; null keeps the style's.
            /// </summary>
            public float? ParagraphSpaceAfter { get; set; }

            /// <summary>
            /// Sets single line spacing.
            /// </summary>
            public bool ParagraphSetLineSpacing { get; set; }
        }

        public class WordTableSettings
        {
            /// <param name="styleName">Word table style, null for none</param>
            /// <param name="headerRow">The first row repeats on every page</param>
            /// <param name="columnWidths">Column widths in points</param>
            /// <param name="fontSize">Font size of the cells' text in points</param>
            public WordTableSettings(string styleName, bool headerRow, float[] columnWidths, float fontSize)
            {
                StyleName = styleName;
                HeaderRow = headerRow;
                ColumnWidths = columnWidths;
                FontSize = fontSize;
            }

            public string StyleName { get; }

            public bool HeaderRow { get; }

            public float[] ColumnWidths { get; }

            public float FontSize { get; }
        }
    }
}
