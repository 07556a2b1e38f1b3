namespace Thorlabs.PMGUI.SharedResources
{
	using System;
	using System.Management;

	/// <summary>
	/// This class is implementing functions to determine the product id of a device on a serial port.
	/// </summary>
	public static class ComportInformationParserPM160
	{
		/// <summary>
		/// This function tries to determine the comport based on the resource string.
		/// </summary>
		/// <param name="resourceString">Resource string.</param>
		/// <returns>Returns the determined serial port if possible.</returns>
		public static string determineComport(string resourceString)
		{
			// The part before the first ':' loses its first four characters, so "ASRL3::INSTR"
			// yields "3". A first part of four characters or fewer yields "".
			string[] splittedString = resourceString.Split(':');

			if (splittedString[0].Length > 4)
			{
				return splittedString[0].Trim().Substring(4);
			}

			return "";
		}

		/// <summary>
		/// This function is used to determine the pnp device id based on a comport.
		/// </summary>
		/// <param name="comportId">The comport id is contained in the name.</param>
		/// <returns>Returns the pnp device id.</returns>
		public static string getPNPDeviceID(string comportId)
		{
			using (ManagementObjectSearcher searcher1 = new ManagementObjectSearcher("SELECT * FROM WIN32_SerialPort"))
			{
				foreach (ManagementObject queryObj in searcher1.Get())
				{
					// A port matches when its Caption contains "COM", the id and ')', so id "3"
					// matches "(COM3)". The first match wins, and "" is returned if no port
					// matches.
					if (queryObj["Caption"].ToString().Contains("COM" + comportId + ")"))
					{
						return queryObj["PNPDeviceID"].ToString();
					}
				}
			}

			return "";
		}

		/// <summary>
		/// This function is used to determine the productId based on the description of the Comport.
		/// </summary>
		/// <param name="description">Description of the driver.</param>
		/// <returns>Returns the product id.</returns>
		public static string getPIDFromDescription(string description)
		{
			// The id is split on backslashes, and the first segment containing "PID" gives its
			// last four characters. For example, "VID_1313&PID_1234" yields "1234".
			foreach (string possiblePID in description.Split('\\'))
			{
				if (possiblePID.Contains("PID"))
				{
					return possiblePID.Substring(possiblePID.Length - 4, 4);
				}
			}

			return "";
		}

		/// <summary>
		/// This function is used to determine the product id based on the resource name.
		/// </summary>
		/// <param name="resourceName">Resource name.</param>
		/// <returns>Returns the product id, or "0" if it could not be determined.</returns>
		public static string determinePID(string resourceName)
		{
			// "0" is returned when no comport is found or the id lacks "1313". If no segment
			// contains "PID", the result is "" instead.
			string pid = "0";
			string comport = determineComport(resourceName);

			if (comport.Length > 0)
			{
				string pnpdeviceId = getPNPDeviceID(comport);

				// Only device ids containing "1313" are parsed for a product id.
				if (pnpdeviceId.Contains("1313"))
				{
					pid = getPIDFromDescription(pnpdeviceId);
				}
			}

			return pid;
		}
	}
}
