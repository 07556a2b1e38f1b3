namespace Thorlabs.PMGUI.SharedResources
{
	using Prism.Mvvm;
	using System.Windows.Media;

	/// <summary>
	/// This class is used for the chart settings to keep track of the lines to display.
	/// </summary>
	public class ChartLine : BindableBase
	{
		/// <summary>
		/// The name of the line currently displayed (is e.g. "Channel A.").
		/// </summary>
		private string name;

		/// <summary>
		/// The PNP id for the device to display for this line.
		/// </summary>
		private string deviceParameter;

		/// <summary>
		/// Parameter for the chart settings to pre-set the check boxes.
		/// </summary>
		private bool setSelected = false;

		/// <summary>
		/// Saves the line color of a line currently saved in a settings file.
		/// </summary>
		private SolidColorBrush lineColor = new SolidColorBrush(Colors.Blue);

		/// <summary>
		/// The line color of a set line in the chart controller.
		/// </summary>
		private SolidColorBrush lineColorCurrentlyDisplayed = new SolidColorBrush(Colors.Blue);

		/// <summary>
		/// Parameter for the chart settings to open the settings for the color selection for a line.
		/// </summary>
		private bool openColorSettings;

		/// <summary>
		/// Initializes a new instance of the ChartLine class.
		/// </summary>
		public ChartLine()
		{
		}

		/// <summary>
		/// Initializes a new instance of the ChartLine class.
		/// </summary>
		/// <param name="line">Chart line to be copied.</param>
		public ChartLine(ChartLine line)
		{
			// The copy creates new strings and brushes, so changing a brush on the copy leaves the
			// source line untouched. Name, DeviceParameter and both brushes of the source must be
			// non-null, because string.Copy throws on null.
			this.Name = string.Copy(line.Name);
			this.DeviceParameter = string.Copy(line.DeviceParameter);
			this.LineColor = new SolidColorBrush(line.LineColor.Color);
			this.LineColorCurrentlyDisplayed = new SolidColorBrush(line.LineColorCurrentlyDisplayed.Color);
			this.ArrayIndex = line.ArrayIndex;
			this.FileIndex = line.FileIndex;
			// Both Selected and SetSelected are taken from the source's SetSelected value.
			this.Selected = line.SetSelected;
			// OpenColorSettings is not copied and starts as false.
			this.SetSelected = line.SetSelected;
		}

		/// <summary>
		/// Gets or sets the name of the line currently displayed (is e.g. "Channel A.").
		/// </summary>
		public string Name
		{
			get => this.name;

			set
			{
				// PropertyChanged is raised only when the value actually changes, and strings are
				// compared by content.
				if (this.name == value)
				{
					return;
				}

				this.name = value;
				this.RaisePropertyChanged("Name");
			}
		}

		/// <summary>
		/// Gets or sets the PNP id for the device to display for this line.
		/// </summary>
		public string DeviceParameter
		{
			get => this.deviceParameter;

			set
			{
				if (this.deviceParameter == value)
				{
					return;
				}

				this.deviceParameter = value;
				this.RaisePropertyChanged("DeviceParameter");
			}
		}

		/// <summary>
		/// Gets or sets the index for the internal array the line is located on.
		/// </summary>
		public int ArrayIndex { get; set; }

		/// <summary>
		/// Gets or sets the index of the line in the settings file.
		/// </summary>
		public int FileIndex { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether parameter for the chart settings to pre-set the check boxes.
		/// </summary>
		public bool SetSelected
		{
			get => this.setSelected;

			set
			{
				if (this.setSelected == value)
				{
					return;
				}

				this.setSelected = value;
				this.RaisePropertyChanged("SetSelected");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether parameter for the chart settings to pre-set the check boxes.
		/// </summary>
		public bool Selected { get; set; }

		/// <summary>
		/// Gets or sets the line color of a line currently saved in a settings file.
		/// </summary>
		public SolidColorBrush LineColor
		{
			get => this.lineColor;

			set
			{
				// Brushes are compared by reference, so assigning a new brush with the same color
				// still raises PropertyChanged.
				if (this.lineColor == value)
				{
					return;
				}

				this.lineColor = value;
				this.RaisePropertyChanged("LineColor");
			}
		}

		/// <summary>
		/// Gets or sets the line color of a set line in the chart controller.
		/// </summary>
		public SolidColorBrush LineColorCurrentlyDisplayed
		{
			get => this.lineColorCurrentlyDisplayed;

			set
			{
				if (this.lineColorCurrentlyDisplayed == value)
				{
					return;
				}

				this.lineColorCurrentlyDisplayed = value;
				this.RaisePropertyChanged("LineColorCurrentlyDisplayed");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether parameter for the chart settings to open the settings for the color selection for a line.
		/// </summary>
		public bool OpenColorSettings
		{
			get => this.openColorSettings;

			set
			{
				if (this.openColorSettings == value)
				{
					return;
				}

				this.openColorSettings = value;
				this.RaisePropertyChanged("OpenColorSettings");
			}
		}
	}
}
