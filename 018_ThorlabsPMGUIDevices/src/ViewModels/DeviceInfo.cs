/*
 * Bindable view model for one instrument that also owns that instrument's command terminal
 * session. Connect opens the resource either through the TLVisa wrapper (for a ThorlabsDeviceInfo
 * not flagged as NI-VISA, and for a SerialDevInfo) or through an NI-VISA UsbSession, and falls
 * back from the first to the second when opening or setup throws. Write and Read then route each
 * command to whichever session is non-null, and Disconnect releases both. Properties that drive
 * the view raise PropertyChanged only on real changes, and Connect and Disconnect update them
 * through the WPF dispatcher so bindings are touched on the UI thread.
 */
using NationalInstruments.Visa;
using Prism.Mvvm;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PriroRix.Interop;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace Thorlabs.PMGUI.Devices.ViewModels
{
    /// <summary>
    /// The Viewmodel to the device info view. This class
    /// represent the data for one device.
    /// </summary>
    public class DeviceInfo : BindableBase
    {
        /// <summary>
        /// This string is the unique identifier of the device across
        /// power, camera and wavelength meter devices. This standard combines the
        /// resource name and the serial number. all separated by the '-' symbol. 
        /// This may seem overkill, however each is adding crucial information 
        /// that other classes use. 
        /// examples:
        /// resource name in XAM500: USB0::0x1313::0x80C7::M00917819::RAW
        /// serial number: M00917819
        /// thorlabs.vendor(1) resource name for Camera: LSS{d E6209800 9B2B 46C6 A87F F75B9DD26D0D}
        /// serial number: 1
        /// resource name in wavelength meter: USB0::4883::32831::P0001248::0::INSTR
        /// serial number: P0001248
        /// 
        /// The Unique identifier for XAM500 would become:
        /// USB0::0x1313::0x80C7::M00917819::RAW-M00917819
        /// The Unique identifier for Camera:
        /// LSS{d E6209800 9B2B 46C6 A87F F75B9DD26D0D}-1
        /// The Unique identifier for Wavelength meter:
        /// USB0::4883::32831::P0001248::0::INSTR-P0001248
        /// </summary>
        public string DeviceUniqueIdentifier { get; set; }

        /// <summary>
        /// Device title in the form "Manufacturer, Model, Serial number"
        /// </summary>
        public string DeviceTitle { get; set; }

        private string deviceClass = "";
        public string DeviceClass
        {
            get => deviceClass;
            set
            {
                // Skipping equal values keeps bound views from refreshing when nothing changed;
                // every notifying setter below follows the same pattern.
                if (deviceClass == value)
                    return;
                deviceClass = value;
                RaisePropertyChanged("DeviceClass");
            }
        }

        private string deviceCustomName;
        public string DeviceCustomName
        {
            get => deviceCustomName;
            set
            {
                if (deviceCustomName == value)
                    return;
                deviceCustomName = value;
                RaisePropertyChanged("DeviceCustomName");
            }
        }

        private SolidColorBrush deviceColor;
        /// <summary>
        /// The color of the device to draw.
        /// </summary>
        public SolidColorBrush DeviceColor
        {
            get => deviceColor;
            set
            {
                // SolidColorBrush does not overload ==, so this compares references: assigning a
                // different brush object with the same color still raises DeviceColor.
                if (deviceColor == value)
                    return;
                deviceColor = value;
                RaisePropertyChanged("DeviceColor");
            }
        }

        /// <summary>
        /// VISA resource name
        /// </summary>
        public string ResourceName { get; set; }

        /// <summary>
        /// Device type
        /// </summary>
        private string type;
        /// <summary>
        /// Type starts null; Connect can replace it with the model field of an *IDN? reply, and its
        /// current value decides whether Connect sends that query at all.
        /// </summary>
        public string Type
        {
            get => type;
            set
            {
                if (type == value)
                    return;
                type = value;
                RaisePropertyChanged("Type");
            }
        }

        /// <summary>
        /// Boolean indicating whether the terminal should be connected 
        /// automatically
        /// </summary>
        private bool shouldConnect;
        public bool ShouldConnect
        {
            get => shouldConnect;
            set
            {
                if (shouldConnect == value)
                    return;
                shouldConnect = value;
                RaisePropertyChanged("ShouldConnect");
            }
        }

        private bool isSelected;
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value)
                    return;
                isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        private bool isConnecting;
        public bool IsConnecting
        {
            get => isConnecting;
            set
            {
                if (isConnecting == value)
                    return;
                isConnecting = value;
                RaisePropertyChanged("IsConnecting");
            }
        }

        private bool enableCustomNameChange = true;

        public bool EnableCustomNameChange
        {
            get => enableCustomNameChange;
            set
            {
                if (enableCustomNameChange == value)
                    return;
                enableCustomNameChange = value;
                RaisePropertyChanged("EnableCustomNameChange");
            }
        }

        private string connectionMessage = "";
        /// <summary>
        /// This message indicates what is happening with the 
        /// terminal that is trying to connect, if the connection
        /// was succesfull or error message.
        /// </summary>
       public string ConnectionMessage
        {
            get => connectionMessage;
            set
            {
                if (connectionMessage == value)
                    return;
                connectionMessage = value;
                RaisePropertyChanged("ConnectionMessage");
            }
        }

        private bool isNIVisa;

        /// <summary>
        /// Specifies whether this device is opened as NI-Visa
        /// </summary>
        public bool IsNIVisa
        {
            get => isNIVisa;
            set
            {
                if (isNIVisa == value)
                    return;
                isNIVisa = value;
                RaisePropertyChanged("IsNIVisa");
            }
        }

        /// <summary>
        /// Indicates whether the device can have its name changed. When
        /// this property is false, the name field will not be visible
        /// in the view.
        /// </summary>
        public bool SupportSetName { get; set; }

        /// <summary>
        /// Protected, so derived device types can assign the field directly, which bypasses the
        /// PropertyChanged raised by HasSensor2.
        /// </summary>
        protected bool hasSensor2;
        public bool HasSensor2
        {
            get => hasSensor2;
            set
            {
                if (hasSensor2 == value)
                    return;
                hasSensor2 = value;
                RaisePropertyChanged("HasSensor2");
            }
        }

        private bool sensor1Available;
        public bool Sensor1Available
        {
            get => sensor1Available;
            set
            {
                if (sensor1Available == value)
                    return;
                sensor1Available = value;
                RaisePropertyChanged("Sensor1Available");
            }
        }

        private bool sensor2Available;
        public bool Sensor2Available
        {
            get => sensor2Available;
            set
            {
                if (sensor2Available == value)
                    return;
                sensor2Available = value;
                RaisePropertyChanged("Sensor2Available");
            }
        }

        private bool sensor1IsSelected;

        public bool Sensor1IsSelected
        {
            get => sensor1IsSelected;
            set
            {
                if (sensor1IsSelected == value)
                    return;
                sensor1IsSelected = value;
                if (sensor1IsSelected)
                    RaisePropertyChanged("Sensor1IsSelected");
            }
        }

        private bool sensor2IsSelected;
        public bool Sensor2IsSelected
        {
            get => sensor2IsSelected;
            set
            {
                if (sensor2IsSelected == value)
                    return;
                sensor2IsSelected = value;
                if (sensor2IsSelected)
                    RaisePropertyChanged("Sensor2IsSelected");
            }
        }

        private string sensorName = "";
        public string SensorName
        {
            get => sensorName;
            set
            {
                if (sensorName == value)
                    return;
                sensorName = value;
                RaisePropertyChanged("SensorName");
            }
        }

        private string sensorSerialNumber = "";
        public string SensorSerialNumber
        {
            get => sensorSerialNumber;
            set
            {
                if (sensorSerialNumber == value)
                    return;
                sensorSerialNumber = value;
                RaisePropertyChanged("SensorSerialNumber");
            }
        }

        private string sensorName2 = "";
        public string SensorName2
        {
            get => sensorName2;
            set
            {
                if (sensorName2 == value)
                    return;
                sensorName2 = value;
                RaisePropertyChanged("SensorName2");
            }
        }

        private string sensorSerialNumber2 = "";
        public string SensorSerialNumber2
        {
            get => sensorSerialNumber2;
            set
            {
                if (sensorSerialNumber2 == value)
                    return;
                sensorSerialNumber2 = value;
                RaisePropertyChanged("SensorSerialNumber2");
            }
        }

        private bool supportSCPI;

        public bool SupportSCPI
        {
            get => supportSCPI;
            set
            {
                if (supportSCPI == value)
                    return;
                supportSCPI = value;
                RaisePropertyChanged("SupportSCPI");
            }
        }

        private bool isOpeningTerminal;
        public bool IsOpeningTerminal
        {
            get => isOpeningTerminal;
            set
            {
                if (isOpeningTerminal == value)
                    return;
                isOpeningTerminal = value;
                RaisePropertyChanged("IsOpeningTerminal");
            }
        }

        private bool isTerminalOpen;
        public bool IsTerminalOpen
        {
            get => isTerminalOpen;
            set
            {
                if (isTerminalOpen == value)
                    return;
                isTerminalOpen = value;
                RaisePropertyChanged("IsTerminalOpen");
            }
        }

        private string terminalName = "";
        public string TerminalName
        {
            get => terminalName;
            set
            {
                if (terminalName == value)
                    return;
                terminalName = value;
                RaisePropertyChanged("TerminalName");
            }
        }

        private bool canIdentify;
        public bool CanIdentify
        {
            get => canIdentify;
            set
            {
                if (canIdentify == value)
                    return;
                canIdentify = value;
                RaisePropertyChanged("CanIdentify");
            }
        }

        /// <summary>
        /// Plain auto-property without change notification, unlike its neighbours, so bindings are
        /// not refreshed when it changes.
        /// </summary>
        public bool IsBeingIdentified { get; set; }

        private string ipAddress;
        public string IPAddress
        {
            get => ipAddress;
            set
            {
                if (ipAddress == value)
                    return;
                ipAddress = value;
                RaisePropertyChanged("IPAddress");
            }
        }

        private bool needsKey;
        public bool NeedsKey
        {
            get => needsKey;
            set
            {
                if (needsKey == value)
                    return;
                needsKey = value;
                RaisePropertyChanged("NeedsKey");
            }
        }

        /// <summary>
        /// After Connect at most one of these sessions is set; Write and Read check tlVisaDev first
        /// and use niVisaUsbDevice only when tlVisaDev is null.
        /// </summary>
        private TLVisa tlVisaDev;
        private UsbSession niVisaUsbDevice;

        /// <summary>
        /// History of distinct commands, stored upper-cased and capped at 20 entries by Write.
        /// </summary>
        public List<string> LastUsedCommands { get; set; } = new List<string>();

        /// <summary>
        /// This property is necessary when you send multiple commands without
        /// waiting for the response of the device, in which case the read
        /// channel will have multiple results in it. We need to keep track of
        /// which command result we are getting in this case.
        /// </summary>
        public int ActualCommandIndex { get; set; }

        public DeviceInfo()
        {
            EnableCustomNameChange = true;
        }

        /// <summary>
        /// Opens a terminal session for resrcName and sets IsTerminalOpen. Any failure not absorbed
        /// by the NI-VISA fallback sets IsTerminalOpen to false and is rethrown, so callers must
        /// catch it.
        /// </summary>
        public void Connect(string resrcName, IMessenger logger)
        {
            // Starts from no session and command index 0, so the Write and Read calls below see
            // only the session opened in this call.
            tlVisaDev = null;
            niVisaUsbDevice = null;
            ActualCommandIndex = 0;
            try
            {
                string param = "";
                // A ';' separates the resource name from an extra parameter:
                // "TCPIP0::host::5025::SOCKET;X" yields resrcName "TCPIP0::host::5025::SOCKET" and
                // param "X". Only the first two parts are used.
                if (resrcName.Contains(";"))
                {
                    var aux = resrcName.Split(';');
                    resrcName = aux[0];
                    param = aux[1];
                }

                // The TLVisa path is taken for a ThorlabsDeviceInfo not currently flagged as
                // NI-VISA and for any SerialDevInfo; every other instance goes straight to NI-VISA
                // in the else branch.
                if ((this is ThorlabsDeviceInfo && !(this as ThorlabsDeviceInfo).isNIVisa) ||
                    this is SerialDevInfo)
                {
                    try
                    {
                        tlVisaDev = new TLVisa(resrcName, 0u, 2500u);

                        // For TCPIP resources the TCP no-delay option is enabled, and
                        // AttrTerminchar is set to 0 when no parameter was given, otherwise to the
                        // parameter string.
                        if (resrcName.StartsWith("TCPIP"))
                        {
                            tlVisaDev.SetAttribute(ViAttribute.AttrTcpipNodelay, 1u);
                            if (string.IsNullOrEmpty(param))
                                tlVisaDev.SetAttribute(ViAttribute.AttrTerminchar, 0u);
                            else
                                tlVisaDev.SetAttribute(ViAttribute.AttrTerminchar, param);
                        }
                        else if (this is SerialDevInfo)
                        {
                            // Serial line settings are applied right after opening and before the
                            // *IDN? query below, so that query already runs with them.
                            tlVisaDev.SetAttribute(ViAttribute.AttrTmoValue, 2500u);
                            tlVisaDev.SetAttribute(ViAttribute.AttrAsrlDatabits, 8u);
                            tlVisaDev.SetAttribute(ViAttribute.AttrAsrlParity, 0u);
                            tlVisaDev.SetAttribute(ViAttribute.AttrAsrlStopbits, 10u);
                            tlVisaDev.SetAttribute(ViAttribute.AttrAsrlFlowcntrl, 0u);
                            tlVisaDev.SetAttribute(ViAttribute.AttrAsrlBreakLen, 250u);
                            tlVisaDev.SetAttribute(ViAttribute.AttrTermchar, 10u);
                            tlVisaDev.SetAttribute(ViAttribute.AttrSuppressEndEn, 0u);
                            tlVisaDev.SetAttribute(ViAttribute.AttrAsrlEndIn, 2u);
                            tlVisaDev.SetAttribute(ViAttribute.AttrAsrlEndOut, 2u);
                            tlVisaDev.SetAttribute(ViAttribute.AttrSendEndEnabled, 1u);
                            tlVisaDev.SetAttribute(ViAttribute.AttrIoProtocol, 4u);
                            tlVisaDev.SetAttribute(ViAttribute.AttrAsrlDtrState, 1u);
                            logger.SaveOnLogfile("Set settings for serial device " + resrcName);
                        }

                        // *IDN? is sent only for TCPIP or COM resources whose Type is empty,
                        // "Powermeter", or still a TCPIP or COM placeholder; the reply can replace
                        // Type with the model field.
                        if ((resrcName.StartsWith("TCPIP") || resrcName.Contains("COM")) &&
                            (string.IsNullOrEmpty(Type) || Type.Equals("Powermeter") ||
                            Type.StartsWith("TCPIP") || Type.StartsWith("COM")))
                        {
                            // Write and Read use the just-opened tlVisaDev here, because
                            // niVisaUsbDevice was cleared at the start of Connect.
                            Write("*IDN?");
                            var msg = Read();
                            var d = msg.Split(',');
                            // An identification reply is comma-separated as manufacturer, model,
                            // serial, firmware: "Maker,ModelX,SN1,1.0" splits into 4 parts and
                            // sets Type to "ModelX". A reply with fewer than 3 parts leaves Type
                            // unchanged.
                            if (d != null && d.Length > 2)
                            {
                                Type = d[1];
                            }
                        }

                        // Reaching this line means TLVisa opened and configured without throwing,
                        // so the NI-VISA flag is cleared on the UI thread.
                        Application.Current?.Dispatcher.Invoke(() => { if (this is ThorlabsDeviceInfo) (this as ThorlabsDeviceInfo).IsNIVisa = false; });
                    }
                    catch (Exception e)
                    {
                        // Any exception from opening, attribute setup or the *IDN? exchange lands
                        // here: the TLVisa session is disposed and the same resource is reopened
                        // with NI-VISA.
                        logger.SaveOnLogfile(e.ToString());
                        tlVisaDev?.Dispose();
                        tlVisaDev = null;
                        // Try to open it as NI-Visa
                        var rmSession = new ResourceManager();
                        // The cast throws if NI-VISA returns a session that is not a UsbSession;
                        // that exception is not caught here and reaches the outer catch.
                        niVisaUsbDevice = (UsbSession)rmSession.Open(resrcName);
                        // Records on the UI thread that this device is now driven through NI-VISA.
                        Application.Current?.Dispatcher.Invoke(() => { if (this is ThorlabsDeviceInfo) (this as ThorlabsDeviceInfo).IsNIVisa = true; });
                        logger.SaveOnLogfile("Opening terminal as NI-Visa device " + resrcName);
                    }
                }
                else
                {
                    // Instances that are neither type always open through NI-VISA and never run
                    // the *IDN? query.
                    var rmSession = new ResourceManager();
                    niVisaUsbDevice = (UsbSession)rmSession.Open(resrcName);
                    logger.SaveOnLogfile("Opening terminal as NI-Visa device " + resrcName);
                }

                // TerminalName becomes the ThorlabsDeviceInfo Type and SerialNumber, for example
                // "ModelX SN1", unless the serial number equals the resource name. In that case,
                // and for every other type, the resource name left after the ';' split is shown.
                Application.Current?.Dispatcher.Invoke(() =>
                            {
                                if (this is ThorlabsDeviceInfo && !(this as ThorlabsDeviceInfo).SerialNumber.Equals(resrcName))
                                    TerminalName = (this as ThorlabsDeviceInfo).Type + " " +
                                    (this as ThorlabsDeviceInfo).SerialNumber;
                                else
                                    TerminalName = resrcName;
                                IsTerminalOpen = true;
                            });
            }
            catch (Exception e)
            {
                // IsTerminalOpen is reset before rethrowing, so the view does not show a terminal
                // that failed to open.
                Application.Current?.Dispatcher.Invoke(() => { IsTerminalOpen = false; });
                throw e;
            }
        }

        /// <summary>
        /// Releases whichever session is open and marks the terminal closed. Errors from disposing
        /// the NI-VISA session are ignored; errors from TLVisa disposal propagate to the caller.
        /// </summary>
        public void Disconnect()
        {
            tlVisaDev?.Dispose(); tlVisaDev = null;
            try
            {
                niVisaUsbDevice?.Dispose(); niVisaUsbDevice = null;
            }
            catch { }
            // Application.Current is null outside a running WPF application, and in that case the
            // flag is not updated at all.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                IsTerminalOpen = false;
            });
        }

        /// <summary>
        /// Queries *IDN? and returns the model field. It falls back to the current Type when the
        /// reply is empty, has fewer than 3 comma-separated parts, or any exception occurs. Type
        /// itself is not changed.
        /// </summary>
        public string GetDeviceType()
        {
            var devType = Type;
            try
            {
                Write("*IDN?");
                var msg = Read();
                if (!string.IsNullOrEmpty(msg))
                {
                    var d = msg.Split(',');
                    if (d != null && d.Length > 2)
                    {
                        devType = d[1];
                    }
                }
            }
            catch
            {
            }
            return devType;
        }

        public bool Write(string command)
        {
            int returnValue = 0;
            // Commands are compared upper-cased, so "*idn?" and "*IDN?" count once, and a repeat
            // does not move to the end. When a 21st distinct entry is added, the oldest one at
            // index 0 is dropped.
            if (!LastUsedCommands.Contains(command.ToUpper()))
            {
                LastUsedCommands.Add(command.ToUpper());
                if (LastUsedCommands.Count > 20)
                    LastUsedCommands.RemoveAt(0);
            }
            if (tlVisaDev != null)
            {
                // The TLVisa path appends CR LF to every command; the NI-VISA path below writes
                // the text as given, with no terminator added here.
                var msg = Encoding.ASCII.GetBytes(command + "\r\n");
                returnValue = tlVisaDev.Write(msg, (uint)msg.Length, out _);
            }
            else if (niVisaUsbDevice != null)
            {
                niVisaUsbDevice.RawIO.Write(command);
            }
            // Returns true only when the TLVisa status is 0. On the NI-VISA path, or when no
            // session is open, returnValue stays 0 and the result is true.
            return returnValue == 0;
        }

        /// <summary>
        /// Returns one reply from the open session, or an empty string when neither session is
        /// open.
        /// </summary>
        public string Read()
        {
            string result = "";
            if (tlVisaDev != null)
            {
                // At most 2048 bytes are taken per call and decoded as ASCII.
                var buffer = new byte[2048];
                var ret = tlVisaDev.Read(buffer, 2048u, out uint retCount);
                result = Encoding.ASCII.GetString(buffer, 0, (int)retCount);
                // Only one trailing "\n" is removed, so a reply ending in CR LF keeps its "\r".
                if (result.EndsWith("\n"))
                    result = result.Substring(0, result.Length - 1);
                // A nonzero status is appended as "<reply> : <status>", so the caller gets the
                // partial text together with the code instead of an exception.
                if (ret != 0)
                    return result + " : " + ret.ToString();
            }
            else if (niVisaUsbDevice != null)
            {
                // NI-VISA text read, with the same single trailing line-feed trim as the TLVisa
                // path.
                result = niVisaUsbDevice.RawIO.ReadString();
                if (result.EndsWith("\n"))
                    result = result.Substring(0, result.Length - 1);
            }
            return result;
        }
    }
}
