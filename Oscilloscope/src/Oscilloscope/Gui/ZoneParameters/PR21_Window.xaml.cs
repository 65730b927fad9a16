using System.Windows;
using System.Windows.Controls;

namespace Oscilloscope.Gui.ZoneParameters
{
    /// <summary>
    /// Interaction logic for PR21_Window.xaml
    /// </summary>
    public partial class PR21_Window : Window
    {
        public PR21_Window()
        {
            InitializeComponent();
        }
        /// <summary>
        /// DataContext must be a PR21_ViewModel; otherwise the cast yields null and the call
        /// throws.
        /// </summary>
        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as PR21_ViewModel).ApplyObject();
            // The tool panes redraw the zone with the applied settings.
            if (Owner?.DataContext is MainWindowModel model)
                foreach (var chart in model.ToolCharts)
                    chart.Update();
        }
        /// <summary>
        /// Discards edits by reloading the stored parameters.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as PR21_ViewModel).CancelObject();
        }
    }
}
