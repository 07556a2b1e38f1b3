namespace Thorlabs.PMGUI.SharedResources
{
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;

	using Prism.Mvvm;

	using WPFLocalizeExtension.Engine;

	/// <summary>
	/// This class is used to keep track of the chart settings.
	/// </summary>
	public class ChartSettings : BindableBase
	{
		/// <summary>
		/// Saves whether the second chart is visible. Must be saved, because it is used in the configuration.
		/// </summary>
		private bool isSecondChartVisible;

		/// <summary>
		/// Initializes a new instance of the ChartSettings class.
		/// </summary>
		public ChartSettings()
		{
			// Only this constructor subscribes to language changes, so settings made with the copy
			// constructor are not retranslated. The static LocalizeDictionary instance keeps a
			// reference to every object built here.
			this.Parameters = new ObservableCollection<DisplayString>();
			this.SubSettingsFirstChart = new ChartSubSettings();
			this.SubSettingsSecondChart = new ChartSubSettings();
			this.IndicesToRead = new List<int>();
			this.IsSecondChartVisible = false;
			LocalizeDictionary.Instance.PropertyChanged += this.LocalizeDictionaryChanged;
		}

		/// <summary>
		/// Initializes a new instance of the ChartSettings class.
		/// </summary>
		/// <param name="newSettings">Chart settings currently in use.</param>
		public ChartSettings(ChartSettings newSettings)
		{
			// All collections are created before copying, so a null collection in the source gives
			// an empty one in the copy instead of null.
			this.Parameters = new ObservableCollection<DisplayString>();
			this.SubSettingsFirstChart = new ChartSubSettings();
			this.SubSettingsSecondChart = new ChartSubSettings();
			this.IndicesToRead = new List<int>();
			this.IsSecondChartVisible = false;

			// Each parameter is copied into a new DisplayString. Its UnitKey, UnitName and
			// DisplayUnit must be non-null, because string.Copy throws on null.
			if (newSettings.Parameters != null)
			{
				for (int i = 0; i < newSettings.Parameters.Count; i++)
				{
					this.Parameters.Add(new DisplayString()
					{
						UnitKey = string.Copy(newSettings.Parameters[i].UnitKey),
						UnitName = string.Copy(newSettings.Parameters[i].UnitName),
						DisplayUnit = string.Copy(newSettings.Parameters[i].DisplayUnit),
					});
				}
			}

			// Only Lines is null-checked, so newSettings.SubSettingsFirstChart itself must be
			// non-null. Each line is copied through the ChartLine copy constructor.
			if (newSettings.SubSettingsFirstChart.Lines != null)
			{
				for (int i = 0; i < newSettings.SubSettingsFirstChart.Lines.Count; i++)
				{
					this.SubSettingsFirstChart.Lines.Add(new ChartLine(newSettings.SubSettingsFirstChart.Lines[i]));
				}
			}

			this.SubSettingsFirstChart.Name = newSettings.SubSettingsFirstChart.Name;

			if (newSettings.SubSettingsFirstChart.Parameter != null)
			{
				// The selected parameter becomes its own new object, so in the copy it is never
				// the same instance as any entry in Parameters.
				this.SubSettingsFirstChart.Parameter = new DisplayString()
				{
					UnitName = newSettings.SubSettingsFirstChart.Parameter.UnitName,
					DisplayUnit = newSettings.SubSettingsFirstChart.Parameter.DisplayUnit,
					UnitKey = newSettings.SubSettingsFirstChart.Parameter.UnitKey,
				};
			}

			// Only Lines is null-checked, so newSettings.SubSettingsSecondChart itself must be
			// non-null.
			if (newSettings.SubSettingsSecondChart.Lines != null)
			{
				for (int i = 0; i < newSettings.SubSettingsSecondChart.Lines.Count; i++)
				{
					this.SubSettingsSecondChart.Lines.Add(new ChartLine(newSettings.SubSettingsSecondChart.Lines[i]));
				}
			}

			this.SubSettingsSecondChart.Name = newSettings.SubSettingsSecondChart.Name;

			if (newSettings.SubSettingsSecondChart.Parameter != null)
			{
				this.SubSettingsSecondChart.Parameter = new DisplayString()
				{
					UnitName = newSettings.SubSettingsSecondChart.Parameter.UnitName,
					DisplayUnit = newSettings.SubSettingsSecondChart.Parameter.DisplayUnit,
					UnitKey = newSettings.SubSettingsSecondChart.Parameter.UnitKey,
				};
			}

			if (newSettings.IndicesToRead != null)
			{
				for (int i = 0; i < newSettings.IndicesToRead.Count; i++)
				{
					this.IndicesToRead.Add(newSettings.IndicesToRead[i]);
				}
			}

			this.IsSecondChartVisible = newSettings.IsSecondChartVisible;
			this.Path = newSettings.Path;
		}

		/// <summary>
		/// Gets or sets the units, names and strings to display for this units.
		/// </summary>
		public ObservableCollection<DisplayString> Parameters { get; set; }

		/// <summary>
		/// Gets or sets the file path to the configuration file.
		/// </summary>
		public string Path { get; set; }

		/// <summary>
		/// Gets or sets the sub settings for the first chart.
		/// </summary>
		public ChartSubSettings SubSettingsFirstChart { get; set; }

		/// <summary>
		/// Gets or sets the sub settings for the second chart.
		/// </summary>
		public ChartSubSettings SubSettingsSecondChart { get; set; }

		/// <summary>
		/// Gets or sets indice to read from settings file.
		/// </summary>
		public List<int> IndicesToRead { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the second chart is visible.
		/// </summary>
		public bool IsSecondChartVisible
		{
			get => this.isSecondChartVisible;

			set
			{
				if (this.isSecondChartVisible == value)
				{
					return;
				}

				this.isSecondChartVisible = value;
				this.RaisePropertyChanged("IsSecondChartVisible");
			}
		}

		/// <summary>
		/// The translation can not occur via the usual binding, if the translation is not recent.
		/// This function is triggered upon language change.
		/// </summary>
		/// <param name="sender">sender of the event.</param>
		/// <param name="e">event data.</param>
		private void LocalizeDictionaryChanged(object sender, PropertyChangedEventArgs e)
		{
			// Each display text is rebuilt from its UnitKey. The selected parameters of the
			// sub-settings are handled separately because they may be objects that are not in
			// Parameters.
			foreach (DisplayString parameters in this.Parameters)
			{
				parameters.DisplayUnit = LocalizationProvider.GetLocalizedValue(parameters.UnitKey);
			}

			// The sub-settings and their Parameter can be null through the public setters, so both
			// are checked.
			if (this.SubSettingsFirstChart?.Parameter != null)
			{
				this.SubSettingsFirstChart.Parameter.DisplayUnit = LocalizationProvider.GetLocalizedValue(this.SubSettingsFirstChart.Parameter.UnitKey);
			}

			if (this.SubSettingsSecondChart?.Parameter != null)
			{
				this.SubSettingsSecondChart.Parameter.DisplayUnit = LocalizationProvider.GetLocalizedValue(this.SubSettingsSecondChart.Parameter.UnitKey);
			}
		}
	}
}
