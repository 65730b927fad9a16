using System.Windows;
using System.Windows.Controls;

namespace Oscilloscope.Gui.ZoneParameters
{
    /// <summary>
    /// Логика взаимодействия для AngleZoneWindow.xaml
    /// </summary>
    public partial class AngleZoneWindow : Window
    {
        public AngleZoneWindow()
        {
            InitializeComponent();
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            // The cast gives null for any DataContext that is not an AngleZoneViewModel, and the
            // call then throws.
            (DataContext as AngleZoneViewModel).ApplyObject();
            // The tool panes redraw the zone with the applied settings.
            if (Owner?.DataContext is MainWindowModel model)
                foreach (var chart in model.ToolCharts)
                    chart.Update();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Same DataContext requirement as Apply.
            (DataContext as AngleZoneViewModel).CancelObject();
        }
    }
}
