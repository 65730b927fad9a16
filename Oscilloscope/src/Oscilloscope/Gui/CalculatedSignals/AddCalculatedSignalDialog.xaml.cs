/*
 * Hosts the calculated-signal editor as a window owned by the document's parent window, with one
 * CalculatedSignalModel as DataContext. Every user action goes to that model. The tree selection
 * is passed on each time it changes, so the model already holds the current item when the edit or
 * remove button is pressed.
 */
using System.Collections.Generic;
using System.Windows;
using Oscilloscope.Data;

namespace Oscilloscope.Gui.CalculatedSignals
{
    /// <summary>
    /// Диалог добавления расчетных сигналов
    /// </summary>
    public partial class AddCalculatedSignalDialog : Window
    {
        private readonly CalculatedSignalModel mModel;

        public AddCalculatedSignalDialog(FileViewModel fileViewModel, List<UserFormulaData> userFormulaList)
        {
            InitializeComponent();
            Owner = fileViewModel.ParentWindow;
            DataContext = mModel = new CalculatedSignalModel(fileViewModel, userFormulaList);
        }

        private void FormulaTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            mModel.SelectedValue = e.NewValue;
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            mModel.AddSignal();
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            mModel.EditSelectedItem();
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            mModel.RemoveSelectedItem();
        }
    }
}
