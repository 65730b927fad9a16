using System.Windows;

namespace Oscilloscope.Gui
{
    /// <summary>
    /// Логика взаимодействия для PDRZoneWindow.xaml
    /// </summary>
    public partial class PDRZoneWindow : Window
    {
        #region Constructors

        /// <summary>
        /// Конструктор
        /// </summary>
        public PDRZoneWindow()
        {
            // DataContext must be a PDRZoneViewModel. Both button handlers cast it with as and
            // call it without a null check.
            InitializeComponent();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Нажатие кнопки "Применить" для применения изменений настроек
        /// </summary>
        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as PDRZoneViewModel).ApplyObject();
            // The tool panes redraw the zone with the applied settings.
            if (Owner?.DataContext is MainWindowModel model)
                foreach (var chart in model.ToolCharts)
                    chart.Update();
        }

        /// <summary>
        /// Нажатие кнопки "Отменить" для отмены изменений настроек
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as PDRZoneViewModel).CancelObject();
        }

        #endregion Methods
    }
}
