using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace Oscilloscope.Gui
{
    /// <summary>
    /// Пункт контекстного меню. Щелчок по пункту без флажка тоже ставит IsChecked = true:
    /// обработчики принимают это за команду и сразу сбрасывают флажок. null в списке пунктов
    /// означает разделитель.
    /// </summary>
    public class ContextMenuItemModel : ViewModelBase
    {
        private bool mIsChecked;
        private readonly Func<ChartViewModel, bool> mIsEnabled;

        public ContextMenuItemModel(ChartViewModel chartView, string header, bool isCheckable = false, bool staysOpenOnClick = false,
            Func<ChartViewModel, bool> isEnabled = null)
        {
            ChartView = chartView;
            Header = header ?? chartView?.Channel;
            IsCheckable = isCheckable;
            StaysOpenOnClick = staysOpenOnClick;
            mIsEnabled = isEnabled;
            if (chartView != null)
            {
                chartView.PropertyChanged += ChartView_PropertyChanged;
            }
            ClickCommand = new RelayCommand(p =>
            {
                if (!IsCheckable)
                {
                    IsChecked = true;
                }
            });
        }

        public ChartViewModel ChartView { get; }

        public string Header { get; }

        public bool IsCheckable { get; }

        public bool StaysOpenOnClick { get; }

        /// <summary>
        /// Доступность пункта (по условию над графиком пункта, если оно задано).
        /// </summary>
        public bool IsEnabled => mIsEnabled?.Invoke(ChartView) ?? true;

        public ICommand ClickCommand { get; }

        /// <summary>
        /// Подменю.
        /// </summary>
        public ObservableCollection<ContextMenuItemModel> MenuItems { get; set; }

        /// <summary>
        /// Пункты группы: при IsExclusive отметка пункта снимает отметки с остальных.
        /// </summary>
        public ObservableCollection<ContextMenuItemModel> GroupItems { get; set; }

        public bool IsExclusive { get; set; }

        public int IntValue { get; set; }

        public bool IsChecked
        {
            get { return GetIsChecked(); }
            set
            {
                if (GetIsChecked() == value)
                {
                    return;
                }
                // The others are unchecked first, so the last change handlers see is this item's.
                if (value && IsExclusive && GroupItems != null)
                {
                    foreach (var item in GroupItems)
                    {
                        if (item != this)
                        {
                            item.IsChecked = false;
                        }
                    }
                }
                SetIsChecked(value);
                if (GetIsCheckedPropertyName() == null)
                {
                    RaisePropertyChanged("IsChecked");
                }
            }
        }

        protected virtual bool GetIsChecked()
        {
            return mIsChecked;
        }

        protected virtual void SetIsChecked(bool val)
        {
            mIsChecked = val;
        }

        /// <summary>
        /// Свойство ChartView, которое отражает IsChecked; null, если флажок хранится в пункте.
        /// </summary>
        protected virtual string GetIsCheckedPropertyName()
        {
            return null;
        }

        private void ChartView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == GetIsCheckedPropertyName())
            {
                RaisePropertyChanged("IsChecked");
            }
            if (mIsEnabled != null)
            {
                RaisePropertyChanged("IsEnabled");
            }
        }
    }
}
