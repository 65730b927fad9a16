/*
 * Wraps a discrete chart for a list row and holds its level at a chosen sample, raising a change
 * only when the level flips.
 */
namespace Oscilloscope.Gui
{
    /// <summary>
    /// Строка списка дискретных сигналов векторной диаграммы: имя и уровень в точке курсора.
    /// </summary>
    public class DiscreteSignalState : ViewModelBase
    {
        private int mLevel;

        public DiscreteSignalState(ChartViewModel chartView)
        {
            ChartView = chartView;
        }

        public ChartViewModel ChartView { get; }

        public string Channel => ChartView.Channel;

        /// <summary>
        /// Уровень сигнала (0 или 1).
        /// </summary>
        public int Level
        {
            get { return mLevel; }
            private set
            {
                if (mLevel != value)
                {
                    mLevel = value;
                    RaisePropertyChanged(nameof(Level));
                }
            }
        }

        public void SetLevel(int pointIndex)
        {
            var points = ChartView.ChartOne.Points;
            // Out-of-range indices and missing points keep the previous level. Any Y above 0.5
            // reads as 1, so 1.0 gives 1 while 0 and 0.5 give 0.
            if (points != null && pointIndex >= 0 && pointIndex < points.Length)
            {
                Level = points[pointIndex].Y > 0.5 ? 1 : 0;
            }
        }
    }
}
