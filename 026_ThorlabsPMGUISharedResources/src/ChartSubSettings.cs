namespace Thorlabs.PMGUI.SharedResources
{
	using System.Collections.ObjectModel;

	using Prism.Mvvm;

	/// <summary>
	/// This class is used to save settings for a chart. Two instances are used for first and second chart.
	/// </summary>
	public class ChartSubSettings : BindableBase
	{
		/// <summary>
		/// Parameter currently selected on the unit dropdown.
		/// </summary>
		private DisplayString parameter;

		/// <summary>
		/// Initializes a new instance of the ChartSubSettings class.
		/// </summary>
		public ChartSubSettings()
		{
			// Both collections are created here so that ChartSettings can add to Lines right after
			// construction. They are null only if a caller replaces them through the setters.
			this.DeviceParameters = new ObservableCollection<string>();
			this.Lines = new ObservableCollection<ChartLine>();
		}

		/// <summary>
		/// Gets or sets the name for the chart in the configuration file.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the parameter currently selected on the unit dropdown.
		/// </summary>
		public DisplayString Parameter
		{
			get => this.parameter;

			set
			{
				// Assigning the same value again raises no notification.
				if (this.parameter == value)
				{
					return;
				}

				this.parameter = value;
				this.RaisePropertyChanged("Parameter");
			}
		}

		/// <summary>
		/// Gets or sets the devices to display in this chart.
		/// </summary>
		public ObservableCollection<string> DeviceParameters { get; set; }

		/// <summary>
		/// Gets or sets the lines to display in this chart.
		/// </summary>
		public ObservableCollection<ChartLine> Lines { get; set; }
	}
}
