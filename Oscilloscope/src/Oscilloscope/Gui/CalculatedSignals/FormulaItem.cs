/*
 * Models one node of the calculated-signal tree and turns its input fields into the dictionary of
 * inputs a calculated signal is built from. The constructor links each input group back to the
 * node, so a field finds its owning item through field.Parent.Parent. Clear re-points shared
 * fields at this node's groups, resets them and then fires TriggerAction for fields that carry
 * text. TriggerField_PropertyChanged does the same on later edits, and mClearing mutes it during
 * the reset. Children holds the sub-nodes shown in the tree.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Aga.Controls.Tree;
using Oscilloscope.Data.CalculatedSignals;

namespace Oscilloscope.Gui.CalculatedSignals
{
    /// <summary>
    /// Node of the calculated-signal tree: a group (no formula, no inputs), the user-formula editor
    /// (inputs, no formula) or a formula with its input groups and channel name.
    /// </summary>
    internal class FormulaItem : ViewModelBase, ITreeNode
    {
        private readonly string mName;
        private string mNameText;
        private bool mIsExpanded;
        private InputValueField[] mTriggerInputValueField;
        private bool mClearing;

        public FormulaItem(int id, string name, string iconName, CalculatedSignalFormula formula, InputValueGroup[] inputGroups,
            bool copySourcePoints = false, bool extendedMode = false)
        {
            Id = id;
            mName = name;
            Formula = formula;
            InputGroups = inputGroups;
            CopySourcePoints = copySourcePoints;
            if (InputGroups != null)
                foreach (var g in InputGroups)
                    g.Parent = this;
            // Only formula nodes start with their name as editable text; groups and the user
            // editor start with null.
            if (Formula != null)
                mNameText = Name;
        }

        public int Id { get; }
        /// <summary>
        /// The explicit name wins; a node built with a null name shows its formula's friendly name,
        /// or null if it has no formula either.
        /// </summary>
        public string Name => mName ?? Formula?.FriendlyName;
        public CalculatedSignalFormula Formula { get; }
        public InputValueGroup[] InputGroups { get; }
        public bool CopySourcePoints { get; }
        public ObservableCollection<FormulaItem> Children { get; } = new ObservableCollection<FormulaItem>();

        public string NameText
        {
            get => mNameText;
            set
            {
                if (mNameText == value)
                    return;
                mNameText = value;
                RaisePropertyChanged(nameof(NameText));
            }
        }

        public bool IsExpanded
        {
            get => mIsExpanded;
            set
            {
                if (mIsExpanded == value)
                    return;
                mIsExpanded = value;
                RaisePropertyChanged(nameof(IsExpanded));
            }
        }

        public string NameLabelText { get; set; }
        public string ActionButtonText { get; set; }
        public ICommand ActionButtonCommand { get; set; }
        public bool ResetNameTextToName { get; set; }
        public bool CanBeRemoved { get; set; }
        /// <summary>
        /// Selecting the item clears it (CalculatedSignalModel.SelectedValue).
        /// </summary>
        public bool ClearOnSelect { get; set; } = true;
        public Action<FormulaItem, InputValueField> TriggerAction { get; set; }
        public Func<FormulaItem, bool> GetUsePointValues { get; set; }

        /// <summary>
        /// Fields whose text change renames the item through TriggerAction while they belong to it.
        /// </summary>
        public InputValueField[] TriggerInputValueField
        {
            get => mTriggerInputValueField;
            set
            {
                // Each assignment subscribes the handler to every field in the array, so the value
                // must not be null. A field shared by several items is subscribed by each of them,
                // and the handler filters by owner.
                mTriggerInputValueField = value;
                foreach (var f in value)
                    f.PropertyChanged += TriggerField_PropertyChanged;
            }
        }

        /// <summary>
        /// Flattens the fields of every group that has any; a null InputGroups yields an empty
        /// sequence.
        /// </summary>
        private IEnumerable<InputValueField> Fields =>
            (InputGroups ?? new InputValueGroup[0]).Where(g => g.InputFields != null).SelectMany(g => g.InputFields);

        /// <summary>
        /// Inputs for CalculatedSignalData, keyed "prefix.label" or "label": selected charts, and
        /// the values of the other fields.
        /// </summary>
        public Dictionary<string, CalculatedSignalData.FormulaInputValue> InputFields
        {
            get
            {
                // UsePointValues is set on every read, so reading InputFields also changes
                // Formula.
                if (Formula != null && GetUsePointValues != null)
                    Formula.UsePointValues = GetUsePointValues(this);
                var inputs = new Dictionary<string, CalculatedSignalData.FormulaInputValue>();
                foreach (var g in (InputGroups ?? new InputValueGroup[0]).Where(g => g.InputFields != null))
                    foreach (var f in g.InputFields)
                    {
                        // Example: prefix "U" and label "A" give the key "U.A", and an empty
                        // prefix gives just "A". A later field with the same key overwrites the
                        // earlier one.
                        var key = string.IsNullOrEmpty(g.Prefix) ? f.Label : g.Prefix + "." + f.Label;
                        // Fields without a chart list contribute their number. Chart-list fields
                        // contribute the selected chart's data and are left out while nothing is
                        // selected.
                        if (!f.IsChartListVisible)
                            inputs[key] = new CalculatedSignalData.FormulaInputValue(null, f.FloatValue);
                        else if (f.SelectedValue != null)
                            inputs[key] = new CalculatedSignalData.FormulaInputValue(f.SelectedValue.ChartOne);
                    }
                return inputs;
            }
        }

        /// <summary>
        /// Adds a child; expand opens this node to show it.
        /// </summary>
        public void Add(FormulaItem item, bool expand)
        {
            Children.Add(item);
            if (expand)
                IsExpanded = true;
        }

        /// <summary>
        /// Resets the name and the inputs (the user editor's expression too), re-selects the
        /// channels of the section, shows the input groups the selectors ask for and renames the item.
        /// </summary>
        public void Clear(bool applyCurrentValues)
        {
            // Runs before the InputGroups check, so a group node still gets its name text reset.
            NameText = ResetNameTextToName ? Name : null;
            if (InputGroups == null)
                return;
            // Set while fields are reset so their Text changes don't reach TriggerAction one by
            // one; the trigger runs once per field at the end instead.
            mClearing = true;
            foreach (var g in InputGroups)
            {
                foreach (var f in g.InputFields ?? new InputValueField[0])
                {
                    // Shared fields answer to the item that uses them now.
                    f.Parent = g;
                    // For the user editor (no formula), plain text boxes without a button are
                    // emptied, the expression among them.
                    if (Formula == null && f.IsTextVisible && !f.ShowButton)
                        f.Text = null;
                }
                g.Clear(applyCurrentValues);
            }
            // Runs after the groups' own Clear, so the shown text matches the selection it left:
            // the selected chart's channel, else the selected list item's text.
            foreach (var f in Fields.Where(f => f.IsChartListVisible || f.IsValueListVisible))
                f.Text = f.SelectedValue?.Channel ?? f.SelectedItem?.ToString();
            mClearing = false;

            // A NameGroup selector with a non-zero Group shows the groups of Group 0 and of its
            // own group and collapses the rest. With several selectors, the last one wins.
            // Example: a selector of Group 2 leaves groups 0 and 2 visible.
            foreach (var selector in Fields.Select(f => f.SelectedItem).OfType<NameGroup>().Where(n => n.Group != 0))
                foreach (var g in InputGroups)
                    g.IsVisible = g.Group == 0 || g.Group == selector.Group ? Visibility.Visible : Visibility.Collapsed;

            // Fields with null text are skipped, so nothing is renamed from an empty field.
            if (TriggerAction != null && TriggerInputValueField != null)
                foreach (var f in TriggerInputValueField.Where(f => f.Text != null))
                    TriggerAction(this, f);
        }

        private void TriggerField_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var f = (InputValueField)sender;
            // Fires only for Text changes made outside Clear, and only while the field's group
            // belongs to this item, since shared fields may be attached to another item's group.
            if (!mClearing && TriggerAction != null && e.PropertyName == nameof(InputValueField.Text) && f.Parent?.Parent == this)
                TriggerAction(this, f);
        }
    }
}
