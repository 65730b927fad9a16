using System;
using System.Collections.Generic;

namespace Oscilloscope.Data.ComtradeFileFormat
{
    /// <summary>
    /// Осциллограмма COMTRADE: заголовок из файла .cfg и каналы с выборками из файла .dat
    /// </summary>
    public class FileDataModel
    {
        public string FilePath { get; set; }
        public string StationName { get; set; }
        public string RecDevId { get; set; }
        public DateTime StartTime { get; set; } // время первой выборки
        public DateTime TriggerPointTime { get; set; }
        public int Frequency { get; set; } // частота сети, Гц
        public int CountPointPeriod { get; set; } // выборок за период частоты сети
        public int PointCount { get; set; }
        public double[,,] CoefficientDFT { get; set; }
        public int AnalogCount { get; set; }

        /// <summary>
        /// Сначала аналоговые каналы, затем дискретные
        /// </summary>
        public List<ChartData> ChartData { get; set; } = new List<ChartData>();
    }
}
