/*
 * Feeds a statistics and scope view from a power-meter device. On each timer tick it compares the
 * sensor's measurement type, responsivity or wavelength with stored baselines, and in chart mode 0
 * a change becomes a reset that clears every buffer. Otherwise it drains the sensor's alternating
 * main and sub helper lists into a rolling window and trims the oldest entries. The window is the
 * live list, or a separate zoom list used while paused or zoomed. It then computes min, max, mean
 * and histograms and posts formatted values to the UI thread. Four-quadrant sensors run a parallel
 * path whose entries also carry X and Y positions, and device and pulse-mode changes are queued on
 * actionQueueSSM.
 */
namespace Thorlabs.PMGUI.SharedResources
{
	using Prism.Events;
	using System;
	using System.Collections.Generic;
	using System.Threading;
	using System.Windows;
	using System.Windows.Threading;
	using Thorlabs.PMGUI.BaseDevice;
	using PM = Powermeter;
	using PMDev = Powermeter;

	/// <summary>
	/// Power-meter flavour of StatisticsScopeManager. It overrides the device-change, timer-tick
	/// and clearing hooks and fills the base class's shared buffers and display properties from a
	/// PMDevice.
	/// </summary>
	public class StatisticsScopeManagerInstancePowermeter : StatisticsScopeManager
	{
		private int selectedTriggerMode;
		private int selectedDelayType;
		private int delay;
		/// <summary>
		/// Burst count and burst averaging start at 1 rather than 0.
		/// </summary>
		private int burstCount = 1;
		private int burstAveraging = 1;
		private bool burstModeSupported;

		private bool burstModeActive;
		/// <summary>
		/// Set in DeviceChange only when the attached sensor is a FourQuadrant, otherwise null. A
		/// non-null value sends each tick down the position-aware collection and statistics path
		/// and drives the orientation check.
		/// </summary>
		private PMDev.FourQuadrant fourQSensor;

		/// <summary>
		/// Raised on the UI thread from DispatcherTimerTick after Orientation is updated. It only
		/// fires when the new angle differs and both position histograms already have buckets.
		/// </summary>
		public event EventHandler UpdateOrientation4QSensor;

		/// <summary>
		/// Each property in this group returns early on an equal value, so PropertyChanged is
		/// raised only on a real change.
		/// </summary>
		public int SelectedTriggerMode
		{
			get
			{
				return this.selectedTriggerMode;
			}

			set
			{
				if (this.selectedTriggerMode == value)
				{
					return;
				}

				this.selectedTriggerMode = value;
				this.RaisePropertyChanged("SelectedTriggerMode");
			}
		}

		public int SelectedDelayType
		{
			get
			{
				return this.selectedDelayType;
			}

			set
			{
				if (this.selectedDelayType == value)
				{
					return;
				}

				this.selectedDelayType = value;
				this.RaisePropertyChanged("SelectedDelayType");
			}
		}

		public int Delay
		{
			get
			{
				return this.delay;
			}

			set
			{
				if (this.delay == value)
				{
					return;
				}

				this.delay = value;
				this.RaisePropertyChanged("Delay");
			}
		}

		public int BurstCount
		{
			get
			{
				return this.burstCount;
			}

			set
			{
				if (this.burstCount == value)
				{
					return;
				}

				this.burstCount = value;
				this.RaisePropertyChanged("BurstCount");
			}
		}

		public int BurstAveraging
		{
			get
			{
				return this.burstAveraging;
			}

			set
			{
				if (this.burstAveraging == value)
				{
					return;
				}

				this.burstAveraging = value;
				this.RaisePropertyChanged("BurstAveraging");
			}
		}

		public bool BurstModeSupported
		{
			get
			{
				return this.burstModeSupported;
			}

			set
			{
				if (this.burstModeSupported == value)
				{
					return;
				}

				this.burstModeSupported = value;
				this.RaisePropertyChanged("BurstModeSupported");
			}
		}

		public bool BurstModeActive
		{
			get
			{
				return this.burstModeActive;
			}

			set
			{
				if (this.burstModeActive == value)
				{
					return;
				}

				this.burstModeActive = value;
				this.RaisePropertyChanged("BurstModeActive");
			}
		}

		/// <summary>
		/// Two fixed key/label pairs with keys 0 and 1, created per instance. The public setter
		/// lets the whole list be replaced.
		/// </summary>
		public List<KeyString> TriggerModes { get; set; } = new List<KeyString>()
		{
			new KeyString()
			{
				Key = 0,
				Value = "PEAK",
			},
			new KeyString()
			{
				Key = 1,
				Value = "GPIO 1",
			},
		};

		/// <summary>
		/// Three key/label pairs with keys 0, 1 and 2 for microsecond, millisecond and second time
		/// units.
		/// </summary>
		public List<KeyString> DelayTypes { get; set; } = new List<KeyString>()
		{
			new KeyString()
			{
				Key = 0,
				Value = "Time (µs)",
			},
			new KeyString()
			{
				Key = 1,
				Value = "Time (ms)",
			},
			new KeyString()
			{
				Key = 2,
				Value = "Time (s)",
			},
		};

		/// <summary>
		/// Starts with no four-quadrant sensor. The device is attached later through
		/// DeviceChangeMethod, which queues DeviceChange.
		/// </summary>
		public StatisticsScopeManagerInstancePowermeter(IEventAggregator eventAggregator, IMessenger logger)
			: base(eventAggregator, logger)
		{
			this.fourQSensor = null;
			this.IsFourQSensor = false;
		}

		/// <summary>
		/// Only a PMDevice is taken as source; anything else, null included, leaves Source null.
		/// Base.DeviceChange is called in both cases with the resulting Source. It records the
		/// baselines (range, measurement type, responsivity or wavelength) that later ticks compare
		/// against, and it decides the pyro, 100 kS/s and four-quadrant flags.
		/// </summary>
		protected override void DeviceChange(object newSource)
		{
			if (newSource != null && newSource is PMDev.PMDevice)
			{
				this.Source = newSource;
				PMDev.PMDevice powerMeter = this.Source as PMDev.PMDevice;
				// Default identifier; the PM5020 branches below overwrite it.
				this.Sourceidentifier = (this.Source as IBaseDevice).UniqueIdentifier;
				// OldRange is seeded from the current range key so that MonitorRangeChange does
				// not count the first range it sees as a change; it stays empty if the sensor has
				// no range yet.
				this.OldRange = string.Empty;

				if (powerMeter.Sensor != null)
				{
					// A sensor whose range is not populated yet gets a single one-second wait and
					// a recheck. The wait blocks whichever thread runs DeviceChange.
					if (powerMeter.Sensor.MeasurementValueRange == null)
					{
						Thread.Sleep(1000);
					}

					if (powerMeter.Sensor.MeasurementValueRange != null)
					{
						this.OldRange = powerMeter.Sensor.MeasurementValueRange.Key;
					}
				}

				(powerMeter as RecordData).UpdateRecord += this.UpdateRecord;
				(powerMeter as RecordData).FinishRecord += this.FinishRecord;

				// PM and PMDev alias the same namespace, so this check and the one under the
				// sensor test refer to the same type.
				if (powerMeter is PMDev.PM5020)
				{
					this.Sourceidentifier = powerMeter.SerialNumber;
				}

				if (powerMeter.Sensor != null)
				{
					if (powerMeter is PM.PM5020)
					{
						// With a sensor, the identifier becomes device serial + sensor type +
						// sensor serial concatenated with no separator, so swapping sensors on the
						// same device changes it.
						this.Sourceidentifier = powerMeter.SerialNumber + powerMeter.Sensor.SType + powerMeter.Sensor.SerialNumber;
					}

					Common.FireActionOnUI(delegate
					{
						// Reduced, this is true only when the device is neither NI-VISA nor serial
						// and is either a PM103 or a PM5020 whose sensor is a Photodiode or a
						// Pyro. Every other combination yields false.
						this.Supports100kSperS = ((!(powerMeter is PM.PM103) &&
							(!(powerMeter is PM.PM5020) || !(powerMeter.Sensor is PM.Photodiode) && !(powerMeter.Sensor is PM.Pyro)) ||
							powerMeter.IsNIVisa || powerMeter.IsSerialDevice) ? false : true);
						// Pulsed handling covers Pyro sensors and PhotoPM103 sensors in PEAK mode.
						// UpdateScopeStatisticsData uses this flag to pick PyroLastValidValue and
						// NonNanValueCounter.
						this.IsPyroSensor = ((powerMeter.Sensor is PM.Pyro ||
							(powerMeter.Sensor is PM.PhotoPM103 &&
							(powerMeter.Sensor as PM.PhotoPM103).PulsedMode == PM.PM103PhotoState.PEAK)) ? true : false);
					}, DispatcherPriority.Normal);

					// Baseline for CheckMeasurementTypeChange.
					this.OldMeasurementType = powerMeter.Sensor.MeasurementType;
					// Adapters track responsivity instead of wavelength, matching the split in
					// DispatcherTimerTick. Only the first matching adapter type is read. A null
					// responsivity leaves OldResponsivity as it was.
					if (powerMeter.Sensor.IsAdapter)
					{
						if (powerMeter.Sensor is PM.PhotoAdapter)
						{
							if ((powerMeter.Sensor as PM.PhotoAdapter).PhotodiodeResponsivity != null)
							{
								this.OldResponsivity = (powerMeter.Sensor as PM.PhotoAdapter).PhotodiodeResponsivity.Value;
							}
						}
						else if (powerMeter.Sensor is PM.PhotoAdapterPM103)
						{
							if ((powerMeter.Sensor as PM.PhotoAdapterPM103).PhotodiodeResponsivity != null)
							{
								this.OldResponsivity = (powerMeter.Sensor as PM.PhotoAdapterPM103).PhotodiodeResponsivity.Value;
							}
						}
						else if (powerMeter.Sensor is PM.ThermoAdapter)
						{
							if ((powerMeter.Sensor as PM.ThermoAdapter).ThermopileResponsivity != null)
							{
								this.OldResponsivity = (powerMeter.Sensor as PM.ThermoAdapter).ThermopileResponsivity.Value;
							}
						}
						else if (powerMeter.Sensor is PM.ThermoAdapterPM5020)
						{
							if ((powerMeter.Sensor as PM.ThermoAdapterPM5020).ThermopileResponsivity != null)
							{
								this.OldResponsivity = (powerMeter.Sensor as PM.ThermoAdapterPM5020).ThermopileResponsivity.Value;
							}
						}
						else if (powerMeter.Sensor is PM.PyroAdapter)
						{
							if ((powerMeter.Sensor as PM.PyroAdapter).PyrosensorResponsivity != null)
							{
								this.OldResponsivity = (powerMeter.Sensor as PM.PyroAdapter).PyrosensorResponsivity.Value;
							}
						}
						else if (powerMeter.Sensor is PM.PyroAnalogAdapter)
						{
							if ((powerMeter.Sensor as PM.PyroAnalogAdapter).PyrosensorResponsivity != null)
							{
								this.OldResponsivity = (powerMeter.Sensor as PM.PyroAnalogAdapter).PyrosensorResponsivity.Value;
							}
						}
						else if (powerMeter.Sensor is PM.PyroAdapterPM103)
						{
							if ((powerMeter.Sensor as PM.PyroAdapterPM103).PyrosensorResponsivity != null)
							{
								this.OldResponsivity = (powerMeter.Sensor as PM.PyroAdapterPM103).PyrosensorResponsivity.Value;
							}
						}
						else if (powerMeter.Sensor is PM.FourQuadrantAdapter)
						{
							if ((powerMeter.Sensor as PM.FourQuadrantAdapter).ThermopileResponsivity != null)
							{
								this.OldResponsivity = (powerMeter.Sensor as PM.FourQuadrantAdapter).ThermopileResponsivity.Value;
							}
						}
					}
					else
					{
						if (powerMeter.Sensor.Wavelength != null)
						{
							this.OldWavelength = powerMeter.Sensor.Wavelength.Value;
						}
					}

					// Only the FourQuadrant type is kept here; a four-quadrant adapter that is not
					// a FourQuadrant leaves fourQSensor null.
					this.fourQSensor = (powerMeter.Sensor is PMDev.FourQuadrant) ? powerMeter.Sensor as PMDev.FourQuadrant : null;

					if (this.fourQSensor != null)
					{
						this.IsFourQSensor = true;
						// Forces the base class to recompute statistics over the whole range for
						// the new sensor. Position display follows the sensor's DisplayMode, which
						// the timer refreshes each tick.
						this.UpdateAllStatisticRange = true;
						this.IsPositionDataDisplayed = this.fourQSensor.DisplayMode;
					}
					else
					{
						this.IsFourQSensor = false;
					}
				}
			}
			else
			{
				this.Source = null;
			}
			base.DeviceChange(this.Source);
		}

		/// <summary>
		/// Empties the sensor's helper lists before the base clears the local buffers, so samples
		/// queued before the reset are not drained afterwards. It does nothing on the sensor side
		/// when there is no PMDevice or no sensor.
		/// </summary>
		protected override void ClearResourcesDirect()
		{
			(this.Source as PM.PMDevice)?.Sensor?.ClearHelperLists();
			base.ClearResourcesDirect();
		}

		/// <summary>
		/// An empty baseline never triggers a reset. On a real change the reset is requested only
		/// in chart mode 0, but the baseline is updated in any mode, so a change made in another
		/// mode is not reported after switching back.
		/// </summary>
		private void CheckMeasurementTypeChange(PM.PMDevice powerMeter)
		{
			if (!string.IsNullOrEmpty(this.OldMeasurementType) && !this.OldMeasurementType.Equals(powerMeter.Sensor.MeasurementType))
			{
				if (this.SelectedChartMode == 0)
				{
					this.ResetSource = true;
					powerMeter.Sensor.ResetSensorMinMax = true;
				}

				this.OldMeasurementType = powerMeter.Sensor.MeasurementType;
			}
		}

		/// <summary>
		/// The adapter branches are exclusive, so only the first matching type is compared. Its
		/// baseline is updated even when the chart mode suppresses the reset. Example:
		/// OldResponsivity 0.5 and the adapter now reporting 0.6 in chart mode 0 sets ResetSource
		/// and the sensor's ResetSensorMinMax, and stores 0.6.
		/// </summary>
		private void CheckResponsivityChange(PM.PMDevice powerMeter)
		{
			bool needToReset = false;

			if (powerMeter.Sensor is PM.PhotoAdapter && (powerMeter.Sensor as PM.PhotoAdapter).PhotodiodeResponsivity != null
				&& this.OldResponsivity != (powerMeter.Sensor as PM.PhotoAdapter).PhotodiodeResponsivity.Value)
			{
				needToReset = true;
				this.OldResponsivity = (powerMeter.Sensor as PM.PhotoAdapter).PhotodiodeResponsivity.Value;
			}
			else if (powerMeter.Sensor is PM.PhotoAdapterPM103 && (powerMeter.Sensor as PM.PhotoAdapterPM103).PhotodiodeResponsivity != null
				&& this.OldResponsivity != (powerMeter.Sensor as PM.PhotoAdapterPM103).PhotodiodeResponsivity.Value)
			{
				needToReset = true;
				this.OldResponsivity = (powerMeter.Sensor as PM.PhotoAdapterPM103).PhotodiodeResponsivity.Value;
			}
			else if (powerMeter.Sensor is PM.ThermoAdapter && (powerMeter.Sensor as PM.ThermoAdapter).ThermopileResponsivity != null
				&& this.OldResponsivity != (powerMeter.Sensor as PM.ThermoAdapter).ThermopileResponsivity.Value)
			{
				needToReset = true;
				this.OldResponsivity = (powerMeter.Sensor as PM.ThermoAdapter).ThermopileResponsivity.Value;
			}
			else if (powerMeter.Sensor is PM.ThermoAdapterPM5020 && (powerMeter.Sensor as PM.ThermoAdapterPM5020).ThermopileResponsivity != null
				&& this.OldResponsivity != (powerMeter.Sensor as PM.ThermoAdapterPM5020).ThermopileResponsivity.Value)
			{
				needToReset = true;
				this.OldResponsivity = (powerMeter.Sensor as PM.ThermoAdapterPM5020).ThermopileResponsivity.Value;
			}
			else if (powerMeter.Sensor is PM.PyroAdapter && (powerMeter.Sensor as PM.PyroAdapter).PyrosensorResponsivity != null
				&& this.OldResponsivity != (powerMeter.Sensor as PM.PyroAdapter).PyrosensorResponsivity.Value)
			{
				needToReset = true;
				this.OldResponsivity = (powerMeter.Sensor as PM.PyroAdapter).PyrosensorResponsivity.Value;
			}
			else if (powerMeter.Sensor is PM.PyroAnalogAdapter && (powerMeter.Sensor as PM.PyroAnalogAdapter).PyrosensorResponsivity != null
				&& this.OldResponsivity != (powerMeter.Sensor as PM.PyroAnalogAdapter).PyrosensorResponsivity.Value)
			{
				needToReset = true;
				this.OldResponsivity = (powerMeter.Sensor as PM.PyroAnalogAdapter).PyrosensorResponsivity.Value;
			}
			else if (powerMeter.Sensor is PM.PyroAdapterPM103 && (powerMeter.Sensor as PM.PyroAdapterPM103).PyrosensorResponsivity != null
				&& this.OldResponsivity != (powerMeter.Sensor as PM.PyroAdapterPM103).PyrosensorResponsivity.Value)
			{
				needToReset = true;
				this.OldResponsivity = (powerMeter.Sensor as PM.PyroAdapterPM103).PyrosensorResponsivity.Value;
			}
			else if (powerMeter.Sensor is PM.FourQuadrantAdapter && (powerMeter.Sensor as PM.FourQuadrantAdapter).ThermopileResponsivity != null
				&& this.OldResponsivity != (powerMeter.Sensor as PM.FourQuadrantAdapter).ThermopileResponsivity.Value)
			{
				needToReset = true;
				this.OldResponsivity = (powerMeter.Sensor as PM.FourQuadrantAdapter).ThermopileResponsivity.Value;
			}

			if (needToReset && this.SelectedChartMode == 0)
			{
				this.ResetSource = true;
				powerMeter.Sensor.ResetSensorMinMax = true;
			}
		}

		/// <summary>
		/// A NaN wavelength is ignored entirely and does not overwrite the baseline, so the next
		/// valid reading is compared with the last valid one.
		/// </summary>
		private void CheckWavelengthChange(PM.PMDevice powerMeter)
		{
			if (powerMeter.Sensor.Wavelength != null
							   && this.OldWavelength != powerMeter.Sensor.Wavelength.Value
							   && !double.IsNaN(powerMeter.Sensor.Wavelength.Value))
			{
				if (this.SelectedChartMode == 0)
				{
					this.ResetSource = true;
					powerMeter.Sensor.ResetSensorMinMax = true;
				}

				this.OldWavelength = powerMeter.Sensor.Wavelength.Value;
			}
		}

		/// <summary>
		/// Moves the samples the sensor has buffered into tmpListHelper, or into tmpListPosHelper
		/// for four-quadrant sensors. If the sensor reports its helper lists invalid, it clears all
		/// local windows and, on the UI thread, the compressed chart data, and copies nothing.
		/// Successive calls alternate between the two lists: one drains MainHelperList and sets
		/// justUsedMainHelperList, the next drains SubHelperList and clears it.
		/// </summary>
		private void CollectDataFromDeviceSource(PM.PMDevice powerMeter)
		{
			if (!powerMeter.Sensor.GetHelperListsValidity())
			{
				this.helpListOnZoomInMode.Clear();
				this.LastMeasurements.Clear();
				this.helpListOnZoomInModePos.Clear();
				this.LastMeasAndPositions.Clear();

				Common.FireActionOnUI(delegate
				{
					this.CompressedData.Clear();
					this.CompressedDataPos.Clear();
				}, DispatcherPriority.Normal);

				return;
			}

			if (powerMeter.Sensor.justUsedMainHelperList)
			{
				if (this.fourQSensor != null)
				{
					// Sample and position lists are read by the same index, so this relies on the
					// position list holding at least as many entries as the sample list.
					for (int i = 0; i < powerMeter.Sensor.SubHelperList.Count; i++)
					{
						// Leaves the loop once Run is off while the application exists. The lists
						// are still cleared below, so the entries not yet copied are dropped.
						if ((Application.Current != null && !this.Run))
						{
							break;
						}

						Tuple<DateTime, double> tupleHelper = powerMeter.Sensor.SubHelperList[i];
						Tuple<float, float> positions = this.fourQSensor.SubPositionsHelperList[i];

						Tuple<DateTime, double, float, float> tuple = new Tuple<DateTime, double, float, float>(tupleHelper.Item1, tupleHelper.Item2, positions.Item1, positions.Item2);
						this.tmpListPosHelper.Add(tuple);
					}
				}
				else
				{
					if (powerMeter.Sensor.SubHelperList.Count > 0)
					{
						this.tmpListHelper.AddRange(powerMeter.Sensor.SubHelperList);
					}
				}

				powerMeter.Sensor.SubHelperList.Clear();
				this.fourQSensor?.SubPositionsHelperList.Clear();
				powerMeter.Sensor.justUsedMainHelperList = false;
			}
			else
			{
				// useMainHelperList stays off while the main list is read and cleared. There is a
				// 100 ms pause before the read and another after the flag is restored, and each
				// pause blocks the tick.
				powerMeter.Sensor.useMainHelperList = false;
				Thread.Sleep(100);

				if (this.fourQSensor != null)
				{
					for (int i = 0; i < powerMeter.Sensor.MainHelperList.Count; i++)
					{
						if ((Application.Current != null && !this.Run))
						{
							break;
						}

						Tuple<DateTime, double> tupleHelper = powerMeter.Sensor.MainHelperList[i];
						Tuple<float, float> positions = this.fourQSensor.MainPositionsHelperList[i];

						Tuple<DateTime, double, float, float> tuple = new Tuple<DateTime, double, float, float>(tupleHelper.Item1, tupleHelper.Item2, positions.Item1, positions.Item2);
						this.tmpListPosHelper.Add(tuple);
					}
				}
				else
				{
					if (powerMeter.Sensor.MainHelperList.Count > 0)
					{
						this.tmpListHelper.AddRange(powerMeter.Sensor.MainHelperList);
					}
				}

				powerMeter.Sensor.MainHelperList.Clear();
				this.fourQSensor?.MainPositionsHelperList.Clear();

				powerMeter.Sensor.useMainHelperList = true;
				powerMeter.Sensor.justUsedMainHelperList = true;
				Thread.Sleep(100);
			}
		}

		/// <summary>
		/// The caller has to run this before UpdateScopeStatistics4QData, which reads the windows
		/// it maintains. New entries go to helpListOnZoomInModePos when not collecting for the
		/// scope or not playing, and to LastMeasAndPositions otherwise. Switching windows hands the
		/// data over: an empty zoom window is seeded from the live one, and a non-empty zoom window
		/// replaces the live one when live collection resumes. GetDataToRemove sets how many of the
		/// oldest entries are dropped after the append; for example, a result of 5 removes the five
		/// oldest. That count is also passed on as PointCloudDelete.
		/// </summary>
		private void Collect4QDataFromDevice(PM.PMDevice powerMeter)
		{
			int amountToRemove = 0;
			this.tmpListPosHelper.Clear();

			this.CollectDataFromDeviceSource(powerMeter);

			if (!this.CollectForScope || !this.Playing)
			{
				if (this.helpListOnZoomInModePos.Count == 0)
				{
					foreach (Tuple<DateTime, double, float, float> item in this.LastMeasAndPositions)
					{
						this.helpListOnZoomInModePos.Add(item);
					}

					// Seeding the zoom window changes the data set, so statistics are recomputed
					// over the whole range.
					this.UpdateAllStatisticRange = true;
				}

				if ((Application.Current != null && !this.Run))
				{
					return;
				}

				amountToRemove = this.helpListOnZoomInModePos.GetDataToRemove(this.tmpListPosHelper, this.CollectOnSamples, this.SamplesToCollect, this.MilisecondsToCollect);
				this.PointCloudDelete = amountToRemove;

				if (this.tmpListPosHelper.Count > 0 || amountToRemove > 0)
				{
					if ((Application.Current != null && !this.Run))
					{
						return;
					}

					this.helpListOnZoomInModePos.AddRange(this.tmpListPosHelper);

					if (amountToRemove > 0)
					{
						this.helpListOnZoomInModePos.RemoveRange(0, amountToRemove);
					}
				}
			}
			else
			{
				if (this.helpListOnZoomInModePos.Count > 0)
				{
					this.LastMeasAndPositions.Clear();
					this.LastMeasAndPositions.AddRange(this.helpListOnZoomInModePos);
					this.UpdateAllStatisticRange = true;
					this.helpListOnZoomInModePos.Clear();
				}

				if ((Application.Current != null && !this.Run))
				{
					return;
				}

				amountToRemove = this.LastMeasAndPositions.GetDataToRemove(this.tmpListPosHelper, this.CollectOnSamples, this.SamplesToCollect, this.MilisecondsToCollect);
				this.PointCloudDelete = amountToRemove;

				if (this.tmpListPosHelper.Count > 0 || amountToRemove > 0)
				{
					if ((Application.Current != null && !this.Run))
					{
						return;
					}

					this.LastMeasAndPositions.AddRange(this.tmpListPosHelper);

					if (amountToRemove > 0)
					{
						this.LastMeasAndPositions.RemoveRange(0, amountToRemove);
					}
				}

				// Range monitoring runs only on the live path.
				this.MonitorRangeChange(powerMeter, amountToRemove);
			}
		}

		/// <summary>
		/// In chart mode 0, for a sensor with power measurement that is not auto-ranging, a new
		/// range key sets RangeChangeInLiveMode. Any other case clears the flag. While the flag is
		/// set, MaxRangeChangeForCounter takes the window size on the first call that removes
		/// nothing. After that, each call that removes entries adds the removed count to
		/// RangeChangeCounter until the counter exceeds window size plus that maximum; the counter
		/// then returns to 0 and the flag is cleared. Example: window 1000 and maximum 1000 with
		/// 100 removed per tick gives 2100 after 21 ticks, and the 22nd clears the flag.
		/// </summary>
		private void MonitorRangeChange(PM.PMDevice powerMeter, int amountRemove)
		{
			if (this.SelectedChartMode == 0
				&& powerMeter.Sensor != null
				&& powerMeter.Sensor is PM.SensorWithPowerMeasurement
				&& !(powerMeter.Sensor as PM.SensorWithPowerMeasurement).AutoRange)
			{
				//monitor range change
				PM.SensorWithPowerMeasurement sensor = powerMeter.Sensor as PM.SensorWithPowerMeasurement;
				if (sensor.MeasurementValueRange != null
					&& !string.IsNullOrEmpty(sensor.MeasurementValueRange.Key))
				{
					if (string.IsNullOrEmpty(this.OldRange) || !this.OldRange.Equals(sensor.MeasurementValueRange.Key))
					{
						this.OldRange = sensor.MeasurementValueRange.Key;

						this.RangeChangeInLiveMode = true;
					}

					if (this.RangeChangeInLiveMode)
					{
						if (this.fourQSensor != null)
						{
							if ((this.LastMeasAndPositions.Count > 0) && amountRemove == 0 && this.MaxRangeChangeForCounter == 0)
							{
								this.MaxRangeChangeForCounter = this.LastMeasAndPositions.Count;
							}

							if ((this.LastMeasAndPositions.Count > 0) && amountRemove > 0)
							{
								if (this.RangeChangeCounter > (this.LastMeasAndPositions.Count + this.MaxRangeChangeForCounter))
								{
									this.RangeChangeCounter = 0;
									this.RangeChangeInLiveMode = false;
								}
								else
								{
									this.RangeChangeCounter += amountRemove; //checking common elements (new data - old data)
								}
							}
						}
						else
						{
							if ((this.LastMeasurements.Count > 0) && amountRemove == 0 && this.MaxRangeChangeForCounter == 0)
							{
								this.MaxRangeChangeForCounter = this.LastMeasurements.Count;
							}

							if ((this.LastMeasurements.Count > 0) && amountRemove > 0)
							{
								if (this.RangeChangeCounter > (this.LastMeasurements.Count + this.MaxRangeChangeForCounter))
								{
									this.RangeChangeCounter = 0;
									this.RangeChangeInLiveMode = false;
								}
								else
								{
									this.RangeChangeCounter += amountRemove; //checking common elements (new data - old data)
								}
							}
						}
					}
				}
			}
			else
			{
				this.RangeChangeInLiveMode = false;
			}
		}

		/// <summary>
		/// The round factor defaults to 3 decimals. The scope limits are updated only in live
		/// collection. MaximumScope is Maximum plus a tenth of either Maximum or the sensor's
		/// MeasurementValueMax, whichever is larger. Example: Maximum 2 and MeasurementValueMax 5
		/// give 2 + 0.5 = 2.5. When Maximum is not a positive finite value, it falls back to
		/// MeasurementValueMax / 10.
		/// </summary>
		private void ComputeMaximumMinimumScopeAndRoundFactor(PM.PMDevice powerMeter, double factor, out int roundFactorMeasurement)
		{
			roundFactorMeasurement = 3;

			if (this.CollectForScope)
			{
				if (!double.IsInfinity(this.Maximum) && this.Maximum > double.MinValue && this.Maximum > 0)
				{
					this.MaximumScope = this.Maximum + ((this.Maximum > powerMeter.Sensor.MeasurementValueMax) ? (Math.Abs(this.Maximum) / 10) : (Math.Abs(powerMeter.Sensor.MeasurementValueMax) / 10));
				}
				else
				{
					this.MaximumScope = (powerMeter.Sensor.MeasurementValueMax / 10);
				}

				if (!double.IsNaN(this.Minimum) && !double.IsInfinity(this.Minimum))
				{
					if (this.Minimum < double.MaxValue)
					{
						double auxComputation = (this.Minimum > powerMeter.Sensor.MeasurementValueMax) ? (Math.Abs(this.Minimum) / 10) : (Math.Abs(powerMeter.Sensor.MeasurementValueMax) / 10);
						// A positive minimum pins the lower limit at 0. Otherwise the same tenth
						// is subtracted; for example, Minimum -1 with MeasurementValueMax 5 gives
						// -1.5. NaN, infinite or MaxValue minimums give 0.
						this.MinimumScope = this.Minimum > 0 ? 0 : (this.Minimum - Math.Abs(auxComputation));
					}
					else
					{
						this.MinimumScope = 0;
					}
				}
				else
				{
					this.MinimumScope = 0;
				}
			}

			double val = 0;
			if (powerMeter.Sensor.MeasurementValueRange != null && !string.IsNullOrEmpty(powerMeter.Sensor.MeasurementValueRange.Key))
			{
				// Only the first space-separated token of the range key is parsed, using the
				// current culture. If it does not parse, the round factor stays at 3.
				string[] splittedString = powerMeter.Sensor.MeasurementValueRange.Key.Split(' ');

				if (splittedString != null
					&& splittedString.Length > 0
					&& double.TryParse(splittedString[0], out val))
				{
					roundFactorMeasurement = ResolutionConverter.GetResolution(powerMeter.Sensor.Resolution, val, 3);
				}
			}
		}

		/// <summary>
		/// Expects MinimumOnDisplay and MaximumOnDisplay to be scaled already. An infinite value or
		/// a NaN minimum marks the numbers as invalid; for example, the MinValue sentinel turned
		/// into negative infinity by the callers blanks the mean, deviation and ratio.
		/// </summary>
		private void UpdateScopeStatisticsCommonData(PM.PMDevice powerMeter, double factor, int roundFactorMeasurement)
		{
			bool invalidNbrFormat = double.IsInfinity(this.MinimumOnDisplay) || double.IsInfinity(this.MaximumOnDisplay) || double.IsNaN(this.MinimumOnDisplay);
			// MeanValue must be taken before Mean is overwritten with its scaled, rounded form,
			// because it keeps the unscaled value.
			this.MeanValue = invalidNbrFormat ? double.NaN : this.Mean;
			this.Mean = invalidNbrFormat ? double.NaN : Math.Round(this.Mean * factor, roundFactorMeasurement);
			this.MeasurementValueResolution = StatisticsExtensionMethods.ComputeMeasurementValueResolution(roundFactorMeasurement);
			// Standard deviation is shown as "---" for a dBm unit.
			this.StandardDeviation = invalidNbrFormat || powerMeter.Sensor.MeasurementUnit.Equals("dBm")
				? "---" : Math.Round(this.LocalstandardDeviation * factor, roundFactorMeasurement).ToString("F" + roundFactorMeasurement.ToString(), this.ActualCulture);
			this.StdDevValue = invalidNbrFormat || powerMeter.Sensor.MeasurementUnit.Equals("dBm") ? double.NaN : this.LocalstandardDeviation;

			string measurementType = string.Empty;
			// For dBm the ratio is shown as the max minus min difference; other types show max /
			// min. For example, max 4 and min 2 give "2.000 : 1", and a minimum of zero or below
			// gives "---". The numbers use ActualCulture's decimal separator.
			if (!string.IsNullOrEmpty(powerMeter.Sensor.MeasurementType) && powerMeter.Sensor.MeasurementType.Contains("dBm"))
			{
				measurementType = LocalizationProvider.GetLocalizedValue("Power");
				this.Ratio = invalidNbrFormat ? "---" : (this.Maximum - this.Minimum).ToString("F3", this.ActualCulture);
			}
			else
			{
				measurementType = LocalizationProvider.GetLocalizedValue(powerMeter.Sensor.MeasurementType);
				this.Ratio = invalidNbrFormat || this.Minimum <= 0 ? "---" : (this.Maximum / this.Minimum).ToString("F3", this.ActualCulture) + " : 1";
			}

			this.Unit = this.UnitPrefix + powerMeter.Sensor.MeasurementUnit;
			this.YAxisTitle = measurementType + " (" + this.Unit + ")";

			if (powerMeter.Sensor.MeasurementValueRange != null)
			{
				this.RangeConverted = powerMeter.Sensor.MeasurementValueRange.Key;
			}
		}

		/// <summary>
		/// Runs only while playing and returns early if the source device is not connected. The
		/// statistics are computed over the same window Collect4QDataFromDevice filled: the zoom
		/// window when not collecting for the scope, the live one otherwise. The display work is
		/// posted to the UI thread. Within it, the shown values come from the last entry of the
		/// zoom window if it has any, else from the live window.
		/// </summary>
		private void UpdateScopeStatistics4QData(PM.PMDevice powerMeter)
		{
			double factor = 1.0;
			if (this.Playing)
			{
				if (this.Source != null && !(this.Source as PMDev.PMDevice).IsConnected())
				{
					return;
				}

				if (!this.CollectForScope)
				{
					this.ComputeMinMaxMean(this.helpListOnZoomInModePos, false);
					factor = this.GetFactorFromUnitPrefix(this.Maximum, powerMeter.Sensor.MeasurementUnit, powerMeter.Sensor.MeasurementValueMax);
					this.ComputeHistograms(this.helpListOnZoomInModePos, factor);
				}
				else
				{
					this.ComputeMinMaxMean(this.LastMeasAndPositions, true);
					factor = this.GetFactorFromUnitPrefix(this.Maximum, powerMeter.Sensor.MeasurementUnit, powerMeter.Sensor.MeasurementValueMax);
					this.ComputeHistograms(this.LastMeasAndPositions, factor);
				}

				Common.FireActionOnUI(delegate
				{
					int roundFactorMeasurement = 3;

					this.ComputeMaximumMinimumScopeAndRoundFactor(powerMeter, factor, out roundFactorMeasurement);

					// The point cloud is redrawn only while positions are shown and the statistics
					// view is selected.
					if (this.IsPositionDataDisplayed && this.IsStatViewSelected)
					{
						this.UpdatePointCloudGraph();
					}

					if (this.helpListOnZoomInModePos.Count > 0 || this.LastMeasAndPositions.Count > 0)
					{
						Tuple<DateTime, double, float, float> tuple = this.helpListOnZoomInModePos.Count > 0 ? this.helpListOnZoomInModePos[this.helpListOnZoomInModePos.Count - 1]
							: this.LastMeasAndPositions[this.LastMeasAndPositions.Count - 1];

						if (tuple != null)
						{
							double measurementDisplay = tuple.Item2;
							this.LastMeasurement = Math.Round(measurementDisplay * factor, roundFactorMeasurement);

							this.MinimumOnDisplay = Math.Round(this.MinimumOnDisplay * factor, roundFactorMeasurement);
							// MinValue marks a maximum that was never set; it becomes negative
							// infinity so UpdateScopeStatisticsCommonData treats the numbers as
							// invalid.
							this.MaximumOnDisplay = this.MaximumOnDisplay == double.MinValue ? double.NegativeInfinity : Math.Round(this.MaximumOnDisplay * factor, roundFactorMeasurement);

							this.UpdateScopeStatisticsCommonData(powerMeter, factor, roundFactorMeasurement);

							double posX, posY;

							if (this.IsPositionDataDisplayed)
							{
								posX = tuple.Item3;
								posY = tuple.Item4;

								// Position decimals come from the resolution table with a fixed
								// value of 99, independent of the measurement round factor.
								roundFactorMeasurement = ResolutionConverter.GetResolution(powerMeter.Sensor.Resolution, 99, 3);

								this.MeasurementPosX = Math.Round(posX, roundFactorMeasurement).ToString("F" + roundFactorMeasurement.ToString());
								this.MeasurementPosY = Math.Round(posY, roundFactorMeasurement).ToString("F" + roundFactorMeasurement.ToString());

								// The FourQuadrantAdapter and FourQAdapterPM102 types get no
								// position unit; every other four-quadrant sensor gets "mm".
								this.PosUnit = (Source as PM.PMDevice).Sensor.GetType() == typeof(PM.FourQuadrantAdapter) || (Source as PM.PMDevice).Sensor.GetType() == typeof(PM.FourQAdapterPM102) ? "" : "mm";
							}

							this.EllapsedTime = this.helpListOnZoomInModePos.Count > 0 ? ((tuple.Item1 - this.helpListOnZoomInModePos[0].Item1))
								: ((tuple.Item1 - this.LastMeasAndPositions[0].Item1));

							// Below MaxSeconds in time-based collection, the shown time is rounded
							// up to the next whole second. Example: 2.3 s adds 700 ms and shows
							// 00:00:03.
							if (this.EllapsedTime.TotalSeconds >= this.MaxSeconds || this.CollectOnSamples)
							{
								this.EllapsedTimeDisplay = (this.EllapsedTime).ToString(@"hh\:mm\:ss");
							}
							else
							{
								int res = 1000 - this.EllapsedTime.Milliseconds;
								this.EllapsedTimeDisplay = (this.EllapsedTime.Add(new TimeSpan(0, 0, 0, 0, res))).ToString(@"hh\:mm\:ss");
							}

							this.XAxisTitle = LocalizationProvider.GetLocalizedValue("Time") + " (s)";

							this.Samples = this.helpListOnZoomInModePos.Count > 0 ? this.helpListOnZoomInModePos.Count : this.LastMeasAndPositions.Count;

							// Above MaxSamplesDisplay the count is shown in thousands with no
							// decimals. Example: 25400 samples show as "25" with unit "ks".
							if (this.Samples > MaxSamplesDisplay)
							{
								this.SamplesDisplay = (this.Samples / 1000).ToString("F0");
								this.SamplesUnit = "ks";
							}
							else
							{
								this.SamplesDisplay = this.Samples.ToString();
								this.SamplesUnit = "";
							}

							// This tests the non-position zoom list helpListOnZoomInMode, not
							// helpListOnZoomInModePos.
							if (this.helpListOnZoomInMode.Count == 0 && this.LastMeasAndPositions.Count > 0)
							{
								this.StartTimeDisplay = this.LastMeasAndPositions[0].Item1;
							}
						}
					}
				}, DispatcherPriority.Normal);
			}
		}

		/// <summary>
		/// Same window logic as Collect4QDataFromDevice, with time and value pairs only. It neither
		/// sets PointCloudDelete nor requests a full statistics range update when it seeds the zoom
		/// window.
		/// </summary>
		private void CollectDataFromDevice(PM.PMDevice powerMeter)
		{
			int amountToRemove = 0;
			this.tmpListHelper.Clear();

			this.CollectDataFromDeviceSource(powerMeter);

			if (!this.CollectForScope || !this.Playing)
			{
				if (this.helpListOnZoomInMode.Count == 0)
				{
					this.helpListOnZoomInMode.AddRange(this.LastMeasurements);
				}

				if ((Application.Current != null && !this.Run))
				{
					return;
				}

				amountToRemove = this.helpListOnZoomInMode.GetDataToRemove(this.tmpListHelper, this.CollectOnSamples, this.SamplesToCollect, this.MilisecondsToCollect);

				if (this.tmpListHelper.Count > 0 || amountToRemove > 0)
				{
					if ((Application.Current != null && !this.Run))
					{
						return;
					}

					this.helpListOnZoomInMode.AddRange(this.tmpListHelper);

					if (amountToRemove > 0)
					{
						this.helpListOnZoomInMode.RemoveRange(0, amountToRemove);
					}
				}
			}
			else
			{
				if (this.helpListOnZoomInMode.Count > 0)
				{
					this.LastMeasurements.Clear();
					this.LastMeasurements.AddRange(this.helpListOnZoomInMode);
					this.helpListOnZoomInMode.Clear();
				}

				if ((Application.Current != null && !this.Run))
				{
					return;
				}

				amountToRemove = this.LastMeasurements.GetDataToRemove(this.tmpListHelper, this.CollectOnSamples, this.SamplesToCollect, this.MilisecondsToCollect);

				if (this.tmpListHelper.Count > 0 || amountToRemove > 0)
				{
					if ((Application.Current != null && !this.Run))
					{
						return;
					}

					this.LastMeasurements.AddRange(this.tmpListHelper);

					if (amountToRemove > 0)
					{
						this.LastMeasurements.RemoveRange(0, amountToRemove);
					}
				}

				this.MonitorRangeChange(powerMeter, amountToRemove);
			}
		}

		/// <summary>
		/// Runs only while playing and statistics come from the window CollectDataFromDevice
		/// filled. The display work is posted to the UI thread.
		/// </summary>
		private void UpdateScopeStatisticsData(PM.PMDevice powerMeter)
		{
			double factor = 1.0;
			if (!this.Playing)
			{
				return;
			}

			if (!this.CollectForScope)
			{
				this.ComputeMinMaxMean(this.helpListOnZoomInMode, false);
				factor = this.GetFactorFromUnitPrefix(this.Maximum, powerMeter.Sensor.MeasurementUnit, powerMeter.Sensor.MeasurementValueMax);
				this.ComputeHistogram(this.helpListOnZoomInMode, factor);
			}
			else
			{
				this.ComputeMinMaxMean(this.LastMeasurements, true);
				factor = this.GetFactorFromUnitPrefix(this.Maximum, powerMeter.Sensor.MeasurementUnit, powerMeter.Sensor.MeasurementValueMax);
				this.ComputeHistogram(this.LastMeasurements, factor);
			}

			Common.FireActionOnUI(delegate
			{
				int roundFactorMeasurement = 3;

				this.ComputeMaximumMinimumScopeAndRoundFactor(powerMeter, factor, out roundFactorMeasurement);

				if (this.helpListOnZoomInMode.Count > 0 || this.LastMeasurements.Count > 0)
				{
					double measurementDisplay = this.helpListOnZoomInMode.Count > 0 ? this.helpListOnZoomInMode[this.helpListOnZoomInMode.Count - 1].Item2
						: this.LastMeasurements[this.LastMeasurements.Count - 1].Item2;

					// Pyro values are taken from PyroLastValidValue instead of the newest sample.
					// Unset min and max sentinels become NaN rather than negative infinity, and
					// either way the numbers are then treated as invalid.
					if (this.IsPyroSensor)
					{
						this.LastMeasurement = Math.Round(this.PyroLastValidValue * factor, roundFactorMeasurement);
						this.MinimumOnDisplay = this.MinimumOnDisplay == double.MaxValue ? double.NaN : Math.Round(this.MinimumOnDisplay * factor, roundFactorMeasurement);
						this.MaximumOnDisplay = this.MaximumOnDisplay == double.MinValue ? double.NaN : Math.Round(this.MaximumOnDisplay * factor, roundFactorMeasurement);
					}
					else
					{
						this.LastMeasurement = Math.Round(measurementDisplay * factor, roundFactorMeasurement);
						this.MinimumOnDisplay = Math.Round(this.MinimumOnDisplay * factor, roundFactorMeasurement);
						this.MaximumOnDisplay = this.MaximumOnDisplay == double.MinValue ? double.NegativeInfinity : Math.Round(this.MaximumOnDisplay * factor, roundFactorMeasurement);
					}

					this.UpdateScopeStatisticsCommonData(powerMeter, factor, roundFactorMeasurement);

					this.EllapsedTime = this.helpListOnZoomInMode.Count > 0 ? (this.helpListOnZoomInMode[this.helpListOnZoomInMode.Count - 1].Item1 - this.helpListOnZoomInMode[0].Item1)
						: (this.LastMeasurements[this.LastMeasurements.Count - 1].Item1 - this.LastMeasurements[0].Item1);

					if (this.EllapsedTime.TotalSeconds >= this.MaxSeconds || this.CollectOnSamples)
					{
						this.EllapsedTimeDisplay = (this.EllapsedTime).ToString(@"hh\:mm\:ss");
					}
					else
					{
						int res = 1000 - this.EllapsedTime.Milliseconds;
						this.EllapsedTimeDisplay = (this.EllapsedTime.Add(new TimeSpan(0, 0, 0, 0, res))).ToString(@"hh\:mm\:ss");
					}

					this.XAxisTitle = LocalizationProvider.GetLocalizedValue("Time") + " (s)";

					if (this.IsPyroSensor)
					{
						// Pyro sample count is NonNanValueCounter, not the window size, so NaN
						// entries are not counted.
						this.Samples = this.NonNanValueCounter;

						// Frequency decimals come from the resolution table with a fixed value of
						// 999. A frequency of 1000 or more is shown with no decimals, and the text
						// then passes through InfinityToOutOfRange.
						int auxRound = ResolutionConverter.GetResolution(powerMeter.Sensor.Resolution, 999, 3);
						if (powerMeter.Sensor is PMDev.Pyro)
						{
							if ((powerMeter.Sensor as PMDev.Pyro).MeasFrequency >= 1000)
							{
								auxRound = 0;
							}

							this.MeasFrequency = Converters.OutOfRangeConverter.InfinityToOutOfRange(Math.Round((powerMeter.Sensor as PMDev.Pyro).MeasFrequency, auxRound).ToString("F" + auxRound.ToString(), this.ActualCulture));
						}
						else if (powerMeter.Sensor is PMDev.PhotoPM103)
						{
							if ((powerMeter.Sensor as PMDev.PhotoPM103).MeasFrequency >= 1000)
							{
								auxRound = 0;
							}

							this.MeasFrequency = Converters.OutOfRangeConverter.InfinityToOutOfRange(Math.Round((powerMeter.Sensor as PMDev.PhotoPM103).MeasFrequency, auxRound).ToString("F" + auxRound.ToString(), this.ActualCulture));
						}
					}
					else
					{
						this.Samples = this.helpListOnZoomInMode.Count > 0 ? this.helpListOnZoomInMode.Count : this.LastMeasurements.Count;
					}

					if (this.Samples > MaxSamplesDisplay)
					{
						this.SamplesDisplay = (this.Samples / 1000).ToString("F0");
						this.SamplesUnit = "ks";
					}
					else
					{
						this.SamplesDisplay = this.Samples.ToString();
						this.SamplesUnit = "";
					}

					if (this.helpListOnZoomInMode.Count == 0 && this.LastMeasurements.Count > 0)
					{
						this.StartTimeDisplay = this.LastMeasurements[0].Item1;
					}
				}
			}, DispatcherPriority.Normal);
		}

		/// <summary>
		/// Skipped entirely while no PMDevice with a sensor is attached or isSensorChanging is set.
		/// The change checks run first, so a reset they request is carried out in the same tick:
		/// collection is skipped, ClearResourcesDirect runs and the flag is cleared. Without a
		/// reset, and only in chart mode 0, each tick collects and then updates statistics. The
		/// collection step can block for about 200 ms, which is why Run and isSensorChanging are
		/// checked again before the statistics update.
		/// </summary>
		protected override void DispatcherTimerTick()
		{

			if (this.Source is PMDev.PMDevice powerMeter && powerMeter.Sensor != null && !this.isSensorChanging)
			{
				this.CheckMeasurementTypeChange(powerMeter);

				if (powerMeter.Sensor.IsAdapter)
				{
					this.CheckResponsivityChange(powerMeter);
				}
				else
				{
					this.CheckWavelengthChange(powerMeter);
				}

				if (!this.ResetSource && this.SelectedChartMode == 0)
				{
					if (this.fourQSensor != null)
					{
						// DisplayMode is re-read every tick. When positions are hidden or the
						// statistics view is not selected, a full statistics range update is
						// forced.
						this.IsPositionDataDisplayed = this.fourQSensor.DisplayMode;

						if (!this.IsPositionDataDisplayed || !this.IsStatViewSelected)
						{
							this.UpdateAllStatisticRange = true;
						}

						this.Collect4QDataFromDevice(powerMeter);

						if ((Application.Current != null && !this.Run))
						{
							return;
						}

						if (this.isSensorChanging)
						{
							return;
						}

						this.UpdateScopeStatistics4QData(powerMeter);
					}
					else
					{
						this.CollectDataFromDevice(powerMeter);

						if ((Application.Current != null && !this.Run))
						{
							return;
						}

						if (this.isSensorChanging)
						{
							return;
						}

						this.UpdateScopeStatisticsData(powerMeter);
					}
				}
				else if (this.ResetSource)
				{
					this.ClearResourcesDirect();
					this.ResetSource = false;
				}

				// The orientation check runs after any of the paths above, including a reset tick,
				// as long as Run is set.
				if (this.fourQSensor != null && this.Run)
				{
					double actualorientation = PMDev.FourQuadrant.GetOrientationAngle(this.fourQSensor.Orientation);
					if (this.Orientation != actualorientation && this.HistogramPosX.Buckets.Count > 0 && this.HistogramPosY.Buckets.Count > 0)
					{
						Common.FireActionOnUI(delegate
						{
							this.Orientation = actualorientation;
							this.UpdateOrientation4QSensor?.Invoke(this, EventArgs.Empty);
						}, DispatcherPriority.Normal);
					}
				}
			}
		}

		/// <summary>
		/// Detaches the previous source's record and pulse-mode handlers first, so the old device
		/// no longer drives updates. It then attaches to the new one and sets IsActive.
		/// DeviceChange is queued on actionQueueSSM while a dispatcher-backed Application exists,
		/// and called directly otherwise. The base call runs right after enqueueing, so it can run
		/// before the queued DeviceChange.
		/// </summary>
		protected override void DeviceChangeMethod(object newSource)
		{
			if (this.Source != null && this.Source is RecordData)
			{
				(this.Source as RecordData).UpdateRecord -= this.UpdateRecord;
				(this.Source as RecordData).FinishRecord -= this.FinishRecord;

				if ((this.Source as PMDev.PMDevice).Sensor != null)
				{
					(this.Source as PMDev.PMDevice).Sensor.PulseModeChanged -= this.PulseModeChange;
				}
			}

			if (this.IsSourceTLvisaPM103orPM5020(newSource))
			{
				if ((newSource as PMDev.PMDevice).Sensor != null)
				{
					(newSource as PMDev.PMDevice).Sensor.PulseModeChanged += this.PulseModeChange;

					// Dual mode or scope mode deactivates the manager. The queued DeviceChange
					// and the base call still run, so Source is the new device when
					// PulseModeChange makes the manager active again later.
					this.IsActive = !(newSource as PMDev.PMDevice).IsDualMode && !((newSource as PMDev.PMDevice).Sensor.PulsedMode == PM.PM103PhotoState.Scope);
				}
			}
			else
			{
				// Any source other than the device types that IsSourceTLvisaPM103orPM5020 accepts
				// is always active, null included.
				this.IsActive = true;
			}

			if (Application.Current != null && Application.Current.Dispatcher != null)
			{
				this.actionQueueSSM.Enqueue(delegate
				{
					this.DeviceChange(newSource);
				});
			}
			else
			{
				this.DeviceChange(newSource);
			}

			base.DeviceChangeMethod(newSource);
		}

		/// <summary>
		/// Reacts to the sensor's pulse mode changing. All work is queued on actionQueueSSM behind
		/// any pending device change. The queued step clears the buffers, then on the UI thread
		/// recomputes IsActive and IsPyroSensor for the new mode and returns the view to live
		/// collection.
		/// </summary>
		private void PulseModeChange(object sender, EventArgs e)
		{
			if (this.Source != null && this.Source is PM.PMDevice)
			{
				this.actionQueueSSM.Enqueue(delegate
				{
					PM.PMDevice powerMeter = this.Source as PM.PMDevice;

					if (powerMeter != null)
					{
						this.ClearResourcesDirect();
						Common.FireActionOnUI(delegate
						{
							// Reads the sensor from Source at the time the UI action runs, not
							// from the captured powerMeter.
							this.IsActive = !(this.Source as PM.PMDevice).Sensor.PulsedMode.Equals(PM.PM103PhotoState.Scope);
							this.RaisePropertyChanged("IsLastLoggingFileValid");

							// Pulsed handling applies to pyro sensors and to PM103 photodiodes in
							// peak mode.
							this.IsPyroSensor = (powerMeter.Sensor is PM.Pyro ||
							(powerMeter.Sensor is PM.PhotoPM103 &&
							(powerMeter.Sensor as PM.PhotoPM103).PulsedMode == PM.PM103PhotoState.PEAK)) ? true : false;

							// Zoom reset, chart mode 0, playing and collecting for the scope
							// together put the next timer ticks on the live collection path. Data
							// collection on the device is enabled only after that state is set.
							this.FireResetChartZoom();
							this.SelectedChartMode = 0;
							this.Playing = true;
							this.DisplaySampleRate = "";
							this.CollectForScope = true;
							this.CanLoadPreivousOrNextRecord();
							(this.Source as PM.PMDevice)?.EnableDataCollection();
						}, DispatcherPriority.Normal);
					}
				});
			}
		}
	}
}
