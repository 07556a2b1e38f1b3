/*
 * Turns the user's list of monitored device parameters into the header text of a measurement log.
 * UpdateActualMonitoringInfo first has PopulateFoundvicesWithoutObsoleteOnes drop elements whose
 * device is missing from the passed look-up table. It then picks a column delimiter from the
 * settings and builds the device and parameter header lines from the InformationManager's look-up
 * table. Finally ParseActualalizeMonitoringInfoheaderData writes six per-device information rows.
 * All results go into the passed MonitoringInfo, whose MonitoringElements list is changed in
 * place.
 */
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using Thorlabs.PMGUI.SharedResources;

namespace Thorlabs.PMGUI.Monitoring.ViewModels
{
    public static class MeasurementLoggerHelper
    {
        /// <summary>
        /// Builds the header lines of the monitoring info from the information inside of InformationManager.
        /// </summary>
        /// <param name="monitoringInfo"></param>
        /// <returns>A List of the monitored devices, which are found in the look-up table
        /// </returns>
        public static List<string> UpdateActualMonitoringInfo(List<LookUpTableItem> lookUpTable, MonitoringInfo monitoringInfo, InformationManager infoManager, MeasurementLoggerSettings settings)
        {
            // Despite the variable name, the returned list holds each distinct known device in
            // element order. The call also removes every element whose device is not in
            // lookUpTable, so the loops below only see known devices.
            List<string> foundDevicesToRemove = PopulateFoundvicesWithoutObsoleteOnes(lookUpTable, monitoringInfo);

            string delimiter = ";";
            // A key of "tab" in any letter case gives a tab. Otherwise a comma decimal separator
            // gives ";" and a point gives ",", so the delimiter never equals the decimal
            // separator. The initial ";" is always overwritten.
            if (settings.ChosenDelimiter.Key.ToLower().Equals("tab"))
            {
                delimiter = "\t";
            }
            else
            {
                if (settings.DecimalSeparator.Key.Equals(","))
                    delimiter = ";";
                else
                    delimiter = ",";
            }

            //header line available
            monitoringInfo.HeaderLineDevices = delimiter + delimiter + delimiter;
            // The devices line starts with three empty cells so it sits above the Samples, Date
            // and Time columns. The TCSV parameter line has no Samples column and begins with two.
            monitoringInfo.HeaderLineParametersTCSV = "Date (MM/dd/yyyy) " + delimiter + "Time of day (hh:mm:ss) " + delimiter;
            monitoringInfo.HeaderLineParameters = "Samples " + delimiter + "Date (MM/dd/yyyy) " + delimiter + "Time of day (hh:mm:ss) " + delimiter;

            List<LookUpTableItem> lookUpTableItems = infoManager.GetLookUpTable();
            List<string> devicesUsed = new List<string>();
            // Each element adds one column, but only if some look-up item matches it by both
            // device and parameter; an unmatched element adds to neither header line, so the
            // device and parameter columns stay aligned. devicesUsed collects each matched device
            // once.
            for (int i = 0; i < monitoringInfo.MonitoringElements.Count; i++)
            {
                var element = monitoringInfo.MonitoringElements[i];
                for (int j = 0; j < lookUpTableItems.Count; j++)
                {
                    var item = lookUpTableItems[j];
                    // Only the first matching item counts, because every branch below ends the
                    // inner loop with a break.
                    if (element.Device.Equals(item.DeviceName) && element.Parameter.Equals(item.ParameterName))
                    {
                        if (!devicesUsed.Contains(item.DeviceName))
                        {
                            devicesUsed.Add(item.DeviceName);
                        }
                        monitoringInfo.HeaderLineDevices += item.DeviceName + delimiter + " ";

                        // A dBm reading is labelled "Power (dBm)" instead of by its parameter
                        // name.
                        if (!item.Unit.Equals("dBm"))
                        {
                            string newHeaderTime = LocalizationProvider.GetLocalizedValueUS(item.ParameterName);
                            // A temperature name that already contains its unit gets a fixed
                            // "Temperature (°C)" or "Temperature (°F)" label, or the bare name for
                            // any other unit; names containing "TH" skip this branch. Example:
                            // name "Temperature (°C)", unit "°C", delimiter ";" appends
                            // "Temperature (°C);".
                            if (newHeaderTime.Contains("Temperature") && !newHeaderTime.Contains("TH") && newHeaderTime.Contains(item.Unit))
                            {
                                if (item.Unit.Contains("°C"))
                                {
                                    monitoringInfo.HeaderLineParameters += "Temperature (°C)" + delimiter;
                                    monitoringInfo.HeaderLineParametersTCSV += "Temperature (°C)" + delimiter;
                                    break;
                                }
                                else
                                {
                                    if (item.Unit.Contains("°F"))
                                    {
                                        monitoringInfo.HeaderLineParameters += "Temperature (°F)" + delimiter;
                                        monitoringInfo.HeaderLineParametersTCSV += "Temperature (°F)" + delimiter;
                                        break;
                                    }
                                }
                                monitoringInfo.HeaderLineParameters += newHeaderTime + delimiter;
                                monitoringInfo.HeaderLineParametersTCSV += newHeaderTime + delimiter;
                                break;
                            }
                            else if (newHeaderTime.Contains("°C") || newHeaderTime.Contains("°F"))
                            {
                                // Any other name that already carries a degree unit is used as is,
                                // so the unit is not appended a second time.
                                monitoringInfo.HeaderLineParameters += newHeaderTime + delimiter;
                                monitoringInfo.HeaderLineParametersTCSV += newHeaderTime + delimiter;
                                break;
                            }

                            // The default label is the localized name plus the unit in brackets.
                            // For example, name "Power", unit "W" and delimiter ";" append "Power
                            // (W);".
                            monitoringInfo.HeaderLineParameters += newHeaderTime + " (" + item.Unit + ")" + delimiter;
                            monitoringInfo.HeaderLineParametersTCSV += newHeaderTime + " (" + item.Unit + ")" + delimiter;
                        }
                        else
                        {
                            string newHeaderTime = "Power";
                            monitoringInfo.HeaderLineParameters += newHeaderTime + " (" + item.Unit + ")" + delimiter;
                            monitoringInfo.HeaderLineParametersTCSV += newHeaderTime + " (" + item.Unit + ")" + delimiter;
                        }
                        break;
                    }
                }
                // This is set on each pass to the same value; it stays unchanged when
                // MonitoringElements is empty.
                monitoringInfo.FolderPath = settings.Folder + "\\" + settings.FileName;
            }

            //second header line
            ParseActualalizeMonitoringInfoheaderData(monitoringInfo, infoManager, devicesUsed, delimiter);

            return foundDevicesToRemove;
        }

        /// <summary>
        /// Removes from MonitoringElements every element whose device name is absent from
        /// lookUpTable (the parameter is not checked) and returns each remaining device once. An
        /// unknown device is queued once per element and each queued entry removes one element, so
        /// two elements of the same unknown device are both removed.
        /// </summary>
        public static List<string> PopulateFoundvicesWithoutObsoleteOnes(List<LookUpTableItem> lookUpTable, MonitoringInfo monitoringInfo)
        {
            List<string> foundDevices = new List<string>();
            List<string> devicesUsed = new List<string>();
            for (int i = 0; i < monitoringInfo.MonitoringElements.Count; i++)
            {
                var element = monitoringInfo.MonitoringElements[i];
                bool found = false;
                for (int j = 0; j < lookUpTable.Count; j++)
                {
                    if (lookUpTable[j].DeviceName.Equals(element.Device))
                    {
                        if (!devicesUsed.Contains(element.Device))
                        {
                            devicesUsed.Add(element.Device);
                        }
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    foundDevices.Add(element.Device);
                }
            }
            for (int i = 0; i < foundDevices.Count; i++)
            {
                for (int j = 0; j < monitoringInfo.MonitoringElements.Count; j++)
                {
                    var element2 = monitoringInfo.MonitoringElements[j];
                    if (foundDevices[i].Equals(element2.Device))
                    {
                        monitoringInfo.MonitoringElements.RemoveAt(j);
                        break;
                    }
                }
            }
            return devicesUsed;
        }

        /// <summary>
        /// Lays out each used device's information array as six delimited rows, with one column per
        /// device and two for a dual-channel entry, and replaces HeaderData with them. Devices
        /// whose array is null or empty are skipped; the others are read at indices 0 to 5.
        /// </summary>
        public static void ParseActualalizeMonitoringInfoheaderData(MonitoringInfo monitoringInfo, InformationManager infoManager, List<string> devicesUsed, string delimiter)
        {
            List<string[]> deviceResult = new List<string[]>();
            foreach (string device in devicesUsed)
            {
                string[] pair = infoManager.GetDeviceInformation(device);
                if (pair != null && pair.Length > 0)
                    deviceResult.Add(pair);
            }
            // Only the first row has no label, so its leading cell is empty while every other row
            // starts with a label, and all rows get the same column count. Example: one device
            // ["A","T","1","S","2","W"] with ";" gives "; A" and "Type; T".
            string header1 = string.Empty;
            string header2 = "Type";
            string header3 = "Serialnumber";
            string header4 = "Sensor";
            string header5 = "SensorSerialnumber";
            string header6 = "Wavelength / Responsivity";

            foreach (string[] device in deviceResult)
            {
                // A PM5020 only gets two columns when its information array carries at least nine
                // entries (indices 0 to 8). Otherwise it is treated as a single-channel device.
                bool isPM5020 = device[1].Equals("PM5020") && device.Length >= 9;

                header1 += delimiter + " " + device[0];

                if (isPM5020)
                    header1 += " - CH1";
                header2 += delimiter + " " + device[1];
                header3 += delimiter + " " + device[2];
                header4 += delimiter + " " + device[3];
                header5 += delimiter + " " + device[4];
                header6 += delimiter + " " + device[5];
                if (isPM5020)
                {
                    header1 += delimiter + " " + device[0] + " - CH2";
                    header2 += delimiter + " " + device[1];
                    header3 += delimiter + " " + device[2];
                    // For CH2 the second sensor's entries, indices 6 to 8, fill the sensor, serial
                    // and wavelength rows. The CH1 and CH2 columns together therefore use indices
                    // 3 to 8.
                    header4 += delimiter + " " + device[6];
                    header5 += delimiter + " " + device[7];
                    header6 += delimiter + " " + device[8];
                }
            }
            // Clearing first keeps repeated starts from piling up rows; the six rows are always
            // added in this order.
            monitoringInfo.HeaderData.Clear();
            monitoringInfo.HeaderData.Add(header1);
            monitoringInfo.HeaderData.Add(header2);
            monitoringInfo.HeaderData.Add(header3);
            monitoringInfo.HeaderData.Add(header4);
            monitoringInfo.HeaderData.Add(header5);
            monitoringInfo.HeaderData.Add(header6);
        }
    }
}
