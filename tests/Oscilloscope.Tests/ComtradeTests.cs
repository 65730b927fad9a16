/*
 * Writes small COMTRADE records, a .cfg file with its .dat file, into a temporary folder and reads
 * them back with CfgDataReader. The ASCII and binary tests share one configuration with three
 * analog voltage channels and two digital channels, and they draw their samples from Raw and
 * Digital, so every expected value can be recomputed. An older configuration without a revision
 * field, broken configurations and a missing data file cover the other paths. The last test passes
 * the channels read from the file into the positive-sequence voltage formula.
 */
using System.Text;
using Oscilloscope.Data;
using Oscilloscope.Data.CalculatedSignals;
using Oscilloscope.Data.CalculatedSignals.Voltage;
using Oscilloscope.Data.CfgFileFormat;
using Oscilloscope.Data.ComtradeFileFormat;
using Xunit;

namespace Oscilloscope.Tests
{
    public class ComtradeTests : IDisposable
    {
        // 1000 Гц при 50 Гц - 20 выборок за период, 3 периода; отсчёт 10000 при a = 0.01 кВ - 100 кВ
        private const int Samples = 60;
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder, and
        /// Dispose deletes it with every file in it.
        /// </summary>
        private readonly string mDir = Directory.CreateTempSubdirectory("comtrade").FullName;

        public ComtradeTests()
        {
            // Code page 1251 is available on .NET only once this provider is registered; without
            // it, Encoding.GetEncoding(1251) throws.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public void Dispose() => Directory.Delete(mDir, true);

        /// <summary>
        /// Phases 0, 1 and 2 are shifted by 0°, 120° and 240°. For phase 0 at i = 5,
        /// round(10000·sin 90°) = 10000.
        /// </summary>
        private static short Raw(int phase, int i) =>
            (short)Math.Round(10000 * Math.Sin(2 * Math.PI * i / 20 - phase * 2 * Math.PI / 3));

        /// <summary>
        /// Channel 0 goes from 0 to 1 at sample 30 and stays there; channel 1 toggles on every
        /// sample.
        /// </summary>
        private static int Digital(int channel, int i) => channel == 0 ? (i >= 30 ? 1 : 0) : i % 2;

        /// <summary>
        /// In order: station, device and revision; channel totals (3 analog + 2 digital); three
        /// analog channels (multiplier 0.01, offset 0, primary 10000, secondary 100, and an S or P
        /// flag); two digital channels; line frequency; one sample rate of 1000 Hz up to sample 60;
        /// first-sample and trigger times 30 ms apart; file type; and a time multiplier of 1.
        /// </summary>
        private static string Cfg(string fileType) => String.Join("\r\n",
            "ПС 110 кВ Северная,Регистратор 7,1999",
            "5,3A,2D",
            "1,U 1СШ,A,,kV,0.01,0,0,-32767,32767,10000,100,S",
            "2,U 1СШ,B,,kV,0.01,0,0,-32767,32767,10000,100,S",
            "3,U 1СШ,C,,kV,0.01,0,0,-32767,32767,10000,100,P",
            "1,Пуск осциллографа,,,0",
            "2,БАВР Сраб 1СШ,,,0",
            "50",
            "1",
            "1000," + Samples,
            "05/03/2024,10:20:30.000000",
            "05/03/2024,10:20:30.030000",
            fileType,
            "1", "");

        /// <summary>
        /// The .cfg is written in the given encoding. The .dat goes beside it under the same name,
        /// either as text in File.WriteAllText's default UTF-8 or as raw bytes. The method returns
        /// the .cfg path, which is the one path the reader takes.
        /// </summary>
        private string Write(string name, string cfg, Encoding encoding, string ascii = null, byte[] binary = null)
        {
            string path = Path.Combine(mDir, name + ".cfg");
            File.WriteAllText(path, cfg, encoding);
            if (ascii != null)
                File.WriteAllText(Path.ChangeExtension(path, ".dat"), ascii);
            if (binary != null)
                File.WriteAllBytes(Path.ChangeExtension(path, ".dat"), binary);
            return path;
        }

        private FileDataModel LoadAscii()
        {
            var dat = new StringBuilder();
            // Each line holds the sample number counted from 1, the time in microseconds (1000 per
            // step), three analog values and two digital values.
            for (int i = 0; i < Samples; i++)
                dat.Append($"{i + 1},{i * 1000},{Raw(0, i)},{Raw(1, i)},{Raw(2, i)},{Digital(0, i)},{Digital(1, i)}\r\n");
            return CfgDataReader.LoadFromFile(Write("ascii", Cfg("ASCII"), Encoding.GetEncoding(1251), dat.ToString()));
        }

        [Fact]
        public void AsciiRecordInWindows1251IsRead()
        {
            var data = LoadAscii();

            Assert.Equal("ПС 110 кВ Северная", data.StationName);
            Assert.Equal("Регистратор 7", data.RecDevId);
            Assert.Equal(new DateTime(2024, 3, 5, 10, 20, 30), data.StartTime);
            Assert.Equal(data.StartTime.AddMilliseconds(30), data.TriggerPointTime);
            // 1000 Hz / 50 Hz gives 20 points per period; the 5 charts are the 3 analog and 2
            // digital channels.
            Assert.Equal((50, 20, Samples, 3, 5), (data.Frequency, data.CountPointPeriod, data.PointCount, data.AnalogCount, data.ChartData.Count));

            var ua = data.ChartData[0];
            Assert.Equal(("U 1СШ", "A", ChartData.EChartType.Analog), (ua.ChartNameOriginal, ua.Phase, ua.ChartType));
            // кВ переведены в В
            Assert.Equal(7.0, ua.Points[7].X, 9);
            // X is in milliseconds; Y is raw × 0.01 kV × 1000 V/kV.
            Assert.Equal(Raw(0, 7) * 0.01 * 1000, ua.Points[7].Y, 6);
            Assert.Equal((10000.0, 100.0, true), (ua.Primary, ua.Secondary, ua.ProvidesSecondary));
            Assert.False(data.ChartData[2].ProvidesSecondary);
            // Point 45 lies past the first full 20-point window; the tolerance is 0.1 % of 100 kV.
            Assert.Equal(100000 / Math.Sqrt(2), ua.ComplexValues[45].A1.Magnitude, 100000 * 1e-3);
            Assert.Equal(100000 / Math.Sqrt(2), ua.RmsPoints[45].Y, 100000 * 1e-3);

            var start = data.ChartData[3];
            Assert.Equal(("Пуск осциллографа", ChartData.EChartType.Discrete), (start.ChartNameOriginal, start.ChartType));
            Assert.Equal((0.0, 1.0), (start.Points[29].Y, start.Points[30].Y));
            // Первая выборка, смена значения и последняя выборка
            Assert.Equal(new[] { (0.0, 0.0), (30.0, 1.0), (59.0, 1.0) }, start.DiscretePoints.Select(p => (p.X, p.Y)));
            // Channel 1 changes on every sample, so all 60 samples are kept as discrete points.
            Assert.Equal(Samples, data.ChartData[4].DiscretePoints.Length);
        }

        [Fact]
        public void BinaryRecordGivesSameValuesAsAscii()
        {
            var ascii = LoadAscii();
            var dat = new MemoryStream();
            // Per sample: a 4-byte sample number, a 4-byte time, one 16-bit value per analog
            // channel, then one 16-bit word for the digital channels, channel 0 in bit 0 and
            // channel 1 in bit 1. BinaryWriter writes little-endian.
            using (var w = new BinaryWriter(dat))
                for (int i = 0; i < Samples; i++)
                {
                    w.Write((uint)(i + 1));
                    w.Write((uint)(i * 1000));
                    for (int p = 0; p < 3; p++)
                        w.Write(Raw(p, i));
                    w.Write((ushort)(Digital(0, i) | Digital(1, i) << 1));
                }
            var binary = CfgDataReader.LoadFromFile(Write("binary", Cfg("BINARY"), new UTF8Encoding(false), binary: dat.ToArray()));

            Assert.Equal("U 1СШ", binary.ChartData[0].ChartNameOriginal);
            for (int c = 0; c < 5; c++)
                Assert.Equal(ascii.ChartData[c].Points, binary.ChartData[c].Points);
        }

        [Fact]
        public void Revision1991RecordUsesTimestampsAndOldLayout()
        {
            // In the older layout, the first line has no revision, analog channels end after min
            // and max, digital channels have three fields, 0 sample rates means times come from
            // the data, and dates are month first with a two-digit year.
            string cfg = "Подстанция,2\r\n2,1A,1D\r\n1,Ia,,,A,0.5,1,0,-32767,32767\r\n1,Пуск,0\r\n50\r\n0\r\n0,4\r\n" +
                         "03/05/97,10:20:30.5\r\n03/05/97,10:20:30.5\r\nASCII\r\n";
            // The data ends with a 0x1A character after the last line, and the read must still
            // succeed.
            var data = CfgDataReader.LoadFromFile(Write("r1991", cfg, Encoding.GetEncoding(1251),
                "1,0,10,0\r\n2,500,20,0\r\n3,1000,30,1\r\n4,1500,40,1\r\n\x1A"));

            Assert.Equal(new DateTime(1997, 3, 5, 10, 20, 30, 500), data.StartTime);
            // Samples 500 µs apart mean 2000 Hz, which is 40 points per 50 Hz period.
            Assert.Equal(40, data.CountPointPeriod);
            // Sample 4 sits at 1500 µs = 1.5 ms, and raw 40 gives 40 × 0.5 + 1 = 21.
            Assert.Equal((1.5, 0.5 * 40 + 1), (data.ChartData[0].Points[3].X, data.ChartData[0].Points[3].Y));
            Assert.Equal(("Пуск", 1.0), (data.ChartData[1].ChartNameOriginal, data.ChartData[1].Points[2].Y));
        }

        [Fact]
        public void MissingDatFileThrows()
        {
            string path = Write("nodat", Cfg("ASCII"), Encoding.UTF8);
            Assert.Throws<FileNotFoundException>(() => CfgDataReader.LoadFromFile(path));
        }

        /// <summary>
        /// The first file stops after the frequency line; the second declares no channels at all.
        /// </summary>
        [Theory]
        [InlineData("ПС,1,1999\r\n1,1A,0D\r\n1,Ua,A,,V,1,0,0,-1,1,1,1,S\r\n50\r\n")]
        [InlineData("ПС,1,1999\r\n0,0A,0D\r\n50\r\n1\r\n1000,1\r\n01/01/2024,00:00:00\r\n01/01/2024,00:00:00\r\nASCII\r\n")]
        public void BrokenCfgThrows(string cfg)
        {
            // A data file is present, so the FormatException has to come from the configuration.
            string path = Write("broken", cfg, Encoding.UTF8, "1,0,1\r\n");
            Assert.Throws<FormatException>(() => CfgDataReader.LoadFromFile(path));
        }

        [Fact]
        public void PositiveSequenceVoltageOverReadRecord()
        {
            var data = LoadAscii();
            var inputs = new Dictionary<string, CalculatedSignalData.FormulaInputValue>
            {
                { "Ua", new CalculatedSignalData.FormulaInputValue(data.ChartData[0]) },
                { "Ub", new CalculatedSignalData.FormulaInputValue(data.ChartData[1]) },
                { "Uc", new CalculatedSignalData.FormulaInputValue(data.ChartData[2]) },
            };
            var u1 = new CalculatedSignalData("U1", false, data.Frequency, new PositiveSequenceVoltageFormula(), inputs,
                data.CoefficientDFT, data.CountPointPeriod);

            // Balanced phases of 100 kV peak give U1 = 100 kV/√2 RMS, within 0.1 %.
            Assert.Equal(100000 / Math.Sqrt(2), u1.Points[45].Y, 100000 * 1e-3);
        }
    }
}
