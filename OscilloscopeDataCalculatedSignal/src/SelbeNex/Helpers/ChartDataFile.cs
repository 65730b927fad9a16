using System;
using System.Collections.Generic;
using System.IO;
using ClosedXML.Excel;
using CsvHelper;
using CsvHelper.Configuration;
using Oscilloscope.Data;

namespace SelbeNex.Helpers
{
    /// <summary>
    /// Writes channels as a table of point number, time and one column per channel, to CSV or
    /// XLSX. The progress action gets the percentage of rows written.
    /// </summary>
    public static class ChartDataFile
    {
        public static void WriteCsv(string fileName, List<ChartData> chartData, CsvConfiguration csvConfig, Action<int> progress)
        {
            using (var textWriter = new StreamWriter(fileName, false, csvConfig.Encoding))
            using (var writer = new CsvWriter(textWriter, csvConfig))
            {
                writer.WriteField("N");
                writer.WriteField("Time (ms)");
                foreach (var item in chartData)
                {
                    writer.WriteField($"{item.ChartName} ({item.Unit})");
                }
                writer.NextRecord();

                // The first series sets the row count and the time column. Every other
                // series needs at least as many points. An empty list throws here.
                for (int i = 0; i < chartData[0].Points.Length; i++)
                {
                    // For example, i = 250 of 1000 points gives 25. The last row
                    // gives 99, never 100.
                    progress((int)((double)i / chartData[0].Points.Length * 100));

                    writer.WriteField(i + 1);
                    writer.WriteField(chartData[0].Points[i].X);
                    for (int j = 0; j < chartData.Count; j++)
                    {
                        writer.WriteField(chartData[j].Points[i].Y);
                    }
                    writer.NextRecord();
                }
            }
        }

        public static void WriteExcel(string fileName, List<ChartData> chartData, Action<int> progress)
        {
            using (var workbook = new XLWorkbook())
            using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                // Cells are 1-based. Row 1 holds the headers and data starts at row 2.
                // Series columns start at column 3, after N and time.
                var worksheet = workbook.Worksheets.Add("Comtrade");

                worksheet.Cell(1, 1).Value = "N";
                worksheet.Cell(1, 2).Value = "Time (ms)";
                for (int i = 0; i < chartData.Count; i++)
                {
                    worksheet.Cell(1, i + 3).Value = $"{chartData[i].ChartName} ({chartData[i].Unit})";
                }

                for (int i = 0; i < chartData[0].Points.Length; i++)
                {
                    progress((int)((double)i / chartData[0].Points.Length * 100));

                    worksheet.Cell(i + 2, 1).Value = i + 1;
                    worksheet.Cell(i + 2, 2).Value = chartData[0].Points[i].X;
                    for (int j = 0; j < chartData.Count; j++)
                    {
                        // A calculated signal has no value (NaN) for its first period: the cell stays empty.
                        if (!double.IsNaN(chartData[j].Points[i].Y))
                            worksheet.Cell(i + 2, j + 3).Value = chartData[j].Points[i].Y;
                    }
                }

                // The whole workbook is built in memory and written only here. A
                // failure earlier leaves the file created but empty.
                workbook.SaveAs(stream);
            }
        }
    }
}
