/*
 * Drives a temperature and humidity display for a TSP01 device. It subscribes to device-change and
 * color events, and while a TSP01 is selected a one-second DispatcherTimer polls the device,
 * formats readings and tracks running minimum and maximum values for the internal sensor and two
 * optional external thermistors. DeviceChangeMethod sets this going: it stops the timer, resets
 * the extremes, stores the device as Source and restarts the timer only for a non-null device.
 * Extremes are kept in Celsius and converted to Fahrenheit only when published, so a unit switch
 * leaves them intact. An optional link mode gives all temperature range properties one shared
 * span.
 */
using Prism.Events;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Contracts.Events;
using Thorlabs.PMGUI.SharedResources;
using TemperatureSensor;
using WPFLocalizeExtension.Engine;

namespace Thorlabs.PMGUI.TSPmeasurement.ViewModels
{
    public class TSPMeasurementManager : BaseMainViewManager
    {
        private readonly IMessenger logger;
        private readonly IEventAggregator eventAggregator;
        /// <summary>
        /// Created in the constructor but started only by DeviceChangeMethod when a device is
        /// present. Its ticks run on the dispatcher thread, so the property updates in
        /// DispatcherTimerTick need no marshalling.
        /// </summary>
        private readonly DispatcherTimer timer;

        #region Properties
        /// <summary>
        /// Private running extremes, always in Celsius for temperatures. They start at opposite
        /// sentinels so the first sample replaces both: with 21.5, 21.5 &gt; MinValue sets max, and
        /// 21.5 &lt; MaxValue sets min.
        /// </summary>
        private double mintemp = double.MaxValue;
        private double maxtemp = double.MinValue;
        private double minhum = double.MaxValue;
        private double maxhum = double.MinValue;

        /// <summary>
        /// Extremes for external thermistor 1. They are reset to the sentinels whenever that
        /// thermistor is absent on a tick.
        /// </summary>
        private double mintempCH1 = double.MaxValue;
        private double maxtempCH1 = double.MinValue;

        private double mintempCH2 = double.MaxValue;
        private double maxtempCH2 = double.MinValue;


        private string temperature;
        /// <summary>
        /// Formatted reading for display, with the number of decimals taken from the device
        /// resolution. "--" is shown when no device is selected.
        /// </summary>
        public string Temperature
        {
            get => temperature;
            set
            {
                if (temperature == value)
                {
                    return;
                }

                temperature = value;
                RaisePropertyChanged();
            }
        }

        private string temperatureUnit = "";
        public string TemperatureUnit
        {
            get => temperatureUnit;
            set
            {
                if (temperatureUnit == value)
                {
                    return;
                }

                temperatureUnit = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Numeric counterpart of Temperature, in the device's current unit, for bindings that need
        /// a number instead of text.
        /// </summary>
        private double temperatureVal;
        public double TemperatureVal
        {
            get => temperatureVal;
            set
            {
                if (temperatureVal == value)
                {
                    return;
                }

                temperatureVal = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Published extremes in the current display unit. The tick converts them from the Celsius
        /// fields on every poll.
        /// </summary>
        private double minTemperature;
        public double MinTemperature
        {
            get => minTemperature;
            set
            {
                if (minTemperature == value)
                {
                    return;
                }

                minTemperature = value;
                RaisePropertyChanged();
            }
        }

        private double maxTemperature;
        public double MaxTemperature
        {
            get => maxTemperature;
            set
            {
                if (maxTemperature == value)
                {
                    return;
                }

                maxTemperature = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Range actually exposed for the internal sensor. In link mode it is the shared span over
        /// all sensors; otherwise it copies MinTemperature and MaxTemperature.
        /// </summary>
        private double minT;
        public double MinT
        {
            get => minT;
            set
            {
                if (minT == value)
                {
                    return;
                }

                minT = value;
                RaisePropertyChanged();
            }
        }

        private double maxT;
        public double MaxT
        {
            get => maxT;
            set
            {
                if (maxT == value)
                {
                    return;
                }

                maxT = value;
                RaisePropertyChanged();
            }
        }

        private string temperatureCH1;
        public string TemperatureCH1
        {
            get => temperatureCH1;
            set
            {
                if (temperatureCH1 == value)
                {
                    return;
                }

                temperatureCH1 = value;
                RaisePropertyChanged();
            }
        }

        private double actualCH1;
        public double ActualCH1
        {
            get => actualCH1;
            set
            {
                if (actualCH1 == value)
                {
                    return;
                }

                actualCH1 = value;
                RaisePropertyChanged();
            }
        }

        private double minTemperatureCH1;
        public double MinTemperatureCH1
        {
            get => minTemperatureCH1;
            set
            {
                if (minTemperatureCH1 == value)
                {
                    return;
                }

                minTemperatureCH1 = value;
                RaisePropertyChanged();
            }
        }

        private double maxTemperatureCH1;
        public double MaxTemperatureCH1
        {
            get => maxTemperatureCH1;
            set
            {
                if (maxTemperatureCH1 == value)
                {
                    return;
                }

                maxTemperatureCH1 = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Range exposed for thermistor 1. It is written only while that thermistor is present, so
        /// it keeps its last value after a disconnect.
        /// </summary>
        private double minCH1;
        public double MinCH1
        {
            get => minCH1;
            set
            {
                if (minCH1 == value)
                {
                    return;
                }

                minCH1 = value;
                RaisePropertyChanged();
            }
        }

        private double maxCH1;
        public double MaxCH1
        {
            get => maxCH1;
            set
            {
                if (maxCH1 == value)
                {
                    return;
                }

                maxCH1 = value;
                RaisePropertyChanged();
            }
        }

        private string temperatureCH2;
        public string TemperatureCH2
        {
            get => temperatureCH2;
            set
            {
                if (temperatureCH2 == value)
                {
                    return;
                }

                temperatureCH2 = value;
                RaisePropertyChanged();
            }
        }

        private double actualCH2;
        public double ActualCH2
        {
            get => actualCH2;
            set
            {
                if (actualCH2 == value)
                {
                    return;
                }

                actualCH2 = value;
                RaisePropertyChanged();
            }
        }

        private double minTemperatureCH2;
        public double MinTemperatureCH2
        {
            get => minTemperatureCH2;
            set
            {
                if (minTemperatureCH2 == value)
                {
                    return;
                }

                minTemperatureCH2 = value;
                RaisePropertyChanged();
            }
        }

        private double maxTemperatureCH2;
        public double MaxTemperatureCH2
        {
            get => maxTemperatureCH2;
            set
            {
                if (maxTemperatureCH2 == value)
                {
                    return;
                }

                maxTemperatureCH2 = value;
                RaisePropertyChanged();
            }
        }

        private double minCH2;
        public double MinCH2
        {
            get => minCH2;
            set
            {
                if (minCH2 == value)
                {
                    return;
                }

                minCH2 = value;
                RaisePropertyChanged();
            }
        }

        private double maxCH2;
        public double MaxCH2
        {
            get => maxCH2;
            set
            {
                if (maxCH2 == value)
                {
                    return;
                }

                maxCH2 = value;
                RaisePropertyChanged();
            }
        }

        private string humidity;
        public string Humidity
        {
            get => humidity;
            set
            {
                if (humidity == value)
                {
                    return;
                }

                humidity = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Unlike the temperature extremes, these are published only when a new extreme occurs, not
        /// on every tick.
        /// </summary>
        private double minHumidity;
        public double MinHumidity
        {
            get => minHumidity;
            set
            {
                if (minHumidity == value)
                {
                    return;
                }

                minHumidity = value;
                RaisePropertyChanged();
            }
        }

        private double maxHumidity;
        public double MaxHumidity
        {
            get => maxHumidity;
            set
            {
                if (maxHumidity == value)
                {
                    return;
                }

                maxHumidity = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Shows or hides the thermistor 1 block. The tick sets it Visible while extThermistor1 is
        /// non-null and Collapsed otherwise.
        /// </summary>
        private Visibility ch1Activ = Visibility.Collapsed;
        public Visibility CH1Activ
        {
            get => ch1Activ;
            set
            {
                if (ch1Activ == value)
                {
                    return;
                }

                ch1Activ = value;
                RaisePropertyChanged();
            }
        }

        private Visibility ch2Activ = Visibility.Collapsed;
        public Visibility CH2Activ
        {
            get => ch2Activ;
            set
            {
                if (ch2Activ == value)
                {
                    return;
                }

                ch2Activ = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Default caption until localization supplies the translated word "Temperature".
        /// </summary>
        private string titleCH1 = "Temperature TH1";
        public string TitleCH1
        {
            get => titleCH1;
            set
            {
                if (titleCH1 == value)
                {
                    return;
                }

                titleCH1 = value;
                RaisePropertyChanged();
            }
        }

        private string titleCH2 = "Temperature TH2";
        public string TitleCH2
        {
            get => titleCH2;
            set
            {
                if (titleCH2 == value)
                {
                    return;
                }

                titleCH2 = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// When true and at least one thermistor is present, the tick sets MinT/MaxT, MinCH1/MaxCH1
        /// and MinCH2/MaxCH2 to one common range.
        /// </summary>
        private bool linkTemperatures = false;
        public bool LinkTemperatures
        {
            get => linkTemperatures;

            set
            {
                if (linkTemperatures == value)
                {
                    return;
                }

                linkTemperatures = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Visible only when at least one external thermistor is connected, since linking needs
        /// more than the internal sensor.
        /// </summary>
        private Visibility linkTemperaturesActiv = Visibility.Collapsed;
        public Visibility LinkTemperaturesActiv
        {
            get => linkTemperaturesActiv;

            set
            {
                if (linkTemperaturesActiv == value)
                {
                    return;
                }

                linkTemperaturesActiv = value;
                RaisePropertyChanged();
            }
        }
        #endregion



        public TSPMeasurementManager(IEventAggregator eventAggregator, IMessenger logger) : base(eventAggregator)
        {
            this.eventAggregator = eventAggregator;
            this.logger = logger;
            // The null-conditional skips a subscription if GetEvent returns null, so the manager
            // still constructs.
            eventAggregator.GetEvent<DeviceChange>()?.Subscribe(DeviceChangeMethod);
            eventAggregator.GetEvent<DeviceCustomNameColorChanged>()?.Subscribe(DeviceCustomNameColorChangeMethod);

            timer = new DispatcherTimer();
            timer.Tick += new EventHandler(DispatcherTimerTick);
            // TimeSpan(days, hours, minutes, seconds) with seconds set to 1 gives a one-second
            // polling interval.
            timer.Interval = new TimeSpan(0, 0, 0, 1);

            CH1Activ = Visibility.Collapsed;
            // The first line goes through the property and the second sets the field directly, so
            // only CH1 raises a change notification here; both already default to Collapsed.
            ch2Activ = Visibility.Collapsed;

            // A language change rebuilds the thermistor captions through InstancePropertyChanged.
            LocalizeDictionary.Instance.PropertyChanged += InstancePropertyChanged;
        }

        /// <summary>
        /// Occurs when device on main window combobox changed
        /// </summary>
        public event EventHandler DeviceChanged;

        /// <summary>
        /// Method for changing device
        /// </summary>
        /// <param name="newSource">Selected source (device) on the main view</param>
        public void DeviceChangeMethod(object newSource)
        {
            // Any source that is not a TSP01 is treated as no device, which leads to the "--"
            // placeholder branch below.
            if (!(newSource is TSP01 || newSource == null))
            {
                newSource = null;
            }

            // Stopping first keeps a tick from reading the previous device while Source is being
            // replaced. The timer is restarted only when the new source is non-null.
            timer.Stop();

            Source = newSource;
            if (Source != null)
            {
                // reset min max values on switching device
                ResetMinMax();

                if (Source is TSP01 tsp)
                {
                    DeviceColor = new SolidColorBrush(tsp.DeviceColor);

                    // A unit string containing "C" selects Celsius; any other value falls through
                    // to Fahrenheit. The same test is repeated on every tick.
                    if (tsp.TemperatureUnit.Contains("C"))
                    {
                        // The first display uses a fixed two decimals. From the first tick on, the
                        // resolution-based digit count from DispatcherTimerTick replaces it.
                        Temperature = tsp.TemperatureC.ToString("0.00");
                        TemperatureUnit = "°C";
                    }
                    else
                    {
                        Temperature = tsp.TemperatureF.ToString("0.00");
                        TemperatureUnit = "°F";
                    }

                    Humidity = tsp.Humidity.ToString("0.00");
                }

                timer.Start();
            }
            else
            {
                // Placeholders for the no-device case. The timer stays stopped, so these remain
                // until another device is selected.
                Temperature = "--";
                Humidity = "--";
                TemperatureCH1 = "--";
                TemperatureCH2 = "--";
            }


            // Raised on both paths, so listeners learn about a switch to no device as well as to a
            // real one.
            DeviceChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Method for changing device or custom name
        /// </summary>
        /// <param name="valuesToUpdate">contains serialnumber, custom name and custom color for this device</param>
        public void DeviceCustomNameColorChangeMethod(Tuple<string, string, Color, bool> valuesToUpdate)
        {
            // Only the color is applied here; the other tuple items are not read by this method.
            if (Source != null && Source is TSP01)
            {
                // A Transparent color leaves the current device color unchanged. Any other color
                // is written to the device object and to the brush.
                if (!valuesToUpdate.Item3.Equals(Colors.Transparent))
                {
                    (Source as TSP01).DeviceColor = valuesToUpdate.Item3;
                    DeviceColor = new SolidColorBrush(valuesToUpdate.Item3);
                }
            }
        }

        /// <summary>
        /// method for resetting min and max values for measurement data
        /// </summary>
        public void ResetMinMax()
        {
            mintemp = double.MaxValue;
            maxtemp = double.MinValue;
            minhum = double.MaxValue;
            maxhum = double.MinValue;

            mintempCH1 = double.MaxValue;
            maxtempCH1 = double.MinValue;

            mintempCH2 = double.MaxValue;
            maxtempCH2 = double.MinValue;
        }

        /// <summary>
        /// Method for changing localization values on localization dictionary change
        /// </summary>
        private void InstancePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Both captions share one localized word with a fixed channel suffix. The tick also
            // rebuilds them on each poll while a thermistor is present.
            TitleCH1 = LocalizationProvider.GetLocalizedValue("Temperature") + " TH1";
            TitleCH2 = LocalizationProvider.GetLocalizedValue("Temperature") + " TH2";
        }

        /// <summary>
        /// method for timer and getting data from device
        /// </summary>
        private void DispatcherTimerTick(object sender, EventArgs e)
        {
            // Runs once per second. It samples the device, updates the Celsius extremes, then
            // publishes values in the current unit for the internal sensor, humidity and each
            // thermistor, and finally chooses linked or separate ranges.
            if (Source is TSP01 tsp)
            {
                // Three digits is the fallback. If GetResolution throws, the error is logged and
                // this value stays in use.
                int res = 3;
                try
                {
                    double actual = 900;
                    res = ResolutionConverter.GetResolution(tsp.Resolution, actual, 3);
                }
                catch (Exception ex)
                {
                    logger.SaveOnLogfile("Error on getting resolution for temperature measurement values : " + ex.ToString());
                }

                // Extremes are always tracked on the Celsius reading, so a unit switch does not
                // mix scales in the stored values.
                if (tsp.TemperatureC > maxtemp)
                {
                    maxtemp = tsp.TemperatureC;
                }
                if (tsp.TemperatureC < mintemp)
                {
                    mintemp = tsp.TemperatureC;
                }

                if (tsp.TemperatureUnit.Contains("C"))
                {
                    // With res = 2 the format is "F2": 21.456 rounds to 21.46 and prints as
                    // "21.46".
                    Temperature = Math.Round(tsp.TemperatureC, res).ToString("F" + res.ToString());

                    TemperatureUnit = "°C";
                    TemperatureVal = tsp.TemperatureC;

                    MaxTemperature = maxtemp;
                    MinTemperature = mintemp;

                }
                else
                {
                    Temperature = Math.Round(tsp.TemperatureF, res).ToString("F" + res.ToString());
                    TemperatureUnit = "°F";
                    TemperatureVal = tsp.TemperatureF;

                    // Celsius to Fahrenheit conversion at publish time: a stored 20 °C gives 20 *
                    // 9 / 5 + 32 = 68 °F.
                    MaxTemperature = maxtemp * 9.0 / 5.0 + 32;
                    MinTemperature = mintemp * 9.0 / 5.0 + 32;
                }

                Humidity = Math.Round(tsp.Humidity, res).ToString("F" + res.ToString());
                if (tsp.Humidity > maxhum)
                {
                    maxhum = tsp.Humidity;
                    MaxHumidity = maxhum;
                }
                if (tsp.Humidity < minhum)
                {
                    minhum = tsp.Humidity;
                    MinHumidity = minhum;
                }

                // External thermistor 1 follows the same pattern as the internal sensor: update
                // the Celsius extremes, then publish in the current unit and show the block.
                if (tsp.extThermistor1 != null)
                {
                    if (tsp.extThermistor1.TemperatureCelsius > maxtempCH1)
                    {
                        maxtempCH1 = tsp.extThermistor1.TemperatureCelsius;
                    }
                    if (tsp.extThermistor1.TemperatureCelsius < mintempCH1)
                    {
                        mintempCH1 = tsp.extThermistor1.TemperatureCelsius;
                    }
                    TitleCH1 = LocalizationProvider.GetLocalizedValue("Temperature") + " TH1";
                    if (tsp.TemperatureUnit.Contains("C"))
                    {
                        TemperatureCH1 = Math.Round(tsp.extThermistor1.TemperatureCelsius, res).ToString("F" + res.ToString());
                        ActualCH1 = tsp.extThermistor1.TemperatureCelsius;
                        MaxTemperatureCH1 = maxtempCH1;
                        MinTemperatureCH1 = mintempCH1;
                    }
                    else
                    {
                        TemperatureCH1 = Math.Round(tsp.extThermistor1.TemperatureFahrenheit, res).ToString("F" + res.ToString());
                        ActualCH1 = tsp.extThermistor1.TemperatureFahrenheit;
                        MaxTemperatureCH1 = maxtempCH1 * 9.0 / 5.0 + 32;
                        MinTemperatureCH1 = mintempCH1 * 9.0 / 5.0 + 32;
                    }
                    CH1Activ = Visibility.Visible;
                }
                else
                {
                    // The placeholder always says °C, whatever unit is active. Resetting the
                    // extremes means a reconnected thermistor starts a fresh range.
                    TemperatureCH1 = "-- °C";
                    CH1Activ = Visibility.Collapsed;
                    maxtempCH1 = double.MinValue;
                    mintempCH1 = double.MaxValue;
                }

                // Mirrors the thermistor 1 handling for the second external channel.
                if (tsp.extThermistor2 != null)
                {
                    if (tsp.extThermistor2.TemperatureCelsius > maxtempCH2)
                    {
                        maxtempCH2 = tsp.extThermistor2.TemperatureCelsius;
                    }
                    if (tsp.extThermistor2.TemperatureCelsius < mintempCH2)
                    {
                        mintempCH2 = tsp.extThermistor2.TemperatureCelsius;
                    }
                    TitleCH2 = LocalizationProvider.GetLocalizedValue("Temperature") + " TH2";
                    if (tsp.TemperatureUnit.Contains("C"))
                    {
                        TemperatureCH2 = Math.Round(tsp.extThermistor2.TemperatureCelsius, res).ToString("F" + res.ToString());
                        ActualCH2 = tsp.extThermistor2.TemperatureCelsius;
                        MaxTemperatureCH2 = maxtempCH2;
                        MinTemperatureCH2 = mintempCH2;
                    }
                    else
                    {
                        TemperatureCH2 = Math.Round(tsp.extThermistor2.TemperatureFahrenheit, res).ToString("F" + res.ToString());
                        ActualCH2 = tsp.extThermistor2.TemperatureFahrenheit;
                        MaxTemperatureCH2 = maxtempCH2 * 9.0 / 5.0 + 32;
                        MinTemperatureCH2 = mintempCH2 * 9.0 / 5.0 + 32;
                    }
                    CH2Activ = Visibility.Visible;
                }
                else
                {
                    TemperatureCH2 = "-- °C";
                    CH2Activ = Visibility.Collapsed;
                    maxtempCH2 = double.MinValue;
                    mintempCH2 = double.MaxValue;
                }

                LinkTemperaturesActiv = (tsp.extThermistor1 != null || tsp.extThermistor2 != null) ? Visibility.Visible : Visibility.Collapsed;

                // Linked mode takes the widest span across the internal sensor and each present
                // thermistor. For example, internal 20–25 and TH1 18–30 give MinT 18 and MaxT 30,
                // and TH1 gets the same 18–30. The backing fields compared here already hold
                // values in the current display unit.
                if (LinkTemperaturesActiv == Visibility.Visible && linkTemperatures)
                {
                    double max = double.MinValue;
                    if (maxTemperature > max)
                    {
                        max = maxTemperature;
                    }
                    if (tsp.extThermistor1 != null && maxTemperatureCH1 > max)
                    {
                        max = maxTemperatureCH1;
                    }
                    if (tsp.extThermistor2 != null && maxTemperatureCH2 > max)
                    {
                        max = maxTemperatureCH2;
                    }

                    double min = double.MaxValue;
                    if (minTemperature < min)
                    {
                        min = minTemperature;
                    }
                    if (tsp.extThermistor1 != null && minTemperatureCH1 < min)
                    {
                        min = minTemperatureCH1;
                    }
                    if (tsp.extThermistor2 != null && minTemperatureCH2 < min)
                    {
                        min = minTemperatureCH2;
                    }

                    MinT = min;
                    MaxT = max;

                    if (tsp.extThermistor1 != null)
                    {
                        MinCH1 = min;
                        MaxCH1 = max;
                    }

                    if (tsp.extThermistor2 != null)
                    {
                        MinCH2 = min;
                        MaxCH2 = max;
                    }
                }
                else
                {
                    // Unlinked mode gives each sensor its own range. A thermistor that is absent
                    // keeps its previous MinCH/MaxCH values because it is skipped here.
                    MinT = minTemperature;
                    MaxT = maxTemperature;
                    if (tsp.extThermistor1 != null)
                    {
                        MinCH1 = minTemperatureCH1;
                        MaxCH1 = maxTemperatureCH1;
                    }

                    if (tsp.extThermistor2 != null)
                    {
                        MinCH2 = minTemperatureCH2;
                        MaxCH2 = maxTemperatureCH2;
                    }
                }
            }


        }
    }
}
