/*
 * Serializable device settings that hold one SensorSettings entry per sensor and an author string;
 * the constructor starts with an empty sensor list and a transparent device color.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Thorlabs.PMGUI.BaseDevice;

namespace Powermeter
{
	[Serializable]
	public class PowermeterSettings : DeviceSettings
	{
		public List<SensorSettings> SensorSettings { get; set; }
        public string Author { get; set; }
		public PowermeterSettings()
		{
			SensorSettings = new List<SensorSettings>();
			DeviceColor = System.Windows.Media.Colors.Transparent;
            Author = "Mustermann";
        }

	}
}
