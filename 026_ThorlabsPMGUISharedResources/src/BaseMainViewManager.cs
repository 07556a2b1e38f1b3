namespace Thorlabs.PMGUI.SharedResources
{
	using System;
	using System.Globalization;
	using System.Windows;
	using System.Windows.Media;
	using System.Windows.Threading;

	using Prism.Events;
	using Prism.Mvvm;

	using Thorlabs.PMGUI.BaseDevice;
	using Powermeter;

	/// <summary>
	/// This class is the base for all main view managers.
	/// It contains common variables and functions. This class is not usable as is, since it does not provide logic.
	/// It is meant to be subclassed.
	/// </summary>
	public class BaseMainViewManager : BindableBase
	{
		/// <summary>
		/// This variable is used to store the binding to IsActive.
		/// </summary>
		private bool isActive = true;

		/// <summary>
		///  This variable is used to store the binding to IsEnabled.
		/// </summary>
		private bool isEnabled = true;

		/// <summary>
		/// This variable is used to store the binding to DeviceColor.
		/// </summary>
		private SolidColorBrush deviceColor;

		/// <summary>
		/// This variable is used to store the binding to Source.
		/// </summary>
		private object source;

		/// <summary>
		/// This variable is used to store the binding to RecordingActualValue.
		/// </summary>
		private string recordingActualValue;

		/// <summary>
		/// This variable is used to store the binding to RecordingProgress.
		/// </summary>
		private double recordingProgress;

		/// <summary>
		/// Initializes a new instance of the BaseMainView class.
		/// </summary>
		/// <param name="eventAggregator">Event aggregator.</param>
		public BaseMainViewManager(IEventAggregator eventAggregator)
		{
		}

		/// <summary>
		/// Property to bind to the boolean to set the visibility.
		/// </summary>
		public bool IsActive
		{
			get => this.isActive;

			set
			{
				if (this.isActive == value)
				{
					return;
				}

				this.isActive = value;
				this.RaisePropertyChanged("IsActive");
			}
		}

		/// <summary>
		/// Property to bind to the boolean to set the IsEnabled.
		/// </summary>
		public bool IsEnabled
		{
			get => this.isEnabled;

			set
			{
				if (this.isEnabled == value)
				{
					return;
				}

				this.isEnabled = value;
				this.RaisePropertyChanged("IsEnabled");
			}
		}

		/// <summary>
		/// Property to bind to the color of the device.
		/// </summary>
		public SolidColorBrush DeviceColor
		{
			get => this.deviceColor;

			set
			{
				this.deviceColor = value;
				this.RaisePropertyChanged("DeviceColor");
			}
		}

		/// <summary>
		/// Property to bind to the source.
		/// </summary>
		public object Source
		{
			get => this.source;

			set
			{
				if (this.source == value)
				{
					return;
				}

				this.source = value;
				this.RaisePropertyChanged("Source");
			}
		}

		/// <summary>
		/// Property to bind to the string currently displayed when recording.
		/// </summary>
		public string RecordingActualValue
		{
			get => this.recordingActualValue;

			set
			{
				if (this.recordingActualValue == value)
				{
					return;
				}

				this.recordingActualValue = value;
				this.RaisePropertyChanged("RecordingActualValue");
			}
		}

		/// <summary>
		/// Property to bind to the progress currently displayed when recording.
		/// </summary>
		public double RecordingProgress
		{
			get => this.recordingProgress;

			set
			{
				if (this.recordingProgress == value)
				{
					return;
				}

				this.recordingProgress = value;
				this.RaisePropertyChanged("RecordingProgress");
			}
		}

		/// <summary>
		/// This method is called if the event UpdateRecord is raised.
		/// </summary>
		/// <param name="sender">Sender of the event.</param>
		/// <param name="e">Status of recording and measured value.</param>
		protected virtual void UpdateRecord(object sender, Tuple<string, double> e)
		{
			if (string.IsNullOrEmpty(e.Item1))
			{
				return;
			}

			// An empty status string means there is nothing to show, so the method returns before
			// any UI work is queued.
			Common.FireAsyncActionOnUI(
				 () =>
				 {
					 // Any exception in the display update is swallowed, so a failing read or
					 // lookup leaves the previous text and enabled state as they were.
					 try
					 {
						 // Progress is set before the device check, so it updates even when Source
						 // is not a PMDevice.
						 this.RecordingProgress = e.Item2;

						 if (this.Source is PMDevice)
						 {
							 PMDevice device = this.Source as PMDevice;
							 string displayedValue = device.Sensor.MeasurementType;

							 // Any measurement type containing "dBm" is labelled with the "Power"
							 // key instead of its own key.
							 if (displayedValue.Contains("dBm"))
							 {
								 displayedValue = "Power";
							 }

							 string unit = LocalizationProvider.GetLocalizedValue(displayedValue);

							 double value = device.Sensor.LastMeasurementValidValue;
							 string originalPrefix = device.Sensor.MeasurementUnit;
							 // The raw value is rescaled by the factor of the chosen prefix. With
							 // a factor of 1000, 0.0123456 becomes 12.3456 and is shown as
							 // "<label>: 12.35 <prefix><unit>", always with a dot and two
							 // decimals.
							 string prefix = MathRanges.ComputeMeasurementUnitPrefix(value, originalPrefix);
							 double factor = MathRanges.GetFactorFromPrefix(prefix);
							 value *= factor;

							 this.RecordingActualValue = unit + ": " + value.ToString("F2", CultureInfo.InvariantCulture) + " " + prefix + originalPrefix;

							 // The cast requires the device to be a RecordData. Otherwise it
							 // throws and the catch swallows it. The controls stay disabled for as
							 // long as the device reports that it is recording.
							 this.IsEnabled = !((RecordData)device).IsRecording;
						 }
					 }
					 catch
					 {
						 // no action required if an error occurred.
					 }
				 }, DispatcherPriority.Normal);
		}

		/// <summary>
		/// This method is called if the event FinishRecord is raised.
		/// </summary>
		/// <param name="sender">Sender of the event.</param>
		/// <param name="e">Error message if recording fails.</param>
		protected virtual void FinishRecord(object sender, string e)
		{
			// The controls are always re-enabled when recording ends, whether or not an error
			// message was passed in e.
			Common.FireActionOnUI(
				 () =>
				 {
					 this.IsEnabled = true;
				 }, DispatcherPriority.Normal);
		}

		/// <summary>
		/// Checks if the source is a PM103, PM5020 or PM100Dx.
		/// </summary>
		/// <param name="sourceToCheck">Source device.</param>
		/// <returns>Returns true if the device is a TL VISA session.</returns>
		protected bool IsSourceTLvisaPM103orPM5020(object sourceToCheck)
		{
			// A null source is never a VISA session.
			if (null == sourceToCheck)
			{
				return false;
			}

			// All three models need NeedsUSBDriver to be false. PM103 and PM100Dx also need a
			// Photodiode sensor, while PM5020 also accepts a Thermopile.
			if (sourceToCheck is PM103 && false == (sourceToCheck as PM103).NeedsUSBDriver && (sourceToCheck as PM103).Sensor is Photodiode)
			{
				return true;
			}

			if (sourceToCheck is PM5020 && false == (sourceToCheck as PM5020).NeedsUSBDriver)
			{
				if ((sourceToCheck as PM5020).Sensor is Photodiode || (sourceToCheck as PM5020).Sensor is Thermopile)
				{
					return true;
				}
			}

			if (sourceToCheck is PM100Dx && false == (sourceToCheck as PM100Dx).NeedsUSBDriver && (sourceToCheck as PM100Dx).Sensor is Photodiode)
			{
				return true;
			}

			return false;
		}
	}
}
