/*
 * Describes a monitoring setup: the monitored device/parameter pairs, header text lines, the
 * folder path and a bindable blocked flag. The copy constructor gives the new instance its own
 * lists and its own DeviceParameterPair objects, so adding, removing or editing entries in the
 * copy leaves the source untouched.
 */
using System.Collections.Generic;
using Prism.Mvvm;
using Thorlabs.PMGUI.SharedResources;

namespace Thorlabs.PMGUI.Monitoring.ViewModels
{
	[System.Serializable]
	public class MonitoringInfo : BindableBase
	{
		#region privates
		private bool isBlocked;
		#endregion
		#region props
		public List<DeviceParameterPair> MonitoringElements { get; set; }
		public List<string> HeaderData { get; set; }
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

		public string FolderPath { get; set; }
		/// <summary>
		/// Header lines start as empty strings rather than null.
		/// </summary>
		public string HeaderLineDevices { get; set; } = string.Empty;
		public string HeaderLineParameters { get; set; } = string.Empty;
		public string HeaderLineParametersTCSV { get; set; } = string.Empty;
		#endregion

		#region ctor
		public MonitoringInfo()
		{
			MonitoringElements = new List<DeviceParameterPair>();
			HeaderData = new List<string>();
		}

		public MonitoringInfo(MonitoringInfo inputInfo)
		{
			// The lists are created before copying, so the copy has empty lists even when the
			// source's lists are null.
			MonitoringElements = new List<DeviceParameterPair>();
			HeaderData = new List<string>();

			this.FolderPath = inputInfo.FolderPath;
			this.HeaderLineDevices = inputInfo.HeaderLineDevices;
			this.HeaderLineParameters = inputInfo.HeaderLineParameters;
			this.HeaderLineParametersTCSV = inputInfo.HeaderLineParametersTCSV;
			// Going through the property raises PropertyChanged only when the source is blocked,
			// because the new field starts false.
			this.IsBlocked = inputInfo.IsBlocked;

			if (inputInfo.MonitoringElements != null)
			{
				this.MonitoringElements.Clear();
				foreach (DeviceParameterPair pair in inputInfo.MonitoringElements)
				{
					// Each pair becomes a new object; its six members are assigned from the source
					// as they are.
					this.MonitoringElements.Add(new DeviceParameterPair()
					{
						DeviceClass = pair.DeviceClass,
						Device = pair.Device,
						DeviceMode = pair.DeviceMode,
						Lost = pair.Lost,
						Parameter = pair.Parameter,
						Unit = pair.Unit
						
					});
				}
			}

			if (inputInfo.HeaderData != null)
			{
				this.HeaderData.Clear();
				foreach (string line in inputInfo.HeaderData)
				{
					this.HeaderData.Add(line);
				}
			}
		}
		#endregion
	}

}
