/*
 * Polls one four-quadrant channel of a PM5020-type meter whose device reports beam position
 * directly. Each cycle reads the base voltage and the X/Y positions, averages them over a sliding
 * window, and publishes the values and the optional analog outputs. X and Y analog-output slopes
 * and one output voltage range are exposed as settings. Setters queue device writes on the meter's
 * action queue, then call updateSettings to read the values back, with slope labels applied on the
 * UI thread. Channel index 1 uses outputs 3/4, index 2 uses 7/8, and any other index uses output 2
 * for slopes.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Threading;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.TLPMX_32.Interop;

namespace Powermeter
{
  public class FourQPM5020 : FourQPM102
  {
    /// <summary>
    /// ySlope backs YSlope, the slope of the Y-position analog output. xMaxOutput holds the
    /// MaxOutputSource entry that matches the device's current range code.
    /// </summary>
    private BindKeyDouble ySlope;
    private KeyDouble xMaxOutput;

    /// <summary>
    /// Set to null in the constructor. Position outputs in this class go to AnalogVoltageValue2 and
    /// AnalogVoltageValue3.
    /// </summary>
    public override LimitedDoubleData AnalogVoltageValue { get; set; }

    /// <summary>
    /// Getter and setter only touch the inherited field. The device slope changes only through
    /// SetXAnalogResponsivity.
    /// </summary>
    [Settings(Binding = "AnalogResponsivity", ControlType = "AnalogRespControl", MethodToCall = "SetXAnalogResponsivity", Name = "XOUT", Unit = "", Node = "Device", Source = "AnalogResponsivities", TitleKey = "EditAnalogResponsivity", UnitsSource = "AnalogResponsivityUnits", Index = 30)]
    public override BindKeyDouble AnalogResponsivity
    {
      get => this.analogResponsivity;
      set => this.analogResponsivity = value;
    }

    /// <summary>
    /// Shares the AnalogResponsivities list with AnalogResponsivity, so a slope read back for
    /// either axis is offered for both.
    /// </summary>
    [Settings(Binding = "YSlope", ControlType = "AnalogRespControl", MethodToCall = "SetYAnalogResponsivity", Name = "YOUT", Unit = "", Node = "Device", Source = "AnalogResponsivities", TitleKey = "EditAnalogResponsivity", UnitsSource = "AnalogResponsivityUnits", Index = 31)]
    public BindKeyDouble YSlope
    {
      get => this.ySlope;
      set => this.ySlope = value;
    }

    /// <summary>
    /// One setting covers both outputs, because SetXMaxOutput writes the chosen code to both X and
    /// Y.
    /// </summary>
    [Settings(Binding = "XMaxOutput", ControlType = "ComboBox", MethodToCall = "SetXMaxOutput", Name = "XYMaxOutput", Unit = "", Node = "Device", Source = "MaxOutputSource", DisplayPath = "Key", Index = 32)]
    public KeyDouble XMaxOutput
    {
      get => this.xMaxOutput;
      set => this.xMaxOutput = value;
    }

    public ObservableCollection<KeyDouble> MaxOutputSource { get; set; }

    public FourQPM5020(PMDevice powerMeter, TLPMX device, ushort chIndex, IMessenger logger) : base(powerMeter, device, chIndex, logger)
    {
      this.AnalogVoltageValue = null;
      // Each Value is the range code written to and read back from the device. The Key is only the
      // label.
      this.MaxOutputSource = new ObservableCollection<KeyDouble>();
      this.MaxOutputSource.Add(new KeyDouble()
      {
        Key = "+10 V",
        Value = 0.0
      });
      this.MaxOutputSource.Add(new KeyDouble()
      {
        Key = "+4 V",
        Value = 1.0
      });
      this.MaxOutputSource.Add(new KeyDouble()
      {
        Key = "±5 V",
        Value = 4.0
      });
      this.MaxOutputSource.Add(new KeyDouble()
      {
        Key = "±2 V",
        Value = 5.0
      });
      // Preset slopes are stored in V/µm, for example 0.1 labelled 100.0 mV/µm.
      this.AnalogResponsivities.Clear();
      this.AnalogResponsivities.Add(new BindKeyDouble("1.0 mV/µm", 0.001));
      this.AnalogResponsivities.Add(new BindKeyDouble("10.0 mV/µm", 0.01));
      this.AnalogResponsivities.Add(new BindKeyDouble("100.0 mV/µm", 0.1));
      this.AnalogResponsivityUnits.Clear();
      this.AnalogResponsivityUnits.Add(new Tuple<string, double>("mV/µm", 1E-3));
    }

    public override void UpdateMeasurementValues()
    {
      // In auto-range the range refresh runs at most every 250 ms. It also runs whenever no
      // compute ranges are loaded yet.
      if ((this.autoRange && this.watchAutoRange.Elapsed.TotalMilliseconds >= 250.0) || this.MeasurementValueRangesForCompute.Count == 0)
      {
        this.UpdateConfiguredRangeValue();
        this.watchAutoRange.Restart();
      }
      double lastSeenMeasurementValue = this.getLastSeenMeasurementValue();
      double millipositionx = 0.0;
      double millipositiony = 0.0;
      // Device positions are divided by 1000 before use. With no device both positions stay 0.
      this.device?.meas4QPositions(out millipositionx, out millipositiony, this.ChannelIndex);
      double num1 = millipositionx / 1000.0;
      double num2 = millipositiony / 1000.0;
      // A NaN or infinite base reading invalidates both positions for this poll. The position
      // averages stay NaN until that entry leaves the window.
      if (double.IsNaN(lastSeenMeasurementValue) || double.IsInfinity(lastSeenMeasurementValue))
      {
        num1 = num2 = double.NaN;
      }
      // Overrange requires exceeding both the voltage upper bound and
      // MathRanges.MaxPossibleMeasuredValue.
      if (lastSeenMeasurementValue > VoltageMeasurementValue.UpperBound && lastSeenMeasurementValue > MathRanges.MaxPossibleMeasuredValue)
        lastSeenMeasurementValue = double.PositiveInfinity;
      // Underrange is checked only on the first compute range and in any range mode. The reading
      // must be below both the lower bound and MathRanges.MinPossibleMeasuredValue.
      if (this.MeasurementValueRangesForCompute.Count > 0 && realMeasurementValueRange.Key.Equals(MeasurementValueRangesForCompute[0].Key) && (lastSeenMeasurementValue < VoltageMeasurementValue.LowerBound && lastSeenMeasurementValue < MathRanges.MinPossibleMeasuredValue))
        lastSeenMeasurementValue = double.NegativeInfinity;
      bool flag = false;
      // A NaN reading is ignored unless 1 s has passed since the last accepted value.
      if (!double.IsNaN(lastSeenMeasurementValue) || this.watchValidValue.ElapsedMilliseconds >= 1000L)
      {
        LastMeasurementValidValue = lastSeenMeasurementValue;
        flag = true;
        this.watchValidValue.Restart();
      }
      if (flag)
      {
        double validValue = LastMeasurementValidValue;
        // The zero offset is subtracted for every meter type except PM400 and PMAnalog.
        if (!(this.PowerMeter is PM400) && !(this.PowerMeter is PMAnalog))
          validValue -= this.zeroOffsetValue;
        this.HandleAveragingFeedback();
        this.averagingVoltageHelperList.Add(validValue);
        // Positions are narrowed to float and kept index-aligned with the voltage window. Both
        // lists are trimmed together from the front.
        this.averagingPositionHelperList.Add(new Tuple<float, float>((float) num1, (float) num2));
        while (this.averagingVoltageHelperList.Count > this.Averaging.Value)
        {
          this.averagingVoltageHelperList.RemoveAt(0);
          this.averagingPositionHelperList.RemoveAt(0);
        }
        if (this.averagingVoltageHelperList.Count == this.Averaging.Value)
        {
          double averaging = this.averagingVoltageHelperList.Sum() / (double) this.Averaging.Value;
          this.VoltageMeasurementValue.Value = averaging;
          this.determineAdditionalMeasurementValuesGivenLastBaseValue(averaging);
          // Sums and divides in float, then widens to double. With Averaging = 2 and X entries 0.2
          // and 0.4, the result is about 0.3.
          double num3 = this.averagingPositionHelperList.Sum<Tuple<float, float>>((Func<Tuple<float, float>, float>) (item => item.Item1)) / (float) this.Averaging.Value;
          double num4 = this.averagingPositionHelperList.Sum<Tuple<float, float>>((Func<Tuple<float, float>, float>) (item => item.Item2)) / (float) this.Averaging.Value;
          this.PosXMeasurementValue.Value = num3;
          this.PosYMeasurementValue.Value = num4;
          // Output = position × slope × 1000, clamped to the output bounds. For example, 0.3 ×
          // 0.01 × 1000 = 3.
          if (this.PowerMeter is PMAnalog && this.device.IsUsingTLPMDriver() && (this.AnalogResponsivity != null && this.YSlope != null))
          {
            double num5 = num3 * this.AnalogResponsivity.Value * 1000.0;
            double num6 = num4 * this.YSlope.Value * 1000.0;
            if (num5 > this.AnalogVoltageValue2.UpperBound)
              num5 = this.AnalogVoltageValue2.UpperBound;
            if (num5 < this.AnalogVoltageValue2.LowerBound)
              num5 = this.AnalogVoltageValue2.LowerBound;
            this.AnalogVoltageValue2.Value = num5;
            if (num6 > this.AnalogVoltageValue3.UpperBound)
              num6 = this.AnalogVoltageValue3.UpperBound;
            if (num6 < this.AnalogVoltageValue3.LowerBound)
              num6 = this.AnalogVoltageValue3.LowerBound;
            this.AnalogVoltageValue3.Value = num6;
          }
          this.determineNewMeasurementValueType();
          // Passes the averaged positions, so the helper list receives only full-window values.
          this.AddDataToHelperList(this.MeasurementValue, num3, num4);
        }
        // Runs on every accepted reading of a selected meter, even before the window is full.
        if (this.PowerMeter.Selected)
          this.UpdateOverallMaxMin();
      }
      // Head temperature is read on every call, whether or not the reading was accepted.
      this.UpdateHeadTemperature();
      if (this.PowerMeter.ConnectedSensors != 1)
        return;
      this.RestartMeasurement("Voltage");
    }

    public override bool updateSettings(bool sendSettingsToGUI = true)
    {
      // Reports true if the base settings or the output range changed. The Y slope readback's
      // result is ignored.
      bool updateSettings = base.updateSettings(sendSettingsToGUI);
      bool flag = this.updateXMaxOutput(sendSettingsToGUI);
      this.updateAnalogRespPosY();
      return updateSettings | flag;
    }

    public override bool updateAnalogResp()
    {
      // Reads the X slope (output 3, 7 or 2) and applies the label on the UI thread. The method
      // always returns false.
      if (this.device.IsUsingTLPMDriver())
      {
        ushort Chn = 2;
        if (this.ChannelIndex == (ushort) 1)
          Chn = (ushort) 3;
        else if (this.ChannelIndex == (ushort) 2)
          Chn = (ushort) 7;
        double slope;
        this.device.getAnalogOutputSlope((short) 0, out slope, Chn);
        double VoltageFrom;
        double VoltageTo;
        this.device.getAnalogOutputVoltageRange(out VoltageFrom, out VoltageTo, Chn);
        Common.FireActionOnUI((Action) (() =>
        {
          this.AnalogResponsivity = this.GetAnalogRespStringFromValue(slope);
          foreach (BindKeyDouble analogResponsivity in this.AnalogResponsivities)
          {
            // Leaves only the lambda, skipping the add when a slope within 1e-7 is already listed.
            if (Math.Abs(analogResponsivity.Value - slope) < 1E-07)
              return;
          }
          this.AnalogResponsivities.Add(new BindKeyDouble(this.AnalogResponsivity.Key, this.AnalogResponsivity.Value));
        }), DispatcherPriority.Normal);
      }
      return false;
    }

    public bool updateAnalogRespPosY()
    {
      // Reads the Y slope from output 4, 8 or 2. The method always returns false.
      if (this.device.IsUsingTLPMDriver())
      {
        ushort Chn = 2;
        if (this.ChannelIndex == (ushort) 1)
          Chn = (ushort) 4;
        else if (this.ChannelIndex == (ushort) 2)
          Chn = (ushort) 8;
        double slope;
        this.device.getAnalogOutputSlope((short) 0, out slope, Chn);
        double VoltageFrom;
        double VoltageTo;
        this.device.getAnalogOutputVoltageRange(out VoltageFrom, out VoltageTo, Chn);
        Common.FireActionOnUI((Action) (() =>
        {
          this.YSlope = this.GetAnalogRespStringFromValue(slope);
          foreach (BindKeyDouble analogResponsivity in this.AnalogResponsivities)
          {
            if (Math.Abs(analogResponsivity.Value - slope) < 1E-07)
              return;
          }
          this.AnalogResponsivities.Add(new BindKeyDouble(this.YSlope.Key, this.YSlope.Value));
        }), DispatcherPriority.Normal);
      }
      return false;
    }

    public void SetXAnalogResponsivity(double responsivity, string respAsString)
    {
      // Does nothing unless the TLPM driver is in use. The GUI value changes at once; the device
      // write and the updateSettings readback run later from the action queue.
      if (!this.device.IsUsingTLPMDriver())
        return;
      this.AnalogResponsivity = new BindKeyDouble(respAsString, responsivity);
      this.PowerMeter.actionQueue.Enqueue((Action) (() =>
      {
        ushort Chn = 2;
        if (this.ChannelIndex == (ushort) 1)
          Chn = (ushort) 3;
        else if (this.ChannelIndex == (ushort) 2)
          Chn = (ushort) 7;
        this.device.setAnalogOutputSlope(responsivity, Chn);
        this.updateSettings(true);
      }));
    }

    public void SetYAnalogResponsivity(double responsivity, string respAsString)
    {
      // Y counterpart, writing output 4, 8 or 2.
      if (!this.device.IsUsingTLPMDriver())
        return;
      this.YSlope = new BindKeyDouble(respAsString, responsivity);
      this.PowerMeter.actionQueue.Enqueue((Action) (() =>
      {
        ushort Chn = 2;
        if (this.ChannelIndex == (ushort) 1)
          Chn = (ushort) 4;
        else if (this.ChannelIndex == (ushort) 2)
          Chn = (ushort) 8;
        this.device.setAnalogOutputSlope(responsivity, Chn);
        this.updateSettings(true);
      }));
    }

    public void SetXMaxOutput(KeyDouble keyRange)
    {
      // The same code goes to both outputs, for example "SOUR7:VOLT:RANG 5" and "SOUR8:VOLT:RANG
      // 5" on channel 2.
      double range = keyRange.Value;
      this.PowerMeter.actionQueue.Enqueue((Action) (() =>
      {
        string Chn = "";
        if (this.ChannelIndex == (ushort) 1)
          Chn = "3";
        else if (this.ChannelIndex == (ushort) 2)
          Chn = "7";
        string Chn1 = "";
        if (this.ChannelIndex == (ushort) 1)
          Chn1 = "4";
        else if (this.ChannelIndex == (ushort) 2)
          Chn1 = "8";
        this.device.writeRaw("SOUR" + Chn + ":VOLT:RANG " + range.ToString());
        this.device.writeRaw("SOUR" + Chn1 + ":VOLT:RANG " + range.ToString());
        this.updateSettings(true);
      }));
    }

    public bool updateXMaxOutput(bool sendSettingsToGUI = true)
    {
      // Queries only the X output. The reply must parse as an integer, though surrounding
      // whitespace is accepted.
      bool flag = false;
      string Chn = "";
      if (this.ChannelIndex == (ushort) 1)
        Chn = "3";
      else if (this.ChannelIndex == (ushort) 2)
        Chn = "7";
      this.device.writeRaw("SOUR" + Chn + ":VOLT:RANG?");
      StringBuilder result = new StringBuilder(252);
      uint viReaded;
      this.device.readRaw(result, 252U, out viReaded);
      int range = int.Parse(result.ToString());
      // Returns false when unchanged. Otherwise it returns true; XMaxOutput is updated only when
      // sendSettingsToGUI is true and an entry matches.
      if (this.XMaxOutput != null && (double) this.XMaxOutput.Value == (double) range)
        return flag;
      flag = true;
      if (sendSettingsToGUI)
      {
        foreach (KeyDouble keyDouble in (Collection<KeyDouble>) this.MaxOutputSource)
        {
          if ((double) keyDouble.Value == (double) range)
          {
            this.XMaxOutput = keyDouble;
            break;
          }
        }
      }
      return flag;
    }

    private BindKeyDouble GetAnalogRespStringFromValue(double localAnalogResp)
    {
      // Formats the slope as mV/µm with three decimals, for example 0.001 gives "1.000 mV/µm".
      return new BindKeyDouble((localAnalogResp * 1000.0).ToString("F3") + " mV/µm", localAnalogResp);
    }
  }
}
