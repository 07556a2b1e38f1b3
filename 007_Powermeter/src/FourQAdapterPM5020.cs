/*
 * Polls one four-quadrant channel of a PM5020-type meter. Each cycle reads the base voltage and
 * the four quadrant voltages, averages them over a sliding window, and derives a normalized X/Y
 * beam position from the averaged quadrant sums. The class also exposes X and Y analog-output
 * slopes and one output voltage range as settings. Setters queue device writes on the meter's
 * action queue, then call updateSettings, which reads the values back. Slope readbacks are applied
 * on the UI thread. Channel index 1 uses outputs 3/4, index 2 uses 7/8, and any other index uses
 * output 2 for slopes.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.TLPMX_32.Interop;

namespace Powermeter
{
  public class FourQAdapterPM5020 : FourQAdapterPM102
  {
    /// <summary>
    /// ySlope backs YSlope, the slope of the Y-position analog output. xMaxOutput holds the
    /// MaxOutputSource entry that matches the device's current range code.
    /// </summary>
    private BindKeyDouble ySlope;
    private KeyDouble xMaxOutput;

    /// <summary>
    /// Set to null in the constructor. Position outputs in this class go to AnalogVoltageValue2 and
    /// AnalogVoltageValue3 instead.
    /// </summary>
    public override LimitedDoubleData AnalogVoltageValue { get; set; }

    /// <summary>
    /// Reading or assigning the property only touches the inherited analogResponsivity field. The
    /// device slope changes only through SetXAnalogResponsivity, and updateAnalogResp overwrites
    /// the field after a readback.
    /// </summary>
    [Settings(Binding = "AnalogResponsivity", ControlType = "AnalogRespControl", MethodToCall = "SetXAnalogResponsivity", Name = "XOUT", Unit = "", Node = "Device", Source = "AnalogResponsivities", TitleKey = "EditAnalogResponsivity", UnitsSource = "AnalogResponsivityUnits", Index = 30)]
    public override BindKeyDouble AnalogResponsivity
    {
      get => this.analogResponsivity;
      set => this.analogResponsivity = value;
    }

    /// <summary>
    /// Y counterpart of AnalogResponsivity. It draws its choices from the same AnalogResponsivities
    /// list, so an unknown slope read back for either axis appears for both.
    /// </summary>
    [Settings(Binding = "YSlope", ControlType = "AnalogRespControl", MethodToCall = "SetYAnalogResponsivity", Name = "YOUT", Unit = "", Node = "Device", Source = "AnalogResponsivities", TitleKey = "EditAnalogResponsivity", UnitsSource = "AnalogResponsivityUnits", Index = 31)]
    public BindKeyDouble YSlope
    {
      get => this.ySlope;
      set => this.ySlope = value;
    }

    /// <summary>
    /// updateXMaxOutput assigns this by comparing the integer reply from the device with each
    /// entry's Value. The getter can return null until the first successful match.
    /// </summary>
    [Settings(Binding = "XMaxOutput", ControlType = "ComboBox", MethodToCall = "SetXMaxOutput", Name = "XMaxOutput", Unit = "", Node = "Device", Source = "MaxOutputSource", DisplayPath = "Key", Index = 32)]
    public KeyDouble XMaxOutput
    {
      get => this.xMaxOutput;
      set => this.xMaxOutput = value;
    }

    public ObservableCollection<KeyDouble> MaxOutputSource { get; set; }

    public FourQAdapterPM5020(PMDevice powerMeter, TLPMX device, ushort chIndex, IMessenger logger) : base(powerMeter, device, chIndex, logger)
    {
      this.AnalogVoltageValue = null;
      // Each Value is the code written in the SOUR…:VOLT:RANG command and compared against the
      // query reply. The Key is only the display label.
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
      // Preset slopes are stored in V/µm, for example 0.001 labelled 1.0 mV/µm. The single unit
      // entry's 1E-3 factor relates the displayed mV/µm number to that stored value.
      this.AnalogResponsivities.Clear();
      this.AnalogResponsivities.Add(new BindKeyDouble("1.0 mV/µm", 0.001));
      this.AnalogResponsivities.Add(new BindKeyDouble("10.0 mV/µm", 0.01));
      this.AnalogResponsivities.Add(new BindKeyDouble("100.0 mV/µm", 0.1));
      this.AnalogResponsivityUnits.Clear();
      this.AnalogResponsivityUnits.Add(new Tuple<string, double>("mV/µm", 1E-3));
    }

    public override void UpdateMeasurementValues()
    {
      // Adds a 30 ms pause to every poll on serial-connected meters.
      if (this.PowerMeter.IsSerialDevice)
        Thread.Sleep(30);
      // In auto-range the range refresh runs at most every 250 ms. It also runs whenever no
      // compute ranges are loaded, so the first cycle always fills them.
      if ((this.autoRange && this.watchAutoRange.Elapsed.TotalMilliseconds >= 250.0) || this.MeasurementValueRangesForCompute.Count == 0)
      {
        this.UpdateConfiguredRangeValue();
        this.watchAutoRange.Restart();
      }
      // With no device, the null-conditional call is skipped and all four quadrant voltages stay
      // 0.
      double lastSeenMeasurementValue = this.getLastSeenMeasurementValue();
      double voltage1 = 0.0;
      double voltage2 = 0.0;
      double voltage3 = 0.0;
      double voltage4 = 0.0;
      this.device?.meas4QVoltages(out voltage1, out voltage2, out voltage3, out voltage4, this.ChannelIndex);
      // Readings above the upper bound become +Infinity, which marks overrange.
      if (lastSeenMeasurementValue > VoltageMeasurementValue.UpperBound)
        lastSeenMeasurementValue = double.PositiveInfinity;
      // Only in manual range on the first compute range: readings below −1% of the device voltage
      // range become −Infinity. For example, a range of 10 gives a threshold of −0.1.
      if (!this.AutoRange && this.MeasurementValueRangesForCompute.Count > 0 && realMeasurementValueRange.Key.Equals(MeasurementValueRangesForCompute[0].Key))
      {
        double Range;
        this.device.getVoltageRange((short) 1, out Range, this.ChannelIndex);
        if (lastSeenMeasurementValue < Range / 100.0 * -1.0)
          lastSeenMeasurementValue = double.NegativeInfinity;
      }
      bool flag = false;
      // A NaN reading is ignored unless at least 1 s has passed since the last accepted value.
      // After that the NaN is accepted and flows into the averages.
      if (!double.IsNaN(lastSeenMeasurementValue) || this.watchValidValue.ElapsedMilliseconds >= 1000L)
      {
        this.LastMeasurementValidValue = lastSeenMeasurementValue;
        flag = true;
        this.watchValidValue.Restart();
      }
      if (flag)
      {
        // A disconnected meter stops here, after LastMeasurementValidValue is stored but before
        // anything is averaged.
        if (!this.PowerMeter.IsConnected())
          return;
        double validValue = this.LastMeasurementValidValue;
        // The zero offset is subtracted for every meter type except PM400 and PMAnalog.
        if (!(this.PowerMeter is PM400) && !(this.PowerMeter is PMAnalog))
          validValue -= this.zeroOffsetValue;
        this.HandleAveragingFeedback();
        // Both windows gain one entry per accepted reading and are trimmed together from the
        // front, so index i in each list belongs to the same poll.
        this.averagingVoltageHelperList.Add(validValue);
        this.averaging4QVoltagesHelperList.Add(new Tuple<double, double, double, double>(voltage1, voltage2, voltage3, voltage4));
        while (this.averagingVoltageHelperList.Count > this.Averaging.Value)
        {
          this.averagingVoltageHelperList.RemoveAt(0);
          this.averaging4QVoltagesHelperList.RemoveAt(0);
        }
        // Nothing is published until the window is full. With Averaging = 10, the first nine
        // accepted polls update only the lists.
        if (this.averagingVoltageHelperList.Count == this.Averaging.Value)
        {
          double averaging = this.averagingVoltageHelperList.Sum() / (double) this.Averaging.Value;
          this.VoltageMeasurementValue.Value = averaging;
          this.determineAdditionalMeasurementValuesGivenLastBaseValue(averaging);
          double sum1 = this.averaging4QVoltagesHelperList.Sum<Tuple<double, double, double, double>>((Func<Tuple<double, double, double, double>, double>) (item => item.Item1)) / ((double) this.Averaging.Value);
          double sum2 = this.averaging4QVoltagesHelperList.Sum<Tuple<double, double, double, double>>((Func<Tuple<double, double, double, double>, double>) (item => item.Item2)) / ((double) this.Averaging.Value);
          double sum3 = this.averaging4QVoltagesHelperList.Sum<Tuple<double, double, double, double>>((Func<Tuple<double, double, double, double>, double>) (item => item.Item3)) / ((double) this.Averaging.Value);
          double sum4 = this.averaging4QVoltagesHelperList.Sum<Tuple<double, double, double, double>>((Func<Tuple<double, double, double, double>, double>) (item => item.Item4)) / ((double) this.Averaging.Value);
          // Averaged quadrant voltages are published scaled by 1000.
          this.QOneVoltageValue.Value = sum1 * 1000.0;
          this.QTwoVoltageValue.Value = sum2 * 1000.0;
          this.QThreeVoltageValue.Value = sum3 * 1000.0;
          this.QFourVoltageValue.Value = sum4 * 1000.0;
          // X = ((Q1+Q3)−(Q2+Q4))/sum and Y = ((Q1+Q2)−(Q3+Q4))/sum. With Q1=Q3=0.3 and Q2=Q4=0.1,
          // the sum is 0.8, X = 0.4/0.8 = 0.5 and Y = 0. A zero sum yields NaN or ±Infinity under
          // IEEE division.
          double num = sum1 + sum2 + sum3 + sum4;
          this.PosXMeasurementValue.Value = (sum1 + sum3 - (sum2 + sum4)) / num;
          this.PosYMeasurementValue.Value = (sum1 + sum2 - (sum3 + sum4)) / num;
          // Drives the analog outputs only on a PMAnalog meter using the TLPM driver with all four
          // objects present. Output = position × slope, clamped to the bounds; for example X = 0.5
          // with slope 0.01 gives 0.005.
          if (this.PowerMeter is PMAnalog && this.device.IsUsingTLPMDriver() && (this.AnalogVoltageValue2 != null && this.AnalogResponsivity != null && (this.AnalogVoltageValue3 != null && this.YSlope != null)))
          {
            double num2 = this.PosXMeasurementValue.Value * this.AnalogResponsivity.Value;
            double num3 = this.PosYMeasurementValue.Value * this.YSlope.Value;
            if (num2 > this.AnalogVoltageValue2.UpperBound)
              num2 = this.AnalogVoltageValue2.UpperBound;
            if (num2 < this.AnalogVoltageValue2.LowerBound)
              num2 = this.AnalogVoltageValue2.LowerBound;
            this.AnalogVoltageValue2.Value = num2;
            if (num3 > this.AnalogVoltageValue3.UpperBound)
              num3 = this.AnalogVoltageValue3.UpperBound;
            if (num3 < this.AnalogVoltageValue3.LowerBound)
              num3 = this.AnalogVoltageValue3.LowerBound;
            this.AnalogVoltageValue3.Value = num3;
          }
          this.determineNewMeasurementValueType();
          this.AddDataToHelperList(this.MeasurementValue, this.PosXMeasurementValue.Value, this.PosYMeasurementValue.Value);
        }
        // Runs on every accepted reading of a selected meter, even while the averaging window is
        // still filling.
        if (this.PowerMeter.Selected)
          this.UpdateOverallMaxMin();
      }
      // RestartMeasurement is reached only when exactly one sensor is connected. The disconnected
      // early return above skips it.
      if (this.PowerMeter.ConnectedSensors != 1)
        return;
      this.RestartMeasurement("Voltage");
    }

    public override bool updateSettings(bool sendSettingsToGUI = true)
    {
      // Base settings are read first, then the output range, then the Y slope. The result of
      // updateAnalogRespPosY is not returned; the method reports true if either of the first two
      // reported a change.
      bool updateSettings = base.updateSettings(sendSettingsToGUI);
      bool flag = this.updateXMaxOutput(sendSettingsToGUI);
      this.updateAnalogRespPosY();
      return updateSettings | flag;
    }

    public override bool updateAnalogResp()
    {
      // Reads the X output slope (output 3, 7 or 2) from the device. The new label is applied
      // later on the UI thread. The method always returns false.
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
            // This return leaves only the UI lambda, so a slope already in the list within 1e-7 is
            // not added twice. The property itself is still replaced with the formatted label.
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
      // Y counterpart of updateAnalogResp, reading output 4, 8 or 2 into YSlope. The method always
      // returns false.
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
      // Does nothing unless the TLPM driver is in use. The property changes at once for the GUI.
      // The device write runs later from the action queue, and the updateSettings that follows
      // replaces the label with the one built from the readback.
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
      // Y counterpart of SetXAnalogResponsivity, writing to output 4, 8 or 2.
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
      // Writes the same range code to both the X and Y outputs, for example "SOUR3:VOLT:RANG 4"
      // and "SOUR4:VOLT:RANG 4" on channel 1. Whole-number doubles format without decimals. For
      // other channel indices both channel strings are empty.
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
      // Queries only the X output's range. int.Parse accepts surrounding whitespace such as a
      // trailing newline, but the reply must otherwise be an integer.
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
      // Returns false when the range is unchanged. A change returns true even when
      // sendSettingsToGUI is false or no entry matches; in those cases XMaxOutput keeps its old
      // value, so the next call reports a change again.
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
      // Label has three decimals in mV/µm, for example 0.01 gives "10.000 mV/µm". This differs
      // from the preset key "10.0 mV/µm", which is why duplicates are detected by value, not by
      // key.
      return new BindKeyDouble((localAnalogResp * 1000.0).ToString("F3") + " mV/µm", localAnalogResp);
    }
  }
}
