using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.SharedResources;

namespace Thorlabs.PMGUI.Devices.Views
{
    /// <summary>
    /// Interaction logic for SpecialControl.xaml: choice of a LimitedDouble setting (wavelength,
    /// responsivity, attenuation) from the device's list, shown as "&lt;number&gt; &lt;unit&gt;", plus a
    /// value of one's own entered in the popup. SelectedItem holds the text of the choice.
    /// </summary>
    public partial class SpecialControl : UserControl, ICleanControl
    {
        public static DependencyProperty SelectedValueProperty = DependencyProperty.Register("SelectedValue", typeof(LimitedDouble), typeof(SpecialControl), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnSelectedValueChanged)));
        public static DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(ObservableCollection<LimitedDouble>), typeof(SpecialControl), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnSourceChanged)));
        /// <summary>
        /// False while settings are locked (logging runs): the choice can't be changed then.
        /// </summary>
        public static DependencyProperty PreventChangeProperty = DependencyProperty.Register("PreventChange", typeof(bool), typeof(SpecialControl), new PropertyMetadata(true));

        /// <summary>Factor from the device value to the shown number, and its number format.</summary>
        private double factor = 1;
        private string numberFormat = string.Empty;
        /// <summary>Set while the list is rebuilt from the device, so no choice is reported.</summary>
        private bool updating;

        public SpecialControl()
        {
            PrivateItems = new ObservableCollection<string>();
            InitializeComponent();
            PopupSpecialControl.PlacementTarget = Selector;
        }

        public event EventHandler CustomSelectedValueChanged;

        public LimitedDouble SelectedValue
        {
            get { return (LimitedDouble)GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }

        public ObservableCollection<LimitedDouble> Source
        {
            get { return (ObservableCollection<LimitedDouble>)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public bool PreventChange
        {
            get { return (bool)GetValue(PreventChangeProperty); }
            set { SetValue(PreventChangeProperty, value); }
        }

        public string AddButtonTitle { get; set; }
        public string Unit { get; set; }
        public string CustomMask { get; set; }

        /// <summary>The text of the current choice, e.g. "650 nm".</summary>
        public string SelectedItem { get; private set; } = string.Empty;

        /// <summary>The entries of the combo box; the last one opens the popup.</summary>
        public ObservableCollection<string> PrivateItems { get; }

        /// <summary>
        /// Sets how a device value is shown: multiplied by factor and written with format (empty
        /// for the default format).
        /// </summary>
        public void Initialize(double factor, string format)
        {
            this.factor = factor;
            this.numberFormat = format;
            ValueEditor.Mask = CustomMask;
            unitLabel.Content = Unit;
            addButton.Content = LocalizationProvider.GetLocalizedValue(AddButtonTitle);
        }

        private string ToText(double value)
        {
            return (value * factor).ToString(numberFormat) + " " + Unit;
        }

        /// <summary>
        /// Rebuilds the entries from Source and selects the one of SelectedValue, adding it when the
        /// list lacks it; nothing is reported to the device.
        /// </summary>
        public void UpdateSelectedItem()
        {
            updating = true;
            PrivateItems.Clear();
            if (Source != null)
            {
                foreach (LimitedDouble item in Source)
                    PrivateItems.Add(ToText(item.Value));
            }
            if (SelectedValue != null)
            {
                SelectedItem = ToText(SelectedValue.Value);
                if (!PrivateItems.Contains(SelectedItem))
                    PrivateItems.Insert(0, SelectedItem);
            }
            PrivateItems.Add(LocalizationProvider.GetLocalizedValue("Edit"));
            Selector.SelectedItem = SelectedValue != null ? SelectedItem : null;
            updating = false;
        }

        private static void OnSelectedValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SpecialControl control = (SpecialControl)d;
            if (e.OldValue is LimitedDouble oldValue)
                oldValue.PropertyChanged -= control.SelectedValuePropertyChanged;
            if (e.NewValue is LimitedDouble newValue)
                newValue.PropertyChanged += control.SelectedValuePropertyChanged;
            control.UpdateSelectedItem();
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SpecialControl control = (SpecialControl)d;
            if (e.OldValue is ObservableCollection<LimitedDouble> oldSource)
                oldSource.CollectionChanged -= control.SourceCollectionChanged;
            if (e.NewValue is ObservableCollection<LimitedDouble> newSource)
                newSource.CollectionChanged += control.SourceCollectionChanged;
            control.UpdateSelectedItem();
        }

        private void SelectedValuePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(UpdateSelectedItem));
        }

        private void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(UpdateSelectedItem));
        }

        /// <summary>
        /// The last entry opens the popup with the current value; any other entry is the new
        /// choice and is reported.
        /// </summary>
        private void SelectorSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (updating || Selector.SelectedItem == null)
                return;
            if (Selector.SelectedIndex == PrivateItems.Count - 1)
            {
                updating = true;
                Selector.SelectedItem = SelectedValue != null ? SelectedItem : null;
                updating = false;
                if (SelectedValue != null)
                {
                    ValueEditor.ValueConstraint.MinInclusive = SelectedValue.LowerBound * factor;
                    ValueEditor.ValueConstraint.MaxInclusive = SelectedValue.UpperBound * factor;
                    ValueEditor.Value = SelectedValue.Value * factor;
                }
                PopupSpecialControl.IsOpen = true;
                return;
            }
            SelectedItem = (string)Selector.SelectedItem;
            CustomSelectedValueChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reports the entered value as the new choice; values outside the device's limits are
        /// refused by leaving the popup open.
        /// </summary>
        private void AddValue(object sender, RoutedEventArgs e)
        {
            if (ValueEditor.Value == null)
                return;
            double value = Convert.ToDouble(ValueEditor.Value);
            if (SelectedValue != null && (value < SelectedValue.LowerBound * factor || value > SelectedValue.UpperBound * factor))
                return;
            PopupSpecialControl.IsOpen = false;
            SelectedItem = value.ToString(numberFormat) + " " + Unit;
            CustomSelectedValueChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ValueEditorKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                AddValue(sender, e);
        }

        /// <summary>
        /// Cleanly release the memory of this control
        /// </summary>
        public void Free()
        {
            // Clearing the bindings sets SelectedValue and Source back to null, which also unhooks
            // their change events.
            BindingOperations.ClearAllBindings(this);
            this.CustomSelectedValueChanged = null;
        }
    }
}
