/*
 * Holds the settings of a measurement logger as bindable properties: the logging interval and
 * averaging options, a stop condition with a capacity and a duration split into days, hours,
 * minutes and seconds, and the saving options (count, folder, file name, delimiter, decimal
 * separator, format), plus a blocked flag and a progress value. Each setter stores its value in
 * the matching private field and raises the inherited RaisePropertyChanged with the property's
 * name, so bound views refresh. Most setters return early when the new value equals the old one,
 * so they raise no notification.
 */
using System;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.SharedResources;

namespace Thorlabs.PMGUI.Monitoring.ViewModels
{
	[Serializable]
	public class MeasurementLoggerSettings : BaseSettings
	{
		#region privates
		private double intervalSeconds;
		private LtmStopCondition stopCondition;
		private bool useWindowAveraging;
		private bool saveAllDataIntervall;
		private double stopLtMCapacity;
		private int stopLtMDays;
		private int stopLtMHours;
		private int stopLtMMinutes;
		private int stopLtMSeconds;
		private int savingTimes;
		private string folder;
		private string fileName;
		private bool isBlocked;
		private double actualProgress;
		private StringKeyValue chosenDelimeter;
		private StringKeyValue decimalSeparator;
		private int chosenFormat;
		#endregion
		#region props
		//Logging Interval
		public double IntervalSeconds
		{
			get { return intervalSeconds; }
			set 
			{
				// Doubles are compared exactly, so assigning 0.1 + 0.2 over a stored 0.3 counts as
				// a change and raises the notification.
				if (intervalSeconds == value) return;
				intervalSeconds = value;
				RaisePropertyChanged("IntervalSeconds");
			}
		}
		public LtmStopCondition StopCondition
		{
			get { return stopCondition; }
			set
			{
				if (stopCondition == value) return;
				stopCondition = value;
				RaisePropertyChanged("StopCondition");
			}
		}
		public bool UseWindowAveraging
		{
			get { return useWindowAveraging; }
			set
			{
				if (useWindowAveraging == value) return;
				useWindowAveraging = value;
				RaisePropertyChanged("UseWindowAveraging");
			}
		}
		public bool SaveAllDataIntervall
		{
			get { return saveAllDataIntervall; }
			set 
			{
				if (saveAllDataIntervall == value) return;
				saveAllDataIntervall = value;
				RaisePropertyChanged("SaveAllDataIntervall");
			}
		}
		//Logging Conditions
		public double StopLtMCapacity
		{
			get { return stopLtMCapacity; }
			set 
			{
				if (stopLtMCapacity == value) return;
				stopLtMCapacity = value;
				RaisePropertyChanged("StopLtMCapacity");
			}
		}
		/// <summary>
		/// The four duration parts are stored independently with no range check, so a value such as
		/// 90 minutes is kept as 90 rather than carried into hours.
		/// </summary>
		public int StopLtMDays
		{
			get { return stopLtMDays; }
			set 
			{
				if (stopLtMDays == value) return;
				stopLtMDays = value;
				RaisePropertyChanged("StopLtMDays");
			}
		}
		public int StopLtMHours
		{
			get { return stopLtMHours; }
			set 
			{
				if (stopLtMHours == value) return;
				stopLtMHours = value;
				RaisePropertyChanged("StopLtMHours");
			}
		}
		public int StopLtMMinutes
		{
			get { return stopLtMMinutes; }
			set 
			{
				if (stopLtMMinutes == value) return;
				stopLtMMinutes = value;
				RaisePropertyChanged("StopLtMMinutes");
			}
		}
		public int StopLtMSeconds
		{
			get { return stopLtMSeconds; }
			set 
			{
				if (stopLtMSeconds == value) return;
				stopLtMSeconds = value;
				RaisePropertyChanged("StopLtMSeconds");
			}
		}
		//Saving options
		public int SavingTimes
		{
			get { return savingTimes; }
			set 
			{ 
				if (savingTimes == value) return;
				savingTimes = value;
				RaisePropertyChanged("SavingTimes");
			}
		}
		public string Folder
		{
			get { return folder; }
			set 
			{
				// C# string equality compares contents, so an equal string from another instance,
				// or null over null, returns early without a notification.
				if (folder == value) return;
				folder = value;
				RaisePropertyChanged("Folder");
			}
		}
		public string FileName
		{
			get { return fileName; }
			set 
			{
				if (fileName == value) return;
				fileName = value;
				RaisePropertyChanged("FileName");
			}
		}


		public bool IsBlocked
		{
			get { return isBlocked; }
			set 
			{
				if (isBlocked == value) return;
				isBlocked = value;
				RaisePropertyChanged("IsBlocked");
			}
		}

		/// <summary>
		/// Uses the same exact double comparison as IntervalSeconds, so only a different value
		/// raises a notification.
		/// </summary>
		public double ActualProgress
		{
			get { return actualProgress; }
			set
			{
				if (actualProgress == value) return;
				actualProgress = value;
				RaisePropertyChanged("ActualProgress");
			}
		}

		public StringKeyValue ChosenDelimiter
		{
			get { return chosenDelimeter; }
			set 
			{
				// Unlike the other setters there is no equality guard, so assigning the same
				// object again still raises PropertyChanged each time.
				chosenDelimeter = value; 
				RaisePropertyChanged("ChosenDelimiter");
			}
		}

		public StringKeyValue DecimalSeparator
		{
			get { return decimalSeparator; }
			set 
			{ 
				// Also has no equality guard, so every assignment notifies, even a repeat of the
				// current value.
				decimalSeparator = value; 
				RaisePropertyChanged("DecimalSeparator");
			}
		}

		public int ChosenFormat
		{
			get { return chosenFormat; }
			set 
			{
				if (chosenFormat == value) return;
				chosenFormat = value;
				RaisePropertyChanged("ChosenFormat");
			}
		}
		#endregion
	}
}
