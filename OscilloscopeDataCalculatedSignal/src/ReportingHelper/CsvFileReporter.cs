using System.Globalization;
using System.IO;
using System.Text;
using OxyPlot;

namespace ReportingHelper
{
    /// <summary>
    /// Запись одного сигнала в файл CSV: столбцы времени (мс) и значения, разделитель ";", числа
    /// в текущей культуре (как при экспорте данных).
    /// </summary>
    public static class CsvFileReporter
    {
        public static void WriteCsvFile(string path, DataPoint[] points, string title, string unit)
        {
            using (var writer = new StreamWriter(path, false, Encoding.UTF8))
            {
                writer.WriteLine("t, мс;{0}, {1}", title, unit);
                foreach (var point in points)
                {
                    writer.WriteLine(string.Format(CultureInfo.CurrentCulture, "{0};{1}", point.X, point.Y));
                }
            }
        }
    }
}
