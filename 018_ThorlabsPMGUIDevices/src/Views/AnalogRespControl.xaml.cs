#region Imports
using Infragistics.Controls.Editors;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.SharedResources;
#endregion

namespace Thorlabs.PMGUI.Devices.Views
{
	/// <summary>
	/// Interaction logic for AnalogRespControl.xaml
	/// </summary>
	public partial class AnalogRespControl : UserControl, ICleanControl
	{
		/// <summary>
		/// Localization key of the control title
		/// </summary>
		private string titleKey;

		#region Public Properties
		/// <summary>
		/// Gets or sets the index of the currently selected item in the list view.
		/// This is used to determine the active tuple in the observable collection.
		/// </summary>
		public int ActualIndex { get; set; }

		/// <summary>
		/// Determine if any events should fire during initialization of the control
		/// </summary>
		public bool PreventChange
		{
			get { return (bool)GetValue(PreventChangeProperty); }
			set { SetValue(PreventChangeProperty, value); }
		}
		/// <summary>
		/// Defaults to true.
		/// </summary>
		public static DependencyProperty PreventChangeProperty = DependencyProperty.Register("PreventChange", typeof(bool), typeof(AnalogRespControl), new PropertyMetadata(true));

		/// <summary>
		/// Dependency Property for the source Observable Collection
		/// </summary>
		public ObservableCollection<BindKeyDouble> Source
		{
			get { return (ObservableCollection<BindKeyDouble>)GetValue(SourceProperty); }
			set { SetValue(SourceProperty, value); }
		}
		/// <summary>
		/// Changing Source rebuilds PrivateItems only when a SelectedValue already exists;
		/// otherwise the combo box list stays as it was.
		/// </summary>
		public static DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(ObservableCollection<BindKeyDouble>), typeof(AnalogRespControl), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnSourceChanged)));
		/// <summary>
		/// Fires whenever the Source property is changed. Ape the behavior of the selected item.
		/// </summary>
		/// <param name="d">The AnalogRespControl instance</param>
		/// <param name="e">The property changed instance</param>
		private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			//Don't do anything if the designer has control
			if (Application.Current == null) return;
			if (d is AnalogRespControl)
			{
				AnalogRespControl arc = (AnalogRespControl)d as AnalogRespControl;
				if (arc.SelectedValue != null)
				{
					if (arc.Source != null && arc.SelectedValue != null)
					{
						arc.PrivateItems.Clear();
						foreach (BindKeyDouble item in arc.Source)
							arc.PrivateItems.Add(item);
						//Make sure the "Edit" link is at the bottom of the collection
						if (arc.PrivateItems.Count > 0)
							arc.PrivateItems.Add(new BindKeyDouble(LocalizationProvider.GetLocalizedValue("Edit"), 0));
					}

					if (arc.SelectedValue != null && arc.Source != null)
					{
						for (int i = 0; i < arc.Source.Count; i++)
						{
							// Values are matched with a tolerance of 1e-7 rather than ==, because
							// stored values come from unit division and may differ in the last
							// bits.
							if (Math.Abs(arc.SelectedValue.Value - arc.Source[i].Value) < 0.0000001)
							{
								arc.ActualView.SelectedIndex = i;
                                arc.Selector.SelectedIndex = i;
                                break;
							}
						}

						if (arc.SelectedValue.Key.Contains("µm") || arc.SelectedValue.Key.Contains("mm") || arc.SelectedValue.Key.Contains("a.u."))
						{
							if (arc.ValueEditor != null)
							{
								// Keys with "mm", or "V/a.u." without "kV", get limits scaled by
								// 1000. With the defaults 0.00001 and 10 that gives an entry range
								// of 0.01 to 10000.
								if (arc.SelectedValue.Key.Contains("mm") || (arc.SelectedValue.Key.Contains("V/a.u.") && !arc.SelectedValue.Key.Contains("kV")))
								{
									arc.ValueEditor.ValueConstraint.MinInclusive = arc.MinEnterLimit * 1000;
									arc.ValueEditor.ValueConstraint.MaxInclusive = arc.MaxEnterLimit * 1000;
								}
								else
								{
									arc.ValueEditor.ValueConstraint.MinInclusive = arc.MinEnterLimit;
									arc.ValueEditor.ValueConstraint.MaxInclusive = arc.MaxEnterLimit;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the currently selected Wavelength item.
		/// Keep in sync with the Selected item of the ListView.
		/// </summary>
		public BindKeyDouble SelectedValue
		{
			get { return (BindKeyDouble)GetValue(SelectedValueProperty); }
			set { SetValue(SelectedValueProperty, value); }
		}
		public static DependencyProperty SelectedValueProperty = DependencyProperty.Register("SelectedValue", typeof(BindKeyDouble), typeof(AnalogRespControl), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnSelectedValueChanged)));
		/// <summary>
		/// Fires whenever the Selected Wavelength property is changed. Ape the behavior of the selected item.
		/// </summary>
		/// <param name="d">The AnalogRespControl instance</param>
		/// <param name="e">The property changed instance</param>
		private static void OnSelectedValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			//Don't do anything if the designer has control
			if (Application.Current == null) return;
			if (d is AnalogRespControl)
			{
				AnalogRespControl arc = (AnalogRespControl)d as AnalogRespControl;
				// A null SelectedValue empties the combo box list, including the "Edit" entry.
				if (arc != null && arc.SelectedValue == null)
				{
					arc.PrivateItems.Clear();
					return;
				}
				if (arc.SelectedValue != null && arc.Source != null)
				{
					for (int i = 0; i < arc.Source.Count; i++)
					{
						if (Math.Abs(arc.SelectedValue.Value - arc.Source[i].Value) < 0.0000001)
						{
							arc.ActualView.SelectedIndex = i;
                            arc.Selector.SelectedIndex = i;
                            break;
						}
					}

					if (arc.SelectedValue.Key.Contains("µm") || arc.SelectedValue.Key.Contains("mm") || arc.SelectedValue.Key.Contains("a.u."))
					{
						if (arc.ValueEditor != null)
						{
							if (arc.SelectedValue.Key.Contains("mm") || (arc.SelectedValue.Key.Contains("V/a.u.") && !arc.SelectedValue.Key.Contains("kV")))
							{
								arc.ValueEditor.ValueConstraint.MinInclusive = arc.MinEnterLimit * 1000;
								arc.ValueEditor.ValueConstraint.MaxInclusive = arc.MaxEnterLimit * 1000;
							}
							else
							{
								arc.ValueEditor.ValueConstraint.MinInclusive = arc.MinEnterLimit;
								arc.ValueEditor.ValueConstraint.MaxInclusive = arc.MaxEnterLimit;
							}
						}
					}
				}
			}
		}

        #region CustomDependenciesForSelectedItem
        public event EventHandler CustomSelectedValueChanged;
        #endregion

        /// <summary>
        /// Gets or sets the list of wavelengths displayed by the control.
        /// </summary>
        public ObservableCollection<BindKeyDouble> PrivateItems { get; set; }
		/// <summary>
		/// Keeps track of how bottom right button should work. First use will be sorting it
		/// to use the second sorting order.  The next use will be to use the next sorting 
		/// order, and so forth.
		/// </summary>
		private bool sortedUp = true;
		/// <summary>
		/// When entering a value manually, we should not change the value entered manually
		/// </summary>
		private bool listSelectionUpdate = true;
		/// <summary>
		/// Avoid SelectionChanged handler reentry
		/// </summary>
		private bool comboBoxUpdateEnable = true;
		#endregion

		#region Min/Max Limit
		/// <summary>
		/// Entry limits in the base unit. They are multiplied by 1000 for "mm" and plain "V/a.u."
		/// units, and must be set before a selection is made to take effect.
		/// </summary>
		public Double MinEnterLimit
		{
			get;
			set;
		} = 0.00001;
		public Double MaxEnterLimit
		{
			get;
			set;
		} = 10;
		#endregion

		#region Constructors

		/// <summary>
		/// Constructor for the AnalogRespControl
		/// </summary>
		/// <param name="titleKey">The title for the control</param>
	    public AnalogRespControl(String titleKey)
		{
			this.titleKey = titleKey;
			PrivateItems = new ObservableCollection<BindKeyDouble>();
			InitializeComponent();
			title.Content = LocalizationProvider.GetLocalizedValue(titleKey);
			this.Loaded += AnalogRespControl_Loaded;
		}

		private void AnalogRespControl_Loaded(object sender, RoutedEventArgs e)
		{
			if (Application.Current != null)
			{
				PopupSpecialControl.PlacementTarget = Application.Current.MainWindow;
			}
			// Keys are rewritten in place to the decimal separator of the current culture. Only
			// "de-DE" uses a comma; every other culture gets a point.
			CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;
			if (Source != null)
			{
				foreach (BindKeyDouble item in Source)
				{
					if (cultureInfo.Name.Equals("de-DE") && item.Key.Contains("."))
					{
						item.Key = item.Key.Replace('.', ',');
					}
					else if (!cultureInfo.Name.Equals("de-DE") && item.Key.Contains(","))
					{
						item.Key = item.Key.Replace(',', '.');
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// this is the sort button.  Since the popup needs to be refreshed, we figure it
		/// most efficient not to spend time getting it to refresh via binding, but by manually
		/// refreshing the contents of the only used ListView.  This is a very simple refresh
		/// of the entire ListView.
		/// </summary>
		/// <param name="sender">Button that has been pressed</param>
		/// <param name="e">Routed Event arguements</param>
		private void SortUp(object sender, RoutedEventArgs e)
		{
			//Cast the sender object as a button
			Button s = sender as Button;
			//If the conversion fails, return and do nothing
			if (s == null) return;
			//If the Popup is Open.
			if (PopupSpecialControl != null && PopupSpecialControl.IsOpen)
			{
				//Prepare the list response
				IOrderedEnumerable<BindKeyDouble> newList = null;

				//Prepare the value to keep selection when sorted
				if (ActualView.SelectedIndex > Source.Count || ActualView.SelectedIndex < 0)
				{
					return;
				}
				// The selected value is remembered so the same entry can be selected again after
				// the reorder. If several entries share this value, the first one wins.
				double selected = Source[ActualView.SelectedIndex].Value;

				// The button alternates: the first press sorts ascending and relabels itself for
				// descending, the next press sorts descending.
				if (sortedUp)
				{
					if (Source != null && Source.Count > 0)
					{
						newList = Source.OrderBy(d => d.Value);
					}
					s.Content = LocalizationProvider.GetLocalizedValue("SortDown");
					sortedUp = false;
				}
				else
				{
					if (Source != null && Source.Count > 0)
					{
						newList = Source.OrderByDescending(d => d.Value);
					}
					s.Content = LocalizationProvider.GetLocalizedValue("SortUp");
					sortedUp = true;
				}

				//Reload and resort the data in the binded collection
				if (newList != null)
				{
					// The sorted sequence is lazy over Source, so it is copied to a list before
					// Source is cleared.
					List<BindKeyDouble> newdata = new List<BindKeyDouble>();
					foreach (BindKeyDouble item in newList)
                        newdata.Add(item);
                    Source.Clear();
                    foreach (BindKeyDouble item in newdata)
                        Source.Add(item);
                    for (int i = 0; i < Source.Count; i++)
					{
						if (Source[i].Value == selected)
						{
							ActualView.SelectedIndex = i;
                            Selector.SelectedIndex = i;
                            SelectedValue = Source[i];
							break;
						}
					}
				}
			}
		}

		//Will pop open the popup
		private void ComboBoxSelectionChanged(Object sender, SelectionChangedEventArgs e)
		{
			if (Application.Current == null)
			{
				return;
			}
			ComboBox s = sender as ComboBox;
			if (s.SelectedValue != null)
			{
				// Choosing the trailing "Edit" entry opens the popup instead of selecting a value.
				// The list handler is called directly so the editor and units reflect the current
				// list selection.
				if ((s.SelectedValue as BindKeyDouble).Key.Equals(LocalizationProvider.GetLocalizedValue("Edit")))
				{
					Keyboard.ClearFocus();
					PopupSpecialControl.IsOpen = true;
					ActualView_SelectionChanged(null, null);
				}
				else
				{
					// The last combo box item is the "Edit" entry and has no counterpart in the
					// list view, so it is not copied across.
					if (Selector.SelectedIndex != Selector.Items.Count - 1)
						ActualView.SelectedIndex = Selector.SelectedIndex;
					CustomSelectedValueChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		private void PopupClosed(object sender, EventArgs e)
		{
			if (Application.Current == null)
			{
				return;
			}
			// The combo box list is rebuilt from Source so that adds, deletes, sorting and moves
			// made in the popup show up, with "Edit" kept last.
			PrivateItems.Clear();
			foreach (BindKeyDouble item in Source)
				PrivateItems.Add(item);
			//Make sure the "Edit" link is at the bottom of the collection
			if (PrivateItems.Count > 0)
				PrivateItems.Add(new BindKeyDouble(LocalizationProvider.GetLocalizedValue("Edit"), 0));
			Selector.SelectedIndex = ActualView.SelectedIndex;
		}

		private void Popup_Opened(object sender, EventArgs e)
		{
			if (Application.Current != null)
			{
				PopupSpecialControl.PlacementTarget = Application.Current.MainWindow;
			}
			//Focus to the listview
			Keyboard.Focus(ActualView);
		}

		/// <summary>
		/// Button Response to add a wavelength to the list of available wavelenghts.
		/// </summary>
		/// <param name="sender">Button that has been pressed</param>
		/// <param name="e">Routed Event arguements</param>
		private void AddNewWavelength(object sender, RoutedEventArgs e)
		{
			// The new entry is a copy of the current selection, so duplicates start with an
			// identical key and value. SelectedValue must not be null here.
			BindKeyDouble newBind = new BindKeyDouble(SelectedValue.Key, SelectedValue.Value);
			Source.Add(newBind);
			Keyboard.Focus(ActualView);
			//Make sure updating ValueEditor. Otherwise, ValueChanged event may not be fired because same value when changing to index at the end.
			ActualView.SelectedIndex = ActualView.Items.Count - 1;
		}

		/// <summary>
		/// Button Response to remove a wavelength to the list of available wavelengths.
		/// </summary>
		/// <param name="sender">Button that has been pressed</param>
		/// <param name="e">Routed Event arguements</param>
		private void delete(object sender, RoutedEventArgs e)
		{
			int index = ActualView.SelectedIndex;
			if (index > -1)
			{
				// The last remaining entry is never deleted, so the list cannot become empty. The
				// selection then always returns to the first entry.
				if (Source.Count > 1)
				{
					Source.RemoveAt(index);
				}
			}
			Keyboard.Focus(ActualView);
			ActualView.SelectedIndex = 0;
		}

		/// <summary>
		/// Handles the double mouse click in the middle of the list. This enables switching to the desired
		/// wavelength, assuming the user has scrolled the list to the wanted wavelength and then simply 
		/// double clicks
		/// </summary>
		/// <param name="sender">ListBox that has been double clicked</param>
		/// <param name="e">Mouse Event Arguments</param>
		private void ActualViewMouseDoubleClick(Object sender, MouseButtonEventArgs e)
		{
			PopupSpecialControl.IsOpen = false;
		}

		/// <summary>
		/// Keyboard response to either arrows or pressing enter for the list.
		/// </summary>
		/// <param name="sender">ListBox that has been interacted with and has data</param>
		/// <param name="e">Key pressed arguements</param>
		private void ActualViewKeyDown(Object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
				PopupSpecialControl.IsOpen = false;
		}

		/// <summary>
		/// Closes the Popup control.
		/// </summary>
		/// <param name="sender">Button that was pressed</param>
		/// <param name="e">Routed Event arguements</param>
		private void Close(object sender, RoutedEventArgs e)
		{
			PopupSpecialControl.IsOpen = false;
		}

		/// <summary>
		/// Every time the user changes the selection in the list, update the value editor, the unit
		/// and the bound selected value with the current entry.
		/// </summary>
		/// <param name="sender">List that has changed</param>
		/// <param name="e">Event arguements</param>
		private void ActualView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ActualIndex = ActualView.SelectedIndex;

			var d = ActualView.SelectedItem as BindKeyDouble;
			if (d == null)
				return;

			Double wavelength = 1;
			// Keys are expected in the form "<number> <unit>". A key without a space makes keys[1]
			// throw.
			string[] keys = d.Key.Split(' ');
			string numberString = keys[0];
			string unit = keys[1];
			int index = 0;
			var unitsCandidates = unitsComboBox.ItemsSource as ObservableCollection<Tuple<String, Double>>;
			if (unitsCandidates == null)
				return;
			else if (unitsCandidates != null)
			{
				foreach (Tuple<String, Double> u in unitsCandidates)
				{
					if (u.Item1.Equals(unit))
					{
						// The flag suppresses unitsComboBox_SelectionChanged, so syncing the unit
						// combo box does not convert the stored value.
						comboBoxUpdateEnable = false;
						unitsComboBox.SelectedIndex = index;
						comboBoxUpdateEnable = true;
						break;
					}
					index++;
				}
			}
			CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;
			if (cultureInfo.Name.Equals("de-DE") && numberString.Contains(".")) {
				numberString = numberString.Replace('.', ',');
			}
			else if (!cultureInfo.Name.Equals("de-DE") && numberString.Contains(",")) {
				numberString = numberString.Replace(',', '.');
			}
			if (Double.TryParse(numberString, out wavelength))
			{
				// The flag stops ValueEditor_ValueChanged from rewriting the key and value that
				// were just read from the list.
				listSelectionUpdate = false;
				ValueEditor.Value = wavelength;
				listSelectionUpdate = true;
			}

			//Setting the bind correctly to the actual list (Source) to ensure propper
			//UI update when the sorting buttons (SortUp) are selected... Since a series
			//of wavelength sorting can be done prior to closing the popup.
			if (ActualIndex >= 0 && ActualIndex < Source.Count)
			{
				SelectedValue = Source[ActualIndex];
					
				if (SelectedValue.Key.Contains("µm") || SelectedValue.Key.Contains("mm") || SelectedValue.Key.Contains("a.u."))
				{
					if (ValueEditor != null)
					{
						if (SelectedValue.Key.Contains("mm") || (SelectedValue.Key.Contains("V/a.u.") && !SelectedValue.Key.Contains("kV")))
						{
							ValueEditor.ValueConstraint.MinInclusive = MinEnterLimit * 1000;
							ValueEditor.ValueConstraint.MaxInclusive = MaxEnterLimit * 1000;

						}
						else
						{
							ValueEditor.ValueConstraint.MinInclusive = MinEnterLimit;
							ValueEditor.ValueConstraint.MaxInclusive = MaxEnterLimit;
						}
					}
				}
			}
		}

		//Converts the selected entry into the newly chosen unit.
		private void unitsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (!comboBoxUpdateEnable) {
				return;
			}
			// The number part of the key is kept and only the unit text changes.
			if (Source != null && ActualIndex >= 0 && ActualIndex < Source.Count && ValueEditor != null && ValueEditor.Value != null && unitsComboBox.SelectedValue != null)
			{
				string[] keys = Source[ActualIndex].Key.Split(' ');
				string numberString = keys[0];
				string unit = keys[1];
				Source[ActualIndex].Key = numberString + " " + (unitsComboBox.SelectedValue as Tuple<String, Double>).Item1;
				if ((unitsComboBox.SelectedValue as Tuple<String, Double>).Item1.Contains("µm") || (unitsComboBox.SelectedValue as Tuple<String, Double>).Item1.Contains("mm") || (unitsComboBox.SelectedValue as Tuple<String, Double>).Item1.Contains("a.u."))
				{
					// For µm, mm and a.u. units the value is divided by the unit factor; all other
					// units multiply. For example, with a factor of 1000 an editor value of 500 is
					// stored as 0.5.
					Source[ActualIndex].Value = (Double)ValueEditor.Value / (unitsComboBox.SelectedValue as Tuple<String, Double>).Item2;
					if (ValueEditor != null)
					{
						if ((unitsComboBox.SelectedValue as Tuple<String, Double>).Item1.Contains("mm") || ((unitsComboBox.SelectedValue as Tuple<String, Double>).Item1.Contains("V/a.u.") && !(unitsComboBox.SelectedValue as Tuple<String, Double>).Item1.Contains("kV")))
						{
							ValueEditor.ValueConstraint.MinInclusive = MinEnterLimit * 1000;
							ValueEditor.ValueConstraint.MaxInclusive = MaxEnterLimit * 1000;
						}
						else
						{
							ValueEditor.ValueConstraint.MinInclusive = MinEnterLimit;
							ValueEditor.ValueConstraint.MaxInclusive = MaxEnterLimit;
						}

						// The converted value is clamped into the new unit's range, and the editor
						// is updated to show the clamped value.
						if (Source[ActualIndex].Value < (Double)ValueEditor.ValueConstraint.MinInclusive)
						{
							Source[ActualIndex].Value = (Double)ValueEditor.ValueConstraint.MinInclusive;
							ValueEditor.Value = Source[ActualIndex].Value;
						}

						if (Source[ActualIndex].Value > (Double)ValueEditor.ValueConstraint.MaxInclusive)
						{
							Source[ActualIndex].Value = (Double)ValueEditor.ValueConstraint.MaxInclusive;
							ValueEditor.Value = Source[ActualIndex].Value;
						}
						SelectedValue.Key = Source[ActualIndex].Key;
						SelectedValue.Value = Source[ActualIndex].Value;

					}
				}
				else
				{
					Source[ActualIndex].Value = (Double)ValueEditor.Value * (unitsComboBox.SelectedValue as Tuple<String, Double>).Item2;
					SelectedValue.Key = Source[ActualIndex].Key;
					SelectedValue.Value = Source[ActualIndex].Value;
				}
			}

		}
		private void ValueEditor_ValueChanged(object sender, EventArgs e)
		{
			if (!listSelectionUpdate) {
				return;
			}
			if (Source != null && ActualIndex >= 0 && ActualIndex < Source.Count && ValueEditor != null && ValueEditor.Value != null && unitsComboBox.SelectedValue != null)
			{
				string[] keys = Source[ActualIndex].Key.Split(' ');
				string numberString = keys[0];
				string unit = keys[1];
				// The key takes the editor's text form of the number in the current culture. The
				// stored value is always the editor value times the unit factor.
				Source[ActualIndex].Key = ValueEditor.Value.ToString() + " " + unit;
				Source[ActualIndex].Value = (Double)ValueEditor.Value * (unitsComboBox.SelectedValue as Tuple<String, Double>).Item2;
				SelectedValue.Key = Source[ActualIndex].Key;
				SelectedValue.Value = Source[ActualIndex].Value;
			}

		}
		#region ICleanControl
		/// <summary>
		/// Cleanly release the memory of this control
		/// </summary>
		public void Free()
		{
			// Bindings and event subscribers are dropped so that this control no longer holds
			// references to its view model and listeners.
			BindingOperations.ClearAllBindings(this);
			this.DataContext = null;
            this.CustomSelectedValueChanged = null;
		}
		#endregion

		//Easy button responses
		#region EasyMovementButtons
		private void MoveUp(object sender, RoutedEventArgs e)
		{
			// Runs only while the popup is open and the entry is not already first. Both selectors
			// and SelectedValue follow the moved entry.
			if (sender is Button &&  PopupSpecialControl != null && PopupSpecialControl.IsOpen && ActualView.SelectedIndex > 0)
			{
				BindKeyDouble d = Source[ActualView.SelectedIndex];
				int selectedIndex = ActualView.SelectedIndex;
				Source.RemoveAt(ActualView.SelectedIndex);
				Source.Insert(selectedIndex - 1, d);
                ActualView.SelectedIndex = selectedIndex - 1;
                Selector.SelectedIndex = selectedIndex - 1;
				SelectedValue = d;
			}
		}
		private void MoveDown(object sender, RoutedEventArgs e)
		{
			// Runs only while the popup is open and an entry other than the last is selected.
			if (sender is Button && PopupSpecialControl != null && PopupSpecialControl.IsOpen && ActualView.SelectedIndex >= 0 && ActualView.SelectedIndex < Source.Count - 1)
			{
				BindKeyDouble d = Source[ActualView.SelectedIndex];
				int selectedIndex = ActualView.SelectedIndex;
				Source.RemoveAt(ActualView.SelectedIndex);
				Source.Insert(selectedIndex + 1, d);
                ActualView.SelectedIndex = selectedIndex + 1;
                Selector.SelectedIndex = selectedIndex + 1;
				SelectedValue = d;
			}
		}
		#endregion
	}
}
