/*
 * Extends a thermopile channel with four-quadrant beam position. Each UpdateMeasurementValues call
 * reads the voltage and the device's delta/sigma positions, then keeps them in parallel sliding
 * windows. Once a window is full, it publishes averaged power and X/Y, drives analog outputs, and
 * logs samples into time-stamped helper lists. Settings handlers put device work onto
 * PowerMeter.actionQueue and push UI-bound values through Common.FireActionOnUI. The zero-position
 * adjust runs as one queued action that blocks while it polls the device, then refreshes the
 * ZeroPosAdjust text through updateZeroingPosValue.
 */
using Prism.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.TLPMX_32.Interop;
using System.Windows;
using WPFLocalizeExtension.Engine;
using System.Windows.Threading;


namespace Powermeter {
	public class FourQuadrant : Thermopile {
		/// <summary>
		/// Parallel to MainHelperList and SubHelperList: AddDataToHelperList adds to and clears
		/// these together with those lists, so entry i holds the position of the i-th logged value.
		/// </summary>
		public List<Tuple<float, float>> MainPositionsHelperList { get; set; }
		public List<Tuple<float, float>> SubPositionsHelperList { get; set; }
		/// <summary>
		/// Kept the same length as averagingVoltageHelperList. Entries are added and trimmed in the
		/// same steps, so both windows cover the same samples.
		/// </summary>
		protected List<Tuple<float, float>> averagingPositionHelperList;

		protected string orientation;

		/// <summary>
		/// The setter raises a change even when the value is unchanged. Edits from the UI arrive
		/// through ChangeOrientation, the MethodToCall.
		/// </summary>
		[Settings(Binding = "Orientation", ControlType = "ComboBox", Name = "SensorOrientation", Node = "Display", Source = "Orientations", MethodToCall = "ChangeOrientation", Index = 9, Saved = true, BindingVisibility = "DisplayMode")]
		public string Orientation {
			get { return orientation; }
			set {
				orientation = value;
				RaisePropertyChanged("Orientation");
			}
		}

		/// <summary>
		/// GetOrientationAngle maps these labels to angles; note that "90°" gives -90 and "-90°"
		/// gives 90.
		/// </summary>
		public List<string> Orientations { get; set; }

		[Measurement(Name = "PositionX", Binding = "PosXMeasurementValue", Unit = "mm", Range = "PositionRange", PropertyType = typeof(LimitedDoubleData), ClassType = typeof(FourQuadrant))]
		public virtual LimitedDoubleData PosXMeasurementValue { get; set; }

		[Measurement(Name = "PositionY", Binding = "PosYMeasurementValue", Unit = "mm", Range = "PositionRange", PropertyType = typeof(LimitedDoubleData), ClassType = typeof(FourQuadrant))]
		public virtual LimitedDoubleData PosYMeasurementValue { get; set; }

		/// <summary>
		/// The value named by the Range of both position measurements.
		/// </summary>
		public double PositionRange { get; set; } = 99;

		private bool displayMode;

		/// <summary>
		/// The setter returns early on an equal value, so no redundant change is raised.
		/// Orientation's BindingVisibility points at this flag.
		/// </summary>
		[Settings(Binding = "DisplayMode", ControlType = "ToggleButtonSpecial", Name = "Mode", Node = "Display", MethodToCall = "", Index = 7, ToggleBtnLeft = "Position", ToggleBtnRight = "Power", Saved = true)]
		public override bool DisplayMode {
			get { return displayMode; }
			set {
				if (displayMode == value) { return; }
				displayMode = value;
				RaisePropertyChanged("DisplayMode");
			}
		}

		public double Diameter { get; set; } = 12;

		  /// <summary>
		  /// Raw device zero positions stay at negative infinity until updateZeroingPosValue reads
		  /// them. They are shown divided by 1000 with an mm label.
		  /// </summary>
		  public double zeroXPosValue = double.NegativeInfinity;
		public double zeroYPosValue = double.NegativeInfinity;

		/// <summary>
		/// Empty until the first successful zero read; set back to empty after a failed one.
		/// </summary>
		private string zeroPosAdjust = "";
		[Settings(Binding = "ZeroPosAdjust", BindingEnable = "ZeroPosAdjustNotRunning", ControlType = "ZeroAdjustControl", MethodToCall = "StartZeroPosAdjust", ResetMethodToCall = "ResetZeroPosAdjust", TitleKey = "BEAMDELTATitle", MessageBoxText = "BeamDeltaInfo", Index = 22, Name = "BeamDelta", Node = "Device", PropertyType = typeof(string))]
		public virtual string ZeroPosAdjust {
			get { return zeroPosAdjust; }
			set {
				if (zeroPosAdjust == value) { return; }
				zeroPosAdjust = value;
				RaisePropertyChanged("ZeroPosAdjust");
			}
		}

		/// <summary>
		/// Bound as BindingEnable of the zero-adjust control. StartZeroPosAdjust clears it and the
		/// end of its queued action sets it back.
		/// </summary>
		private bool zeroPosAdjustNotRunning = true;
		public bool ZeroPosAdjustNotRunning {
			get { return zeroPosAdjustNotRunning; }
			set {
				if (zeroPosAdjustNotRunning == value) { return; }
				zeroPosAdjustNotRunning = value;
				RaisePropertyChanged("ZeroPosAdjustNotRunning");
			}
		}


		/// <summary>
		/// UpdateMeasurementValues multiplies this value by 1000 to turn positions into output
		/// voltages; while it is null, no position voltages are written.
		/// </summary>
		protected BindKeyDouble positonAnalogOutputSlope;
		public virtual BindKeyDouble PositonAnalogOutputSlope {
			get { return positonAnalogOutputSlope; }
			set { positonAnalogOutputSlope = value; } }

		/// <summary>
		/// Filled from the device's reported range by updatePosAnalogOutputSlope.
		/// </summary>
		public double PositonAnalogOutputSlopeMax { get; set; }
		public double PositonAnalogOutputSlopeMin { get; set; }
		/// <summary>
		/// Preset choices. updatePosAnalogOutputSlope appends the device's current slope when no
		/// preset has exactly that value.
		/// </summary>
		public ObservableCollection<BindKeyDouble> PositonAnalogOutputSlopes { get; set; }
		public ObservableCollection<Tuple<string, double>> PositionSlopeUnits { get; set; }

		/// <summary>
		/// Position values start at 0 within ±100. The slope presets are in V/µm, so "1.0 V/mm" is
		/// stored as 0.001; subclasses may replace both lists.
		/// </summary>
		public FourQuadrant(PMDevice powerMeter, TLPMX device, ushort chIndex, IMessenger logger)
			: base(powerMeter, device, chIndex, logger) {
			PosXMeasurementValue = new LimitedDoubleData() { LowerBound = -100, Value = 0, UpperBound = 100 };
			PosYMeasurementValue = new LimitedDoubleData() { LowerBound = -100, Value = 0, UpperBound = 100 };

			MainPositionsHelperList = new List<Tuple<float, float>>();
			SubPositionsHelperList = new List<Tuple<float, float>>();
			averagingPositionHelperList = new List<Tuple<float, float>>();

			Orientations = new List<string>() { "0°", "90°", "180°", "-90°" };
			Orientation = "0°";

			PositonAnalogOutputSlopes = new ObservableCollection<BindKeyDouble>()
			{
				new BindKeyDouble("1.0 V/µm", 1),
				new BindKeyDouble("1.0 V/mm", 0.001)
			};
			PositionSlopeUnits = new ObservableCollection<Tuple<string,double>>
			{
				new Tuple<string, double>("V/µm", 1.0),
				new Tuple<string, double>("V/mm", 0.001)
			};
		}

		public override void UpdateMeasurementValues() {

			// Auto-range refresh runs at most once per 250 ms while autoRange is on, and on every
			// call while MeasurementValueRangesForCompute is empty.
			if ((autoRange && watchAutoRange.Elapsed.TotalMilliseconds >= 250) || this.MeasurementValueRangesForCompute.Count == 0) {
				UpdateConfiguredRangeValue();
				watchAutoRange.Restart();
			}

			double lastVoltage = getLastSeenMeasurementValue();

			double deltaVal = 0, sigmaVal = 0;
			// With no device, both positions stay 0. Raw values are divided by 1000, so 1500
			// becomes 1.5.
			if (device != null) { device.meas4QPositions(out deltaVal, out sigmaVal, this.ChannelIndex); }
			deltaVal /= 1000.0;
			sigmaVal /= 1000.0;

			// An invalid voltage makes both positions NaN, so their averages stay NaN until this
			// sample leaves the window.
			if (Double.IsNaN(lastVoltage) || Double.IsInfinity(lastVoltage)) {
				deltaVal = Double.NaN;
				sigmaVal = Double.NaN;
			}

			// Over-range becomes +∞ only above both the display bound and MathRanges' limit.
			// Under-range becomes -∞ only while the active range key equals the first entry of
			// MeasurementValueRangesForCompute.
			if (lastVoltage > VoltageMeasurementValue.UpperBound && lastVoltage > MathRanges.MaxPossibleMeasuredValue) { lastVoltage = Double.PositiveInfinity; }
			if (MeasurementValueRangesForCompute.Count > 0 && realMeasurementValueRange.Key.Equals(MeasurementValueRangesForCompute[0].Key) && lastVoltage < VoltageMeasurementValue.LowerBound && lastVoltage < MathRanges.MinPossibleMeasuredValue) { lastVoltage = Double.NegativeInfinity; }
			
			bool doneAveraging = false;
			// NaN samples are skipped until 1000 ms pass without a valid one; then the NaN itself
			// is taken and the stopwatch restarts.
			if (!Double.IsNaN(lastVoltage) || watchValidValue.ElapsedMilliseconds >= 1000) {
				LastMeasurementValidValue = lastVoltage;
				doneAveraging = true;
				watchValidValue.Restart();
			}

			if (doneAveraging) {
				var measurementValue = LastMeasurementValidValue;
				// The zero offset is not subtracted for PM400 and PMAnalog meters.
				if (!(this.PowerMeter is PM400) && !(this.PowerMeter is PMAnalog)) { measurementValue -= zeroOffsetValue; }
				HandleAveragingFeedback();
				averagingVoltageHelperList.Add(measurementValue);
				averagingPositionHelperList.Add(new Tuple<float, float>((float)deltaVal, (float)sigmaVal));
				// Both windows are trimmed together from the oldest end. If Averaging drops from
				// 10 to 3, this loop removes 7 entries in one call.
				while (averagingVoltageHelperList.Count > Averaging.Value) {
					averagingVoltageHelperList.RemoveAt(0);
					averagingPositionHelperList.RemoveAt(0);
				}
				// Nothing is published until the window holds exactly Averaging.Value samples.
				// With Averaging 3 and voltages 1, 2, 3, the published value is 6 / 3 = 2.
				if (averagingVoltageHelperList.Count == this.Averaging.Value) {
					var averagedMeasurementValue = (averagingVoltageHelperList.Sum() / Averaging.Value);
					VoltageMeasurementValue.Value = averagedMeasurementValue;
					determineAdditionalMeasurementValuesGivenLastBaseValue(averagedMeasurementValue);

					var averagedPosX = (averagingPositionHelperList.Sum(item => item.Item1) / Averaging.Value);
					var averagedPosY = (averagingPositionHelperList.Sum(item => item.Item2) / Averaging.Value);

					PosXMeasurementValue.Value = averagedPosX;
					PosYMeasurementValue.Value = averagedPosY;


					// Only PMAnalog meters on the TLPM driver drive outputs. The power voltage is
					// responsivity × power, clamped to AnalogVoltageValue's bounds: 1 V/W × 150 W
					// gives 150, stored as 100 when the upper bound is 100.
					if (this.PowerMeter is PMAnalog && device.IsUsingTLPMDriver()) {
						if (AnalogVoltageValue != null) {
							if (AnalogResponsivity != null) {
								var val = AnalogResponsivity.Value * this.PowerMeasurementValue.Value;
								if (val > this.AnalogVoltageValue.UpperBound) val = this.AnalogVoltageValue.UpperBound;
								if (val < this.AnalogVoltageValue.LowerBound) val = this.AnalogVoltageValue.LowerBound;
								this.AnalogVoltageValue.Value = val;


								if (positonAnalogOutputSlope != null) {
									// The same ×1000 scaling as the slope presets. Only FourQPM102
									// writes the results, clamped to its ±2.5 V outputs.
									var valueX = averagedPosX * positonAnalogOutputSlope.Value * 1000;
									var valueY = averagedPosY * positonAnalogOutputSlope.Value * 1000;

									if (this is FourQPM102) {
										if (valueX > (this as FourQPM102).AnalogVoltageValue2.UpperBound) valueX = (this as FourQPM102).AnalogVoltageValue2.UpperBound;
										if (valueX < (this as FourQPM102).AnalogVoltageValue2.LowerBound) valueX = (this as FourQPM102).AnalogVoltageValue2.LowerBound;
										(this as FourQPM102).AnalogVoltageValue2.Value = valueX;

										if (valueY > (this as FourQPM102).AnalogVoltageValue3.UpperBound) valueY = (this as FourQPM102).AnalogVoltageValue3.UpperBound;
										if (valueY < (this as FourQPM102).AnalogVoltageValue3.LowerBound) valueY = (this as FourQPM102).AnalogVoltageValue3.LowerBound;
										(this as FourQPM102).AnalogVoltageValue3.Value = valueY;
									}
								}
							}
						}
					}

					determineNewMeasurementValueType();

					// Logs MeasurementValue as updated by determineNewMeasurementValueType, paired
					// with the averaged positions.
					AddDataToHelperList(this.MeasurementValue, averagedPosX, averagedPosY);
				}

				// Runs after every accepted sample, even before the averaging window fills.
				if (this.PowerMeter.Selected) {
					UpdateOverallMaxMin();
				}
			}

			// Runs on every call, including calls where no sample was accepted.
			UpdateHeadTemperature();


			// Restarts the voltage measurement when exactly one sensor is connected.
			if (this.PowerMeter.ConnectedSensors == 1) { RestartMeasurement("Voltage"); }
		}

		/// <summary>
		/// Appends one time-stamped value and its position to either the Main or Sub lists,
		/// depending on useMainHelperList. Timestamps are startTimer plus the stopwatch's elapsed
		/// time.
		/// </summary>
		protected void AddDataToHelperList(double measVal, double newPosX, double newPosY) {
			// After the lists are marked invalid, this call clears all four and drops its own
			// sample; logging resumes on the next call.
			if (!areHelperListValid) {
				MainHelperList.Clear();
				SubHelperList.Clear();
				MainPositionsHelperList.Clear();
				SubPositionsHelperList.Clear();
				areHelperListValid = true;
				return;
			}

			if (this.PowerMeter.Selected && PowerMeter.CollectData) {
				// The time base restarts whenever both value lists are empty, so the first logged
				// point sits at startTimer.
				if (MainHelperList.Count == 0 && SubHelperList.Count == 0) {
					startTimer = DateTime.Now;
					presicionTimer.Restart();
				}
				if (useMainHelperList) {
					MainHelperList.Add(new Tuple<DateTime, double>(startTimer.AddMilliseconds(presicionTimer.Elapsed.TotalMilliseconds), measVal));
					MainPositionsHelperList.Add(new Tuple<float, float>((float)newPosX, (float)newPosY));
				} else {
					SubHelperList.Add(new Tuple<DateTime, double>(startTimer.AddMilliseconds(presicionTimer.Elapsed.TotalMilliseconds), measVal));
					SubPositionsHelperList.Add(new Tuple<float, float>((float)newPosX, (float)newPosY));
				}
			} else if (MainHelperList.Count > 0 || SubHelperList.Count > 0) {
				MainHelperList.Clear();
				SubHelperList.Clear();
				MainPositionsHelperList.Clear();
				SubPositionsHelperList.Clear();
				startTimer = DateTime.Now;
				presicionTimer.Restart();
			}
		}

		/// <summary>
		/// The assignment is queued so it runs in order with other device actions for this meter.
		/// </summary>
		public void ChangeOrientation(string setOrientation) {
			this.PowerMeter.actionQueue.Enqueue(() => {
				Orientation = setOrientation;
			});
		}

		/// <summary>
		/// Stores the slope range right away, but sets the selected slope and preset list on the UI
		/// thread, since they are bound collections. Always returns false.
		/// </summary>
		public virtual bool updatePosAnalogOutputSlope() {
			
			if (device.IsUsingTLPMDriver()) {
				double positonAnalogOutputSlo;
				device.getPositionAnalogOutputSlope(0, out positonAnalogOutputSlo, this.ChannelIndex);

				double positonAnalogOutputSloMin;
				double positonAnalogOutputSloMax;
				device.getPositionAnalogOutputSlopeRange(out positonAnalogOutputSloMin, out positonAnalogOutputSloMax, this.ChannelIndex);

				this.PositonAnalogOutputSlopeMin = positonAnalogOutputSloMin;
				this.PositonAnalogOutputSlopeMax = positonAnalogOutputSloMax;


				Common.FireActionOnUI(() => {
					this.PositonAnalogOutputSlope = GetPosAnalogSlopeStringFromValue(positonAnalogOutputSlo);
					bool isInList = false;
					foreach (BindKeyDouble a in PositonAnalogOutputSlopes) {
						// Matching uses exact double equality, so a device value differing by
						// rounding from a preset adds a new entry.
						if (a.Value == positonAnalogOutputSlo) {
							isInList = true;
							break;
						}
					}
					if (!isInList) { PositonAnalogOutputSlopes.Add(new BindKeyDouble(PositonAnalogOutputSlope.Key, PositonAnalogOutputSlope.Value)); }
				}, DispatcherPriority.Normal);
			}
			return false;
		}

		/// <summary>
		/// Without the TLPM driver, this does nothing. Otherwise the property changes at once,
		/// while the device write and updateSettings(true) run later on the action queue.
		/// </summary>
		public virtual void SetPositonAnalogOutputSlope(double slope, string slopeAsString) {
			if (this.device.IsUsingTLPMDriver()) {
				this.PositonAnalogOutputSlope = new BindKeyDouble(slopeAsString, slope);
				this.PowerMeter.actionQueue.Enqueue(() => {
					this.logger.SaveOnLogfile(this.PowerMeter.UniqueIdentifier + " : Set Positon Analog Output Slope to " + slopeAsString + " : " + slope.ToString());
					this.device.setPositionAnalogOutputSlope(slope, this.ChannelIndex);
					this.updateSettings(true);
				});
			}
		}

		/// <summary>
		/// For FourQuadrant, 0.0005 gives "0.500 V/mm", 0.001 gives "1.000 V/mm" and 2 gives "2.000
		/// V/µm". FourQAdapterPM102 uses V/a.u. and kV/a.u. instead. Formatting uses the current
		/// culture.
		/// </summary>
		protected BindKeyDouble GetPosAnalogSlopeStringFromValue(double localPosAnalogSlope) {
			string valueToDisplay = "";
			if (this is FourQAdapterPM102) {
				if (localPosAnalogSlope <= 0.001) { valueToDisplay += (localPosAnalogSlope * 1000.0).ToString("F3") + " V/a.u."; } else { valueToDisplay += localPosAnalogSlope.ToString("F3") + " kV/a.u."; }
			} else {
				if (localPosAnalogSlope <= 0.001) { valueToDisplay += (localPosAnalogSlope * 1000.0).ToString("F3") + " V/mm"; } else { valueToDisplay += localPosAnalogSlope.ToString("F3") + " V/µm"; }
			}
			return new BindKeyDouble(valueToDisplay, localPosAnalogSlope);
		}

		/// <summary>
		/// Any unmatched label, "0°" included, gives 0; a null argument throws
		/// NullReferenceException.
		/// </summary>
		public static double GetOrientationAngle(string orientationToParse) {
			if (orientationToParse.Equals("90°")) { return -90; }
			if (orientationToParse.Equals("180°")) { return 180; }
			if (orientationToParse.Equals("-90°")) { return 90; }
			return 0;
		}

		/// <summary>
		/// Reads the device zero position, keeps the raw values in the fields and shows them in mm
		/// on the UI thread.
		/// </summary>
		public void updateZeroingPosValue() {
			try {
				double tmpZeroX, tmpZeroY;
				device.getZeroPos(out tmpZeroX, out tmpZeroY, ChannelIndex);
				zeroXPosValue = tmpZeroX;
				zeroYPosValue = tmpZeroY;

				double displayedXVal = zeroXPosValue / 1000.0;
				double yDisplayedVal = zeroYPosValue / 1000.0;

				string getMM = "F3";
				// Precision drops only when both axes exceed the threshold: (150, 20) mm is not
				// above 99 on both axes but is above 9 on both, so it uses F2.
				if (displayedXVal > 99 && yDisplayedVal > 99) { getMM = "F1"; } else if (displayedXVal > 9 && yDisplayedVal > 9) { getMM = "F2"; }
				string valueToSetAsString = string.Format("({0} : {1}) mm", Math.Round(displayedXVal, 3).ToString(getMM, LocalizeDictionary.Instance.Culture), Math.Round(yDisplayedVal, 3).ToString(getMM, LocalizeDictionary.Instance.Culture));

				Common.FireActionOnUI(() => { ZeroPosAdjust = valueToSetAsString; }, DispatcherPriority.Normal);
			} catch (Exception e) {
				// On failure the text is cleared and the SCPI error query is sent, with its reply
				// read into a 255-character buffer.
				logger.SaveOnLogfile(e.ToString());
				Common.FireActionOnUI(() => ZeroPosAdjust = "", DispatcherPriority.Normal);

				var sb = new StringBuilder(255);
				uint ret = 0;
				device.writeRaw("SYST:ERR?\n");
				device.readRaw(sb, 255, out ret);
			}
		}

		/// <summary>
		/// Disables the control, then queues the adjustment. The queued action blocks the queue for
		/// roughly 2.2 s plus up to 5 s of polling and 0.25 s more. It is skipped with a status-bar
		/// message while the measurement is infinite.
		/// </summary>
		public virtual void StartZeroPosAdjust() {
			ZeroPosAdjustNotRunning = false;
			PowerMeter.actionQueue.Enqueue(() => {
				string id = String.IsNullOrEmpty(PowerMeter.CustomName) ? this.SerialNumber : PowerMeter.CustomName;
				logger.SaveOnLogfile(id + " starting zero position adjustment.");
				if (!Double.IsInfinity(this.MeasurementValue)) {
					try {
						double prevZeroX, prevZeroY;
						device.getZeroPos(out prevZeroX, out prevZeroY, ChannelIndex);
						device.startZeroPos(ChannelIndex);

						Thread.Sleep(2200);
						short currAdjustmentState = 1;
						bool hasFinished = false;
						// A dark adjust state of 0 means the adjustment has finished; the state is
						// polled up to five times, 1 s apart.
						for (int pos = 0; pos < 5; pos++) {
							device.getDarkAdjustState(out currAdjustmentState, ChannelIndex);
							if (currAdjustmentState == 0) {
								hasFinished = true;
								break;
							}

							Thread.Sleep(1000);
						}


						double newZeroX, newZeroY;
						device.getZeroPos(out newZeroX, out newZeroY, ChannelIndex);
						Thread.Sleep(250);
						device.getDarkAdjustState(out currAdjustmentState, ChannelIndex);
						if (currAdjustmentState == 0) { hasFinished = true; }

						// Failure is declared only when the adjustment is unfinished and both zero
						// coordinates are unchanged. The adjustment is then cancelled, and the
						// thrown exception reaches the catch, which shows a warning.
						if (!hasFinished && newZeroX == prevZeroX && newZeroY == prevZeroY) {
							device.cancelZeroPos(ChannelIndex);
							throw new ExternalException();
						} else {
							updateZeroingPosValue();
						}
					} catch (Exception) {
						logger.SaveOnLogfile("Exception start zero position adjust");
						logger.DisplayOnMessageBox("ZeroAdjustFail1", false, Category.Warn);
					}
				} else {
					logger.DisplayOnStatusBar("ZeroAdjustFail2", Category.Info, id);
				}

				// Runs after the success path, the caught failure and the skipped case,
				// re-enabling the control.
				Common.FireActionOnUI(() => ZeroPosAdjustNotRunning = true, DispatcherPriority.Background);
			});
		}



		/// <summary>
		/// Writes a (0, 0) zero, waits 100 ms and re-reads the display text;
		/// ZeroPosAdjustNotRunning is not touched.
		/// </summary>
		public virtual void ResetZeroPosAdjust() {
			PowerMeter.actionQueue.Enqueue(() => {
				string id = String.IsNullOrEmpty(PowerMeter.CustomName) ? this.SerialNumber : PowerMeter.CustomName;
				logger.SaveOnLogfile(id + " reset zero position adjustment.");
				try {
					device.setZeroPos(0, 0, ChannelIndex);
					Thread.Sleep(100);
					updateZeroingPosValue();
				} catch (Exception) {
					logger.SaveOnLogfile("Exception reset zero adjust");
					logger.DisplayOnMessageBox("ZeroAdjustFail1", false, Category.Warn);
				}
			});
		}
	}
}
