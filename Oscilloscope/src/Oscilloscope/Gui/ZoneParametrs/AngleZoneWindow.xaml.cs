/*
 * Window code-behind whose Apply and Cancel click handlers pass the action on to the
 * AngleZoneViewModel held in DataContext.
 */
using System.Windows;

namespace Oscilloscope.Gui.ZoneParametrs
{
    public partial class AngleZoneWindow : Window
    {
        public AngleZoneWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DataContext must already hold an AngleZoneViewModel, or the as cast gives null and the
        /// call throws.
        /// </summary>
        private void AngleZoneApply_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as AngleZoneViewModel).ApplyObject();
        }

        private void AngleZoneCancel_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as AngleZoneViewModel).CancelObject();
        }
    }
}
