/*
 * Builds a .docx from an OxyPlot report tree. CreateReport opens the document through WordParts
 * and passes the text width and a shared counter array to WriteItems. WriteItems walks the items
 * depth-first and appends headings, paragraphs, tables and images to the body in reading order, so
 * figure and table numbers follow that order. The section with the page margins is appended only
 * after every item, and the document is opened only after the using block has disposed it.
 * PlotToPng must be set before a report that holds a PlotFigure is written.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using MicrosoftOfficeHelper.Word;
using OxyPlot;
using OxyPlot.Reporting;
using Paragraph = DocumentFormat.OpenXml.Wordprocessing.Paragraph;
using Table = DocumentFormat.OpenXml.Wordprocessing.Table;
using TableCell = DocumentFormat.OpenXml.Wordprocessing.TableCell;
using TableRow = DocumentFormat.OpenXml.Wordprocessing.TableRow;

namespace ReportingHelper
{
    /// <summary>
    /// Writes an OxyPlot report as a Word document (.docx).
    /// </summary>
    public static class WordDocumentReporter
    {
        /// <summary>
        /// Renders a plot (model, width, height) to a temporary PNG file and returns its path; the
        /// renderer needs WPF, so the program sets it.
        /// </summary>
        public static Func<PlotModel, int, int, string> PlotToPng { get; set; }

        /// <summary>
        /// Writes "fileName.title.docx" and returns its path.
        /// </summary>
        /// <param name="openDocument">Open the document when it is written</param>
        public static string CreateReport(Report report, ReportStyle style, bool openDocument, string fileName, string title)
        {
            // A relative name resolves against the current directory: fileName "out\osc" with
            // title "Signals" gives "<current dir>\out\osc.Signals.docx".
            var path = Path.GetFullPath(fileName + "." + title + ".docx");
            using (var document = WordParts.Create(path, title, style, out Body body))
            {
                var margins = style.Margins;
                // Margins are in millimetres on an A4 page (210 mm wide); 1 mm = 36000 EMU = 56.7 twips.
                var counters = new int[2];
                // counters[0] counts figures and counters[1] counts tables. Left and right margins
                // of 20 and 10 mm leave 180 mm of text, which is 180 × 36000 = 6,480,000 EMU.
                WriteItems(document.MainDocumentPart, body, report.Children, style, report.ActualCulture, (long)((210 - margins.Left - margins.Right) * 36000), counters);
                // The margins go in as twips, so a 20 mm margin becomes 20 × 56.7 = 1134.
                body.Append(WordParts.CreateSection(margins.Left * 56.7, margins.Top * 56.7, margins.Right * 56.7, margins.Bottom * 56.7));
            }
            // The process starts after the using block, so the file is already disposed when the
            // shell opens it.
            if (openDocument)
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            return path;
        }

        /// <param name="counters">Numbers of the last figure and the last table</param>
        private static void WriteItems(MainDocumentPart mainPart, Body body, IEnumerable<ReportItem> items, ReportStyle style, IFormatProvider culture, long textWidth, int[] counters)
        {
            // Each item is written first and its children after it, so numbering follows document
            // order.
            foreach (var item in items)
            {
                switch (item)
                {
                    case OxyPlot.Reporting.Header header:
                        body.Append(WordParts.CreateParagraph(header.Text, "Heading" + header.Level));
                        break;
                    case OxyPlot.Reporting.Paragraph paragraph:
                        body.Append(WordParts.CreateParagraph(paragraph.Text, null));
                        break;
                    case ItemsTable table:
                        // The number is stored before GetFullCaption runs, so the caption can show
                        // it. A table's caption goes above the table.
                        table.TableNumber = ++counters[1];
                        AddCaption(body, table.GetFullCaption(style), "TableCaption");
                        body.Append(CreateTable(table, culture, textWidth));
                        break;
                    case PlotFigure plot:
                        // A null PlotToPng throws here. The temporary PNG is deleted right after
                        // CreateImageRun returns, so the image must be in the package by then.
                        var pngPath = PlotToPng(plot.PlotModel, (int)plot.Width, (int)plot.Height);
                        body.Append(new Paragraph(WordParts.CreateImageRun(mainPart, pngPath, textWidth)));
                        File.Delete(pngPath);
                        plot.FigureNumber = ++counters[0];
                        AddCaption(body, plot.GetFullCaption(style), "FigureText");
                        break;
                    // The source file of an Image is left in place, unlike the temporary PNG of a
                    // plot.
                    case Image image:
                        body.Append(new Paragraph(WordParts.CreateImageRun(mainPart, image.Source, textWidth)));
                        image.FigureNumber = ++counters[0];
                        AddCaption(body, image.GetFullCaption(style), "FigureText");
                        break;
                }
                // This recursion runs for item types the switch skips too, so their children are
                // still written.
                WriteItems(mainPart, body, item.Children, style, culture, textWidth, counters);
            }
        }

        private static void AddCaption(Body body, string caption, string styleId)
        {
            // A null or empty caption adds no paragraph at all.
            if (!string.IsNullOrEmpty(caption))
                body.Append(WordParts.CreateParagraph(caption, styleId));
        }

        /// <summary>
        /// A header row, then a row per item; an ItemsTableRow gives its Data and its style.
        /// </summary>
        private static Table CreateTable(ItemsTable itemsTable, IFormatProvider culture, long textWidth)
        {
            var fields = itemsTable.Fields;
            // A field with no positive width counts as 50. Widths 100 and 0 become 100 and 50, so
            // the columns take 2/3 and 1/3 of the text width. With 6,480,000 EMU that is 6803 and
            // 3401 twips.
            var widths = fields.Select(f => f.Width > 0 ? f.Width : 50).ToArray();
            // Column widths are shares of the text width (635 EMU = 1 twip).
            var twips = widths.Select(w => (int)(w / widths.Sum() * textWidth / 635)).ToArray();
            // A percentage width of 5000 means 100 % of the text width, since pct is given in
            // fiftieths of a percent. A border size of 4 is half a point, in eighths of a point.
            var table = new Table(
                new TableProperties(new TableWidth { Width = "5000", Type = TableWidthUnitValues.Pct }, new TableBorders(
                    new TopBorder { Val = BorderValues.Single, Size = 4U }, new LeftBorder { Val = BorderValues.Single, Size = 4U },
                    new BottomBorder { Val = BorderValues.Single, Size = 4U }, new RightBorder { Val = BorderValues.Single, Size = 4U },
                    new InsideHorizontalBorder { Val = BorderValues.Single, Size = 4U }, new InsideVerticalBorder { Val = BorderValues.Single, Size = 4U })),
                new TableGrid(twips.Select(w => new GridColumn { Width = w.ToString() })));

            // TableHeader repeats this row at the top of each page the table spans.
            var header = new TableRow(new TableRowProperties(new TableHeader()));
            for (int j = 0; j < fields.Count; j++)
                header.Append(CreateCell(fields[j].Header, "TableHeader", fields[j].Alignment, twips[j]));
            table.Append(header);

            foreach (var item in itemsTable.Items)
            {
                // A plain item is itself the data and uses "TableText". An ItemsTableRow gives its
                // Data and its style ids.
                var tableRow = item as ItemsTableRow;
                var row = new TableRow();
                for (int j = 0; j < fields.Count; j++)
                {
                    // The cell style wins if it is non-empty, then the row style, then
                    // "TableText". With CellStyleIds {"Bold", ""} and RowStyleId "Red", cell 0
                    // gets "Bold" and cell 1 gets "Red". Columns past the end of the array also
                    // get "Red".
                    var styleId = tableRow?.CellStyleIds?.ElementAtOrDefault(j);
                    row.Append(CreateCell(fields[j].GetText(tableRow != null ? tableRow.Data : item, culture),
                        string.IsNullOrEmpty(styleId) ? tableRow?.RowStyleId ?? "TableText" : styleId, fields[j].Alignment, twips[j]));
                }
                table.Append(row);
            }
            return table;
        }

        private static TableCell CreateCell(string text, string styleId, Alignment alignment, int width)
        {
            // Any alignment other than Center or Right is written as left.
            var justification = alignment == Alignment.Center ? JustificationValues.Center : alignment == Alignment.Right ? JustificationValues.Right : JustificationValues.Left;
            // A width of type Dxa is in twips, the same unit as the grid columns.
            return new TableCell(new TableCellProperties(new TableCellWidth { Width = width.ToString(), Type = TableWidthUnitValues.Dxa }),
                WordParts.CreateParagraph(text, styleId, justification));
        }
    }
}
