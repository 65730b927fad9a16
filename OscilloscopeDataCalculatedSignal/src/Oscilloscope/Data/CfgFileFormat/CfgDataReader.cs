/*
 * Builds a FileDataModel from a COMTRADE .cfg file and its .dat file. The .cfg lines are consumed
 * strictly in order by one shared cursor: station line, channel counts, analog lines, digital
 * lines, line frequency, sample rates, two timestamps, file type and an optional time multiplier.
 * The .dat samples are then read into one column per channel, with the timestamp column first.
 * From these the reader derives X in milliseconds, samples per period and one shared DFT table.
 * Finally it scales the analog values, records the change points of discrete channels and
 * initialises every channel.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Oscilloscope.Common;
using Oscilloscope.Data.ComtradeFileFormat;
using OxyPlot;

namespace Oscilloscope.Data.CfgFileFormat
{
    /// <summary>
    /// Чтение осциллограммы COMTRADE ревизий 1991 и 1999: файл описания .cfg и файл данных .dat
    /// (ASCII или BINARY) с тем же именем.
    /// </summary>
    public static class CfgDataReader
    {
        public static FileDataModel LoadFromFile(string path)
        {
            string[] lines = File.ReadAllLines(path, EncodingHelper.DetectFileEncoding(path));
            int lineIndex = 0;

            // Shares lineIndex with the whole method, so each call consumes exactly one line;
            // running past the end throws with a 1-based line number.
            string[] NextFields()
            {
                if (lineIndex >= lines.Length)
                    throw new FormatException("Файл cfg оборван на строке " + (lineIndex + 1));
                string[] fields = lines[lineIndex++].Split(',');
                for (int i = 0; i < fields.Length; i++)
                    fields[i] = fields[i].Trim();
                return fields;
            }

            var data = new FileDataModel { FilePath = path };
            string[] f = NextFields();
            data.StationName = f[0];
            data.RecDevId = f.Length > 1 ? f[1] : String.Empty;

            f = NextFields();
            // The line reads "total,##A,##D", and the total field is ignored; e.g. "12,8A,4D"
            // gives 8 analog and 4 digital channels.
            int analogCount = Int32.Parse(f[1].TrimEnd('A', 'a'));
            int digitalCount = Int32.Parse(f[2].TrimEnd('D', 'd'));
            int channelCount = analogCount + digitalCount;
            if (channelCount <= 0)
                throw new FormatException("В файле cfg нет каналов");
            data.AnalogCount = analogCount;

            // Per-analog multiplier and offset, kept apart from ChartData and applied when the
            // points are built below.
            var a = new double[analogCount];
            var b = new double[analogCount];
            for (int i = 0; i < analogCount; i++)
            {
                // An,ch_id,ph,ccbm,uu,a,b,skew,min,max[,primary,secondary,PS]
                f = NextFields();
                var chart = new ChartData(ChartData.EChartType.Analog) { ChartName = f[1], Phase = f[2], OriginalUnit = f[4] };
                a[i] = ParseDouble(f[5]);
                b[i] = ParseDouble(f[6]);
                // Only lines with at least 13 fields carry primary, secondary and the P/S flag;
                // shorter lines leave these properties untouched.
                if (f.Length >= 13)
                {
                    chart.Primary = ParseDouble(f[10]);
                    chart.Secondary = ParseDouble(f[11]);
                    chart.ProvidesSecondary = f[12].Equals("S", StringComparison.OrdinalIgnoreCase);
                }
                data.ChartData.Add(chart);
            }

            for (int i = 0; i < digitalCount; i++)
            {
                // Dn,ch_id,ph,ccbm,y (1999) или Dn,ch_id,y (1991)
                f = NextFields();
                var chart = new ChartData(ChartData.EChartType.Discrete) { ChartName = f[1], Phase = "" };
                // Five or more fields mean the layout with a phase field at index 2; three fields
                // leave the phase empty.
                if (f.Length >= 5)
                    chart.Phase = f[2];
                data.ChartData.Add(chart);
            }

            // The line frequency is rounded to an integer, e.g. 50.0 becomes 50.
            data.Frequency = (int)Math.Round(ParseDouble(NextFields()[0]));
            int nrates = Int32.Parse(NextFields()[0]);
            // При nrates = 0 всё равно есть строка "0,endsamp"
            var rates = new double[Math.Max(nrates, 1)];
            var endSamples = new int[rates.Length];
            for (int i = 0; i < rates.Length; i++)
            {
                f = NextFields();
                // endSamples[i] is the number of the last sample taken at rates[i].
                rates[i] = ParseDouble(f[0]);
                endSamples[i] = Int32.Parse(f[1]);
            }

            data.StartTime = ParseTime(NextFields());
            data.TriggerPointTime = ParseTime(NextFields());
            // Any type other than BINARY is read as ASCII text.
            bool binary = NextFields()[0].Equals("BINARY", StringComparison.OrdinalIgnoreCase);
            // The multiplier line may be missing or blank, and in either case timestamps are
            // scaled by 1.
            double timeMult = lineIndex < lines.Length && lines[lineIndex].Trim().Length > 0 ? ParseDouble(NextFields()[0]) : 1;

            // Столбец 0 - метка времени, далее каналы в порядке .cfg
            var columns = new List<double>[channelCount + 1];
            for (int c = 0; c <= channelCount; c++)
                columns[c] = new List<double>();
            string datPath = Path.ChangeExtension(path, ".dat");
            if (binary)
            {
                // Digital channels are packed 16 per status word, so 20 digital channels need 2
                // words.
                int words = (digitalCount + 15) / 16;
                using (var reader = new BinaryReader(File.OpenRead(datPath)))
                {
                    // Each record is 4 bytes of sample number, 4 bytes of timestamp, 2 bytes per
                    // analog channel and 2 bytes per status word. With 8 analog and 20 digital
                    // channels that is 8 + 16 + 4 = 28 bytes; a trailing partial record is dropped
                    // by the integer division.
                    long count = reader.BaseStream.Length / (8 + 2 * analogCount + 2 * words);
                    for (long i = 0; i < count; i++)
                    {
                        // The sample number is read only to step past it.
                        reader.ReadUInt32();
                        columns[0].Add(reader.ReadUInt32());
                        for (int c = 1; c <= analogCount; c++)
                            columns[c].Add(reader.ReadInt16());
                        for (int w = 0; w < words; w++)
                        {
                            int word = reader.ReadUInt16();
                            // Bit b of word w belongs to digital channel w·16 + b; the bound on
                            // digitalCount skips padding bits in the last word.
                            for (int bit = 0; bit < 16 && w * 16 + bit < digitalCount; bit++)
                                columns[1 + analogCount + w * 16 + bit].Add((word >> bit) & 1);
                        }
                    }
                }
            }
            else
            {
                foreach (string line in File.ReadLines(datPath))
                {
                    // Файл ревизии 1991 может оканчиваться символом 1Ah
                    string text = line.Trim().TrimEnd('\x1A');
                    if (text.Length == 0)
                        continue;
                    // Field 0 is the sample number and is skipped, so field c + 1 lands in column
                    // c, starting with the timestamp.
                    string[] values = text.Split(',');
                    for (int c = 0; c <= channelCount; c++)
                        columns[c].Add(ParseDouble(values[c + 1]));
                }
            }

            int pointCount = columns[0].Count;
            if (pointCount == 0)
                throw new FormatException("В файле dat нет выборок");
            data.PointCount = pointCount;

            // X - миллисекунды от первой выборки (StartTime), как читают вызывающие:
            // StartTime.AddMilliseconds(X). По частотам дискретизации, а без них - по меткам времени .dat.
            var x = new double[pointCount];
            if (rates[0] > 0)
            {
                int segment = 0, anchorIndex = 0;
                double anchorX = 0;
                for (int i = 0; i < pointCount; i++)
                {
                    // Because endSamples are 1-based, index endSamples[segment] is the first
                    // sample at the next rate. The new segment is anchored on the previous sample
                    // so X stays continuous. E.g. at 1000 Hz up to sample 3 and then 500 Hz, X
                    // runs 0, 1, 2, then 2 + 2 = 4 ms. The last rate never switches.
                    if (segment < rates.Length - 1 && i >= endSamples[segment])
                    {
                        segment++;
                        anchorIndex = i - 1;
                        anchorX = x[i - 1];
                    }
                    x[i] = anchorX + (i - anchorIndex) * 1000.0 / rates[segment];
                }
            }
            else
            {
                // Timestamps are in microseconds scaled by the multiplier; dividing by 1000 gives
                // milliseconds.
                for (int i = 0; i < pointCount; i++)
                    x[i] = columns[0][i] * timeMult / 1000.0;
            }

            // Without a sample rate, the rate comes from the first X step; e.g. a 0.25 ms step
            // gives 4000 Hz, and then 80 points per period at 50 Hz.
            double rate = rates[0] > 0 ? rates[0] : 1000.0 / (x[1] - x[0]);
            data.CountPointPeriod = (int)Math.Round(rate / data.Frequency);
            // One DFT table is built for the whole file and handed to every channel.
            data.CoefficientDFT = OscMath.CreateCoefficientDFT(data.CountPointPeriod);

            for (int c = 0; c < channelCount; c++)
            {
                var chart = data.ChartData[c];
                var column = columns[c + 1];
                var points = new ChartData.DataPointComplex[pointCount];
                for (int i = 0; i < pointCount; i++)
                    points[i] = new ChartData.DataPointComplex(new DataPoint(x[i], c < analogCount ? a[c] * column[i] + b[c] : column[i]));
                chart.SetPoints(points);
                if (chart.ChartType == ChartData.EChartType.Discrete)
                {
                    // Первая выборка, каждая смена значения и последняя выборка
                    var changes = new List<DataPoint> { chart.PointsOriginal[0] };
                    // The OR keeps the last sample without adding it twice when it is itself a
                    // change; with a single sample, only the first point is stored.
                    for (int i = 1; i < pointCount; i++)
                        if (column[i] != column[i - 1] || i == pointCount - 1)
                            changes.Add(chart.PointsOriginal[i]);
                    chart.DiscretePoints = changes.ToArray();
                }
                chart.Frequency = data.Frequency;
                chart.arms = true; // RmsPoints - действующие значения, не амплитудные
                chart.InitChartData(data.CoefficientDFT, data.CountPointPeriod);
            }

            return data;
        }

        private static double ParseDouble(string s)
        {
            // The invariant culture makes "." the decimal separator whatever the system locale is.
            return Double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// dd/mm/yyyy,hh:mm:ss.ssssss; двузначный год - запись ревизии 1991 mm/dd/yy
        /// </summary>
        private static DateTime ParseTime(string[] f)
        {
            string[] date = f[0].Split('/');
            string[] time = f[1].Split(':');
            int day = Int32.Parse(date[0]);
            int month = Int32.Parse(date[1]);
            int year = Int32.Parse(date[2]);
            // A year of two digits or fewer switches to month/day order: the first two fields are
            // swapped, and years below 70 get 2000 added while the others get 1900.
            if (date[2].Length <= 2)
            {
                (day, month) = (month, day);
                year += year < 70 ? 2000 : 1900;
            }
            // The seconds field may be fractional, so it is added as ticks; e.g. 12.345678 s
            // becomes 123456780 ticks.
            return new DateTime(year, month, day, Int32.Parse(time[0]), Int32.Parse(time[1]), 0)
                .AddTicks((long)Math.Round(ParseDouble(time[2]) * TimeSpan.TicksPerSecond));
        }
    }
}
