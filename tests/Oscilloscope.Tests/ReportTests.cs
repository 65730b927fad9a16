/*
 * Writes Word, CSV and Excel output through the reporting helpers and reads the files back to
 * check their content. Word reports are checked with the OpenXML SDK and workbooks with ClosedXML.
 * Every file goes into a temporary folder made for the test class instance, and Dispose removes
 * that folder with everything in it. The plot test swaps the static WordDocumentReporter.PlotToPng
 * hook, so no real rendering takes place.
 */
using System.Globalization;
using System.Text;
using ClosedXML.Excel;
using CsvHelper.Configuration;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using MicrosoftOfficeHelper.Word;
using Oscilloscope.Data;
using OxyPlot;
using OxyPlot.Reporting;
using ReportingHelper;
using SelbeNex.Helpers;
using Xunit;
using Paragraph = DocumentFormat.OpenXml.Wordprocessing.Paragraph;
using Table = DocumentFormat.OpenXml.Wordprocessing.Table;
using TableCell = DocumentFormat.OpenXml.Wordprocessing.TableCell;
using TableRow = DocumentFormat.OpenXml.Wordprocessing.TableRow;

namespace Oscilloscope.Tests
{
    public class ReportTests : IDisposable
    {
        // PNG 1×1
        private static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own folder,
        /// deleted by Dispose.
        /// </summary>
        private readonly string mDir = Directory.CreateTempSubdirectory("report").FullName;

        public void Dispose() => Directory.Delete(mDir, true);

        /// <summary>
        /// ItemsTableField finds these properties by the names "Name" and "Value".
        /// </summary>
        public class Row
        {
            public string Name { get; set; }
            public double Value { get; set; }
        }

        [Fact]
        public void WordDocumentReporter_WritesHeadingTableHighlightedRowAndPlot()
        {
            // The "{1}" caption and figure formats make a caption consist of the title alone,
            // which is why the plot title is later matched as a whole paragraph.
            var style = new ReportStyle("Calibri Light", "Calibri", "Calibri") { TableCaptionFormatString = "{1}", FigureTextFormatString = "{1}" };
            // The custom style is based on the table text style; DarkOrange is written as colour
            // FF8C00, and Bold must show up in the style's run properties.
            style.CustomStyles = new[] { new ParagraphStyle { BasedOn = style.TableTextStyle, TextColor = OxyColors.DarkOrange, Bold = true, StyleId = "HighlightText", StyleName = "Highlight text" } };
            var report = new Report { Culture = CultureInfo.InvariantCulture };
            report.AddHeader(1, "Анализ срабатывания БАВР");
            report.AddParagraph("Станция: ПС Северная");
            // The second row names the custom style, and the "F1" format rounds 58.06 to 58.1 and
            // 57.74 to 57.7.
            report.AddItemsTable("Значения", new[]
            {
                new ItemsTableRow(new Row { Name = "Ua", Value = 57.74 }),
                new ItemsTableRow(new Row { Name = "Ub", Value = 58.06 }, "HighlightText"),
            }, new List<ItemsTableField> { new ItemsTableField("Сигнал", "Name", null, Alignment.Left), new ItemsTableField("Значение", "Value", "F1", Alignment.Center) });
            report.AddPlot(new PlotModel(), "Векторная диаграмма", 800, 200);
            string png = null;
            // The replaced hook receives the plot size given to AddPlot, writes the 1×1 PNG into
            // the test folder and returns its path. Because the hook is static, it stays set for
            // any later caller.
            WordDocumentReporter.PlotToPng = (model, width, height) =>
            {
                Assert.Equal((800, 200), (width, height));
                File.WriteAllBytes(png = Path.Combine(mDir, "plot.png"), Png);
                return png;
            };

            // The output name is the given base path, a dot, the report name and ".docx".
            var path = WordDocumentReporter.CreateReport(report, style, false, Path.Combine(mDir, "rec"), "Анализ");

            Assert.Equal(Path.Combine(mDir, "rec.Анализ.docx"), path);
            // The temporary PNG returned by the hook must be gone once it has been embedded.
            Assert.False(File.Exists(png));
            using var doc = WordprocessingDocument.Open(path, false);
            var body = doc.MainDocumentPart.Document.Body;
            var heading = body.Elements<Paragraph>().First();
            Assert.Equal(("Heading1", "Анализ срабатывания БАВР"), (heading.ParagraphProperties.ParagraphStyleId.Val.Value, heading.InnerText));
            Assert.Contains(body.Elements<Paragraph>(), p => p.InnerText == "Станция: ПС Северная");
            // Row 0 is the header and rows 1 and 2 hold Ua and Ub, so only rows[2] carries the
            // highlight style.
            var rows = body.Elements<Table>().Single().Elements<TableRow>().ToList();
            // InvariantCulture gives the "." decimal separator in the formatted values.
            Assert.Equal(new[] { "Сигнал", "Значение", "Ua", "57.7", "Ub", "58.1" }, rows.SelectMany(r => r.Elements<TableCell>()).Select(c => c.InnerText));
            Assert.All(rows[2].Descendants<ParagraphStyleId>(), s => Assert.Equal("HighlightText", s.Val.Value));
            Assert.All(rows[1].Descendants<ParagraphStyleId>(), s => Assert.Equal("TableText", s.Val.Value));
            var highlight = doc.MainDocumentPart.StyleDefinitionsPart.Styles.Elements<Style>().Single(s => s.StyleId == "HighlightText");
            Assert.Equal("TableText", highlight.BasedOn.Val.Value);
            Assert.NotNull(highlight.StyleRunProperties.Bold);
            Assert.Equal("FF8C00", highlight.StyleRunProperties.Color.Val.Value);
            var blip = body.Descendants<DocumentFormat.OpenXml.Drawing.Blip>().Single();
            // The embedded image part must hold exactly the bytes the hook wrote.
            Assert.Equal(Png, ReadAll(doc.MainDocumentPart.GetPartById(blip.Embed.Value)));
            Assert.Contains(body.Elements<Paragraph>(), p => p.InnerText == "Векторная диаграмма");
        }

        [Fact]
        public void WordDocumentHelper_WritesCaptionAndPictureRows()
        {
            var png = Path.Combine(mDir, "chart.png");
            File.WriteAllBytes(png, Png);
            var path = Path.Combine(mDir, "rec.Charts.docx");
            using (var helper = new WordDocumentHelper(false))
            {
                Assert.Equal(path, helper.CreateDocument(path, "Осциллограмма"));
                helper.SetPageMarginInches(0.3f, 0.3f, 0.3f, 0.3f);
                helper.AddHeader(3, "Номер терминала: 7", -2);
                var cells = new WordDocumentHelper.WordTableCellContent[2, 2];
                for (int i = 0; i < 2; i++)
                {
                    // The "\n" becomes one Break element, so InnerText joins the two lines with
                    // nothing between them.
                    cells[i, 0] = new WordDocumentHelper.WordTableCellContent("U" + i + "\nСКЗ: 1", null, false, false);
                    // An empty text with an image path makes the cell hold a picture.
                    cells[i, 1] = new WordDocumentHelper.WordTableCellContent("", png, false, false);
                }
                helper.AddTable(cells, new WordDocumentHelper.WordTableSettings(null, false, new[] { 100f, 450f }, 8f));
            }

            using var doc = WordprocessingDocument.Open(path, false);
            var body = doc.MainDocumentPart.Document.Body;
            Assert.Equal("Heading3", body.Elements<Paragraph>().First().ParagraphProperties.ParagraphStyleId.Val.Value);
            var rows = body.Elements<Table>().Single().Elements<TableRow>().ToList();
            Assert.Equal(2, rows.Count);
            for (int i = 0; i < 2; i++)
            {
                var cells = rows[i].Elements<TableCell>().ToList();
                Assert.Equal("U" + i + "СКЗ: 1", cells[0].InnerText);
                Assert.Single(cells[0].Descendants<Break>());
                Assert.Single(cells[1].Descendants<DocumentFormat.OpenXml.Drawing.Blip>());
            }
            // Each picture cell adds its own image part, so the same file gives two parts.
            Assert.Equal(2, doc.MainDocumentPart.ImageParts.Count());
        }

        [Fact]
        public void WordDocumentHelper_CreateDocumentInMissingFolder_ReturnsNullWithError()
        {
            using var helper = new WordDocumentHelper(false);
            // A file in a folder that does not exist is not created: the call returns null and
            // LastError holds a message.
            Assert.Null(helper.CreateDocument(Path.Combine(mDir, "нет", "a.docx"), "t"));
            Assert.False(string.IsNullOrEmpty(helper.LastError));
        }

        /// <summary>
        /// Two channels with the same two times, so each output row holds one time and both values.
        /// </summary>
        private static List<ChartData> TwoChannels()
        {
            var ua = new ChartData { ChartName = "Ua", Unit = "кВ", Points = new[] { new DataPoint(0, 1.5), new DataPoint(0.001, 2.5) } };
            var ia = new ChartData { ChartName = "Ia", Unit = "А", Points = new[] { new DataPoint(0, -3), new DataPoint(0.001, 4.25) } };
            return new List<ChartData> { ua, ia };
        }

        [Fact]
        public void ChartDataFile_WriteCsv_HoldsTimesAndValues()
        {
            var path = Path.Combine(mDir, "data.csv");
            ChartDataFile.WriteCsv(path, TwoChannels(), new CsvConfiguration(CultureInfo.InvariantCulture) { Encoding = Encoding.UTF8, Delimiter = ";" }, p => { });

            // The header uses "Name (Unit)" columns, and numbering in column N starts at 1.
            Assert.Equal(new[] { "N;Time (ms);Ua (кВ);Ia (А)", "1;0;1.5;-3", "2;0.001;2.5;4.25" }, File.ReadAllLines(path));
        }

        [Fact]
        public void ChartDataFile_WriteExcel_HoldsTimesAndValues()
        {
            var path = Path.Combine(mDir, "data.xlsx");
            var charts = TwoChannels();
            // A NaN sample must leave its cell empty, checked at row 2, column 4.
            charts[1].Points[0] = new DataPoint(0, double.NaN);
            ChartDataFile.WriteExcel(path, charts, p => { });

            using var workbook = new XLWorkbook(path);
            var sheet = workbook.Worksheet("Comtrade");
            Assert.Equal(new[] { "N", "Time (ms)", "Ua (кВ)", "Ia (А)" }, Enumerable.Range(1, 4).Select(c => sheet.Cell(1, c).GetString()));
            // Row 3 holds the second sample: number 2, time 0.001 and both values.
            Assert.Equal(new[] { 2, 0.001, 2.5, 4.25 }, Enumerable.Range(1, 4).Select(c => sheet.Cell(3, c).GetDouble()));
            Assert.True(sheet.Cell(2, 4).IsEmpty());
        }

        /// <summary>
        /// Copies the whole stream of a package part into a byte array so its content can be
        /// compared.
        /// </summary>
        private static byte[] ReadAll(OpenXmlPart part)
        {
            using var stream = part.GetStream();
            using var memory = new MemoryStream();
            stream.CopyTo(memory);
            return memory.ToArray();
        }
    }
}
