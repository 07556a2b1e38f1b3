using System;
using System.Text;
using System.Runtime.InteropServices;
using Thorlabs.PriroRix.Interop;

namespace Thorlabs.DFULib_32
{
  /*!
     @class DFU_Device
     @brief Class encapsulating host side - detever side USB communication described in 
    "Universal Serial Bus DFU 1.0" specification
     @details It uses TLVisa library to communicate with the USB device. All the queries, polling, and
    validation stays hidden for user of this class. This class implement bare low level
    communication to the DFU capable USB device (Download, Upload, Detach, Abort, ...).
    */
  public class DFU_Device
  {
    public struct USB_DescriptorHeader
    {
      public byte Size;
      public byte Type;
    }

    private enum USB_DescriptorType : byte
    {
      DEVICE = 0x01, /**< USB device descriptor */
      STRING = 0x03, /**< USB string descriptor */
      DFU_FUNC = 0x21, /**< USB DFU functional descriptor */
      THORLABS_INFO = 0xA5 /**< Thorlabs specific info DFU descriptor */
    }

    private enum USB_RequestType : byte
    {
      REQTYPE_OUT = (0 << 7), /**< Request type with host to device direction */
      REQTYPE_IN = (1 << 7), /**< Request type with device to host direction */
      REQTYPE_STD = (0 << 5), /**< Request type for standard request */
      REQTYPE_CLASS = (1 << 5), /**< Request type for request related to currently handled USB class (e.g. HID)*/
      REQTYPE_VENDOR = (2 << 5), /**< Request type vendor support added USB functionality */
      REQTYPE_RESERVED = (3 << 5),
      REQTYPE_DEVICE = (0 << 0), /**< Request type related to the whole device. No reference to interface/endpoint */
      REQTYPE_INTERFACE = (1 << 0), /**< Request type related to interface */
      REQTYPE_ENDPOINT = (2 << 0), /**< Request type related to endpoint (usually EP0) */
      REQTYPE_OTHERS = (3 << 0)  /**< Other request type */
    }

    private enum USB_StandardRequest : byte
    {
      GET_DESCRIPTOR = 0x06 /**< Standard request GET_DESCRIPTOR. Used to query descriptors (e.g. device info, string descriptors) */
    }

    private enum USB_VendorRequest : byte
    {
      GET_DEV_DESCRIPTOR = 0x00,
      SET_DFU_INTERFACE_STATE = 0x01, /**< Enable/Disable DFU interface*/
      GET_DFU_INTERFACE_STATE = 0x02 /**< Query DFU interface state*/
    }

    public struct USB_DeviceDescriptor
    {
      public USB_DescriptorHeader Header; /**< Standard USB header of every descriptor*/
      public ushort BcdUSB; /**< Supported USB version (0xJJMN for 'JJ.M-N') */
      public byte DevClass; /**< USB class value for host device driver loads */
      public byte DevSubClass; /**< USB sub class value for host device driver loads. There can be different drivers for this parent class */
      public byte DevProt; /**< USB protocol type e.g. (0x01 : run-time descriptor, 0x02 : DFU mode) Interface descriptors always reports DFU_DEVICE_INTERFACE_PROTOCOL even if device currently not in DFU mode */
      public byte MaxPackSize0; /**< EP0 data packet size */
      public ushort IdVendor; /**< Vendor ID (available among USB-IF list) */
      public ushort IdProduct; /**< Device ID (assigned by USB vendor) */
      public ushort BcdDev; /**< Device firmware version (0xJJMN for JJ.MN)*/
      public byte IManuf; /**< Property indicating manufacturer string index */
      public byte IProduct; /**< Property indicating product string index */
      public byte ISerNr; /**< Property indicating serial number string index */
      public byte NumConfig; /**< Number of supported configurations (e.g. wakeup support, power settings etc.) */
    };

    private struct USB_LangIdDescript
    {
      public USB_DescriptorHeader Header; /**< Standard USB header of every descriptor*/
      public ushort ID; /**< Language ID*/
    }

    public enum DFU_Attribute : byte
    {
      WILL_DETACH = 1 << 3, /**< DFU device support detach and expects to be detached after reset by the host*/
      MANIFEST_TOLERANT = 1 << 2, /**< Devices can communicate while being manifested (e.g. in middle patition table)*/
      CAN_UPLOAD = 1 << 1, /**< Device supports reding internal memory*/
      CAN_DNLOAD = 1 << 0 /**< Device supports writing internal memory*/
    }

    public enum DFU_Mode : byte
    {
      UNINIT = 0, /**< Default object state. If not initialized this is result of QueryMode call*/
      NORMAL = 1, /**< Normal mode (device not only support DFU protocol) */
      DFU = 2     /**< DFU only mode (bootloader only) */
    }

    // Interface descriptor have common subclass and protocol IDs for DFU devices
    // This values are only informative and does not affect installation procedure
    public static readonly ushort DFU_VEND_ID_THORLABS = 0x1313;           /**< Assigned Vendor ID (VID) by appropriate USB-IF */
    public static readonly ushort THORLABS_DFU_MODE_PROD_ID = 0x80FE;     /**< Product ID (PID) of a device in DFU mode */
    public static readonly ushort DFU_ID_ANY = 0xFFFF;
    public static readonly byte DFU_CLASS_CODE = 0xFE;                     /**< Unified DFU device class code common for all DFU procedures speficied by USB-IF */
    public static readonly byte DFU_SUBCLASS_CODE = 0x1;                   /**< Unified DFU device subclass code common across procedures. In combination with class code means standarized dfu 1.0 functionality */

    // Really does not matter if there is 0 or more spaces
    // Following parameters for device found:
    //    usb class is 0xFE and
    //    usb sub class is 0x01 (DFU) and 
    //    usb protocol is 0x01 or 0x02 (run-time of DFU mode respectively) and
    //    manufacturer is 0x1313 (Thorlabs) and 
    public static readonly string USB_FIND_PATTERN_THORLABS_ALL = "USB?*{VI_ATTR_MANF_ID==0x1313}";
    public static readonly string DFU_FIND_PATTERN_THORLABS = "USB?*{VI_ATTR_MANF_ID==0x1313 && VI_ATTR_USB_CLASS==0xFE && VI_ATTR_USB_SUBCLASS==0x01}";
    public static readonly string DFU_FIND_PATTERN_THORLABS_NML_MODE = "USB?*{VI_ATTR_MANF_ID==0x1313 && VI_ATTR_USB_CLASS==0xFE && VI_ATTR_USB_SUBCLASS==0x01 && VI_ATTR_USB_PROTOCOL==0x01}";
    public static readonly string DFU_FIND_PATTERN_THORLABS_DFU_MODE = "USB?*{VI_ATTR_MANF_ID==0x1313 && VI_ATTR_USB_CLASS==0xFE && VI_ATTR_USB_SUBCLASS==0x01 && VI_ATTR_USB_PROTOCOL==0x02}";

    public static readonly string DFU_FIND_PATTERN_GENERIC = "USB?*{VI_ATTR_USB_CLASS==0xFE && VI_ATTR_USB_SUBCLASS==0x01}";
    public static readonly string DFU_FIND_PATTERN_GENERIC_NML_MODE = "USB?*{VI_ATTR_USB_CLASS==0xFE && VI_ATTR_USB_SUBCLASS==0x01 && VI_ATTR_USB_PROTOCOL==0x01}";
    public static readonly string DFU_FIND_PATTERN_GENERIC_DFU_MODE = "USB?*{VI_ATTR_USB_CLASS==0xFE && VI_ATTR_USB_SUBCLASS==0x01 && VI_ATTR_USB_PROTOCOL==0x02}";

    private static readonly ushort DFU_FUNCTIONAL_DESCRIPTOR_SIZE = 9;     /**< USB functional descriptor (per DFU spec.) length*/
    private static readonly ushort DFU_INFO_DESCRIPTOR_SIZE = 10;
    private static readonly ushort USB_DEVICE_DESCRIPTOR_SIZE = 18;
    private static readonly ushort USB_LANG_ID_DESCRIPTOR_SIZE = 4;
    private static readonly ushort DFU_STATUS_RESPONSE_SIZE = 6;
    private static readonly ushort INVALID_INTERFACE_NR = 0xFFFF;

    public struct DFU_FunctionalDescriptor
    {
      public USB_DescriptorHeader Header; /**< Standard USB header of every descriptor*/
      public byte BmAttributes; /**< State specific bitmap. Masked with DFU_Attribute*/
      public ushort WDetachTimeOut; /**< Valid only in DFU mode. Bit 3 in attributes signals device support for detach*/
      public ushort WTransferSize; /**< Internal chunk transfer size. User of library should limit DFU Up- and Download to this size.*/
      public ushort BcdDFUVersion;  /**< BCD encoded major.minor.micro DFU version number*/
    }


    // Thorlabs specific DFU Info descriptor structure. It is 
    // variant of DFU Functional descriptor with switch-over-buffer 
    // Type specific bit in attribute and constant DFU specific PID is added
    private enum DFU_ThorlabsInfoAttr : byte
    {
      DFU_SWITCH_LOCAL = (1 << 3),  /**< DFU device should be entered with device button (only for devices with button). Device only performs local firmware update. */
      DFU_SWITCH_USB = (1 << 2),    /**< DFU device can be entered with firmware update interface enable-disable protocol that can be invoked from USB.*/
      HAS_DFU_INTERFACE = (1 << 1), /**< Device has supports (at least) two alternative settings of interface. One will be used for the standard function and one for the DFU protovol. Switch-over bufferd or multiple descriptors is supported */
      IS_DFU_LOADER = (1 << 0)      /**< Device in DFU only mode. No other operation is possible. */ 
    }

    // Structure of device info DFU descriptor.
    // DFU info descriptor extends regular USB device descriptor with vendor specific information/capability bits 
    public struct DFU_ThorlabsInfoDescriptor
    {
      public USB_DescriptorHeader Header; // Standard USB header of every descriptor
      public ushort BcdDescrVersion; // TLBL info descriptor version properly 1.1
      public ushort IdProduct; // ID of product. Can be different then PID from device descriptor because switch-over buffer (e.g DK cameras)
      public ushort IdProdDfu; // ID of product in DFU mode. Can be different then PID from device descriptor because switch-over buffer (e.g DK cameras)
      public byte BmAttributes; // Offers information if device has DFU interface and if it supports switch-over buffer
      public byte BFlags; // Flags for future use
      public ushort WValue1; // Future use value
      public ushort WValue2; // Future use value
      public ushort WValue3; // Future use value
    }

    private enum DFU_Request : byte
    {
      DETACH = 0,       /**< Device specific request to exit run-time and reenter DFU mode */
      DNLOAD = 1,       /**< Block write request (executes actual state machine on device) */
      UPLOAD = 2,       /**< Block read request */
      GETSTATUS = 3,    /**< Return DFU status report (state + error + internal state/timing report) */
      CLRSTATUS = 4,    /**< Clear error in status report (exit error state) */
      GETSTATE = 5,    /**< Return current device state. Equivalent to field state in DFU status report*/
      ABORT = 6     /**< Abort internal device state machine. Memory operation can be aborted by this request */
    }

    public struct StatusResponse
    {
      public Status bStatus;
      public State bState;
      public uint bwPollTimeout;
      public byte descIndex;
    }

    public enum Status : byte
    {
      OK,
      eRR_TARGET,
      ERR_FILE,
      ERR_WRITE,
      ERR_ERASE,
      ERR_CHECK_ERASED,
      ERR_PROG,
      ERR_VERIFY,
      ERR_ADDRESS,
      ERR_NOTDONE,
      ERR_FIRMWARE,

      /* vendor-specific error */
      ERR_VENDOR,

      ERR_USBR,      /* Device detected unexpected USB reset signaling. */
      ERR_POR,       /* Device detected unexpected power on reset. */
      ERR_UNKNOWN,       /* Something went wrong, but the device does not know what it was. */
      ERR_STALLEDPKT,        /* Device stalled an unexpected request */
    }

    // Order and values same as in DFU specification
    public enum State : byte
    {
      APP_IDLE,
      APP_DETACH,
      DFU_IDLE,
      DFU_DNLOAD_SYNC,
      DFU_DNBUSY,
      DFU_DNLOAD_IDLE,
      DFU_MANIFEST_SYNC,
      DFU_MANIFEST,
      DFU_MANIFEST_WAIT_RESET,
      DFU_UPLOAD_IDLE,
      DFU_ERROR
    }


    private TLVisa Visa;
    private readonly byte[] HandlerRawBuffer;
    private ushort DFU_USBInterface;
    private DFU_FunctionalDescriptor FunctionalDescriptor;
    public string ResourceStr { get; }
    private static readonly string[] STATUS_DESCRIPTION_LOOKUP = {
      "Success",
      "File is not targeted for use by this device.",
      "File is for this device but fails some vendor-specific verification test.",
      "Device is unable to write memory.",
      "Memory erase function failed.",
      "Memory erase check failed.",
      "Program memory function failed.",
      "Programmed memory failed verification.",
      "Cannot program memory due to received address that is out of range.",
      "Download finished but device does not think it has all of the data yet.",
      "Device firmware is corrupt. It cannot return to normal operations.",
      "Miscellaneous vendor-specific error.",
      "Device detected unexpected USB reset signaling.",
      "Device detected unexpected power on reset.",
      "Something went wrong, but the device does not know what it was.",
      "Device stalled an unexpected request." };

    /// <summary>
    /// Constructor with custom VISA resource string syntax.
    /// Constructor opens USB device with given resource string.
    /// </summary>
    /// <param name="resource"></param>
    /// <param name="timeout_ms"></param>
    public DFU_Device(string resource, uint timeout_ms)
    {
      try
      {
        Visa = new TLVisa(resource, 0, timeout_ms);
        ResourceStr = resource;
      }
      catch (ExternalException visaEx)
      {
        MapInteropException(visaEx);
      }
      // The 64-byte buffer is shared by every query, so a response is only valid until the next
      // request.
      HandlerRawBuffer = new byte[64];
      DFU_USBInterface = INVALID_INTERFACE_NR;
    }

    /// <summary>
    /// Close USB device.
    /// After closing all DFU communication requests are invalid.
    /// </summary>
    public void Close()
    {
      try
      {
        Visa?.Dispose(); Visa = null;
      }
      catch (ExternalException visaEx)
      {
        MapInteropException(visaEx);
      }
    }

    /// <summary>
    /// Return library driver revision.
    /// </summary>
    /// <returns></returns>
    public string DriverRevision()
    {
      return "0.0.1";
    }

    /// <summary>
    /// Enables the DFU mode to the device by software. Works only with Thorlabs VID and DF_INFO_DESCRIPTOR.
    /// </summary>
    public bool EnableDFU_ByThorlabsDescript(ushort searchPID)
    {
      if (Visa == null)
      {
        throw new ObjectDisposedException("Internal USB connection object already closed");
      }

      // Check the prod. ID to determine the operation mode of the camera...
      UInt16 product_id = QueryDeviceProductID();
      // A device already reporting the DFU-mode product ID needs no switch and counts as success.
      if (THORLABS_DFU_MODE_PROD_ID == product_id)
      {
        return true;
      }

      // .. or open dfu descriptor and ..
      DFU_ThorlabsInfoDescriptor thorlabsInfo;
      try
      {
        thorlabsInfo = new DFU_ThorlabsInfoDescriptor();
        QueryThorlabsInformationDescriptor(ref thorlabsInfo);
      }
      catch (Exception)
      {
        // A device without the vendor info descriptor is reported as not switchable rather than
        // throwing.
        return false;
      }
      // A searchPID of 0 matches any device; otherwise the descriptor's DFU product ID must match.
      if ((searchPID == 0) || (thorlabsInfo.IdProdDfu == searchPID))
      {

        // Check if switch-over by control transfer over USB is supported. Deals only with identified DFU
        if (((thorlabsInfo.BmAttributes & (byte)DFU_ThorlabsInfoAttr.DFU_SWITCH_USB) != 0) && (!QueryInterfaceState()))
        {
          SetInterfaceState(true);
        }
      }
      return true;
    }

    /// <summary>
    /// Query DFU device capability info descriptor and
    /// check for DFU interface in the descriptor fields
    /// </summary>
    /// <returns></returns>
    public bool DeviceSupportsDFU()
    {
      if (Visa == null) throw new ObjectDisposedException("Internal USB connection object already closed");

      byte deviceClass = 0;
      byte deviceSubClass = 0;

      try
      {
        Visa.GetAttribute(ViAttribute.CLASS, out deviceClass);
        Visa.GetAttribute(ViAttribute.SUBCLASS, out deviceSubClass);
      }
      catch (ExternalException visaEx)
      {
        MapInteropException(visaEx);
      }
      return ((DFU_CLASS_CODE == deviceClass) && (DFU_SUBCLASS_CODE == deviceSubClass));
    }

    /// <summary>
    /// Gets the device's manufacturer
    /// </summary>
    /// <param name="builder"></param>
    public void QueryDeviceManufacturer(StringBuilder builder)
    {
      if (builder == null) throw new ArgumentNullException("Can not query to null string builder");

      try
      {
        Visa.GetAttribute(ViAttribute.MANF_NAME, builder);
      }
      catch (ExternalException visaEx)
      {
        MapInteropException(visaEx);
      }
    }

    /// <summary>
    /// Gets the device's model name
    /// </summary>
    /// <param name="builder"></param>
    public void QueryDeviceModelName(StringBuilder builder)
    {
      if (builder == null) throw new ArgumentNullException("Can not query to null string builder");
      if (Visa == null) throw new ObjectDisposedException("Internal USB connection object already closed");

      try
      {
        Visa.GetAttribute(ViAttribute.MODEL_NAME, builder);
      }
      catch (ExternalException visaEx)
      {
        MapInteropException(visaEx);
      }
    }

    /// <summary>
    /// Gets the device's serial number
    /// </summary>
    /// <param name="builder"></param>
    public void QueryDeviceSerialNumber(StringBuilder builder)
    {
      if (builder == null) throw new ArgumentNullException("Can not query to null string builder");
      if (Visa == null) throw new ObjectDisposedException("Internal USB connection object already closed");

      try
      {
        Visa.GetAttribute(ViAttribute.USB_SERIAL_NUM, builder);
      }
      catch (ExternalException visaEx)
      {
        MapInteropException(visaEx);
      }
    }

    /// <summary>
    /// Gets the device Vendor ID
    /// </summary>
    /// <returns></returns>
    public UInt16 QueryDeviceVendorID()
    {
      if (Visa == null) throw new ObjectDisposedException("Internal USB connection object already closed");

      short rawUInt16 = 0;

      try
      {
        Visa.GetAttribute(ViAttribute.MANF_ID, out rawUInt16);
      }
      catch (ExternalException visaEx)
      {
        MapInteropException(visaEx);
      }
      return (UInt16)rawUInt16;
    }

    /// <summary>
    /// Gets the device Product ID
    /// </summary>
    /// <returns></returns>
    public UInt16 QueryDeviceProductID()
    {
      if (Visa == null) throw new ObjectDisposedException("Internal USB connection object already closed");

      short rawUInt16 = 0;

      try
      {
        Visa.GetAttribute(ViAttribute.MODEL_CODE, out rawUInt16);
      }
      catch (ExternalException visaEx)
      {
        MapInteropException(visaEx);
      }
      return (UInt16)rawUInt16;
    }

    /// <summary>
    /// Gets the device's firmware revision
    /// </summary>
    /// <returns></returns>
    public UInt16 QueryDeviceBCDDevice()
    {
      if (Visa == null) throw new ObjectDisposedException("Internal USB connection object already closed");

      if (QueryDeviceVendorID() == DFU_VEND_ID_THORLABS)
      {
        USB_DeviceDescriptor desc = new USB_DeviceDescriptor();
        ReadDeviceDescriptorGeneric((byte)USB_RequestType.REQTYPE_IN, (byte)USB_StandardRequest.GET_DESCRIPTOR, ((ushort)USB_DescriptorType.DEVICE) << 8, ref desc);
        return desc.BcdDev;
      }
      else
      {
        return DFU_ID_ANY;
      }
    }

    /// <summary>
    /// Gets the device's firmware revision major, minor and sub-minor level
    /// </summary>
    /// <param name="major"></param>
    /// <param name="minor"></param>
    /// <param name="subminor"></param>
    public void QueryDeviceBCDDevice(out byte major,out byte minor, out byte subminor)
    {
      if (Visa == null) throw new ObjectDisposedException("Internal USB connection object already closed");

      UInt16 firmwareVersion = QueryDeviceBCDDevice();
      // Each part keeps only one nibble, so 0x0123 gives 1.2.3 and the top nibble is dropped.
      major = (byte)(firmwareVersion >> 8 & 0xF);
      minor = (byte)(firmwareVersion >> 4 & 0xF);
      subminor = (byte)(firmwareVersion & 0xF);
    }

    public void QueryDeviceBCDDevice(ref StringBuilder builder)
    {
      if (Visa == null) throw new ObjectDisposedException("Internal USB connection object already closed");

      QueryDeviceBCDDevice(out byte major, out byte minor, out byte subminor);
      builder.Append($"{major}.{minor}.{subminor}");
    }

    /// <summary>
    /// Query DFU device capability info descriptor and
    /// read for Thorlabs DFU mode/normal mode
    /// </summary>
    /// <returns></returns>
    public DFU_Mode QueryMode()
    {
      if (Visa == null) throw new ObjectDisposedException("Internal USB connection object already closed");

      // Open corresponding Visa object. Given Visa object is e.g.regular device not in DFU mode
      short protocol = 0;

      try
      {
        Visa.GetAttribute(ViAttribute.USB_PROTOCOL, out protocol);
      }
      catch (ExternalException visaEx)
      {
        MapInteropException(visaEx);
      }
      // Any protocol value outside the DFU_Mode members, including negative or above 255, maps to
      // UNINIT.
      return (protocol >= 0 && protocol <= byte.MaxValue && Enum.IsDefined(typeof(DFU_Mode), (byte)protocol)) ? (DFU_Mode)(byte)protocol : DFU_Mode.UNINIT;
    }

    /// <summary>
    /// Query interface number used to control DFU interface
    /// </summary>
    /// <returns></returns>
    public UInt16 GetDFU_InterfaceNr()
    {
      if (Visa == null) throw new ObjectDisposedException("Internal USB connection object already closed");

      short iNumber = 0;

      try
      {
        Visa.GetAttribute(ViAttribute.USB_INTFC_NUM, out iNumber);
        // A negative interface number cannot be a valid USB interface and is rejected before the
        // unsigned cast.
        if (iNumber < 0) throw new DFU_DeviceException(DFU_DeviceException.Code.RESPONSE_PARAM_RANGE_ERR);
      }
      catch (ExternalException visaEx)
      {
        MapInteropException(visaEx);
      }
      return (UInt16)iNumber;
    }

    /// <summary>
    /// Send detach command. This is for normal mode only. DFU mode enity should response with error.
    /// </summary>
    public bool Detach(UInt16 timeout_ms)
    {
      if (Visa == null) throw new ObjectDisposedException("Internal USB connection object already closed");

      DFU_FunctionalDescriptor funcDescriptor = new DFU_FunctionalDescriptor();
      QueryDFU_FunctionalDescriptor(ref funcDescriptor);
      // Without the WILL_DETACH attribute no request is sent and false is returned.
      if ((funcDescriptor.BmAttributes & (byte)DFU_Attribute.WILL_DETACH) == 0) return false;

      // Detaching reset the device immediately. We need to consume the device missing ack
      ushort dfu_interface = GetDFU_InterfaceNr();
      try
      {
        Visa.UsbControlOut(((short)USB_RequestType.REQTYPE_OUT | (short)USB_RequestType.REQTYPE_CLASS | (short)USB_RequestType.REQTYPE_INTERFACE),
                              (byte)DFU_Request.DETACH, timeout_ms, dfu_interface, 0, null);
      }
      catch (ExternalException visaEx)
      {
        // The device resets on detach and never acknowledges, so this specific VISA error is
        // treated as success rather than mapped to an exception.
        if (visaEx.ErrorCode == -1073806848) return true;
        MapInteropException(visaEx);
      }
      return true;
    }

    /// <summary>
    /// Return true if device can be downloaded to
    /// </summary>
    /// <returns></returns>
    public bool CanDownload()
    {
      // A zero transfer size marks the cached descriptor as not yet read, so the first call
      // fetches it and later calls reuse it.
      if (FunctionalDescriptor.WTransferSize == 0)
      {
        QueryDFU_FunctionalDescriptor(ref FunctionalDescriptor);
      }
      return ((FunctionalDescriptor.BmAttributes & (byte)DFU_Attribute.CAN_DNLOAD) != 0);
    }

    /// <summary>
    /// Download given block to internal working buffer of the device
    /// </summary>
    /// <param name="wBlockNum"></param>
    /// <param name="buffer"></param>
    /// <param name="count"></param>
    public void Download(UInt16 wBlockNum, byte[] buffer, UInt16 count)
    {
      if (Visa == null) throw new ObjectDisposedException("Internal USB connection object already closed");

      // The interface number is read once and cached for all later block transfers.
      if (DFU_USBInterface == INVALID_INTERFACE_NR)
      {
        DFU_USBInterface = GetDFU_InterfaceNr();
      }

      try
      {
        Visa.UsbControlOut(((short)USB_RequestType.REQTYPE_OUT | (short)USB_RequestType.REQTYPE_CLASS | (short)USB_RequestType.REQTYPE_INTERFACE),
                                (byte)DFU_Request.DNLOAD, wBlockNum, DFU_USBInterface, count, buffer);
      }
      catch (ExternalException visaEx)
      {
        MapInteropException(visaEx);
      }
    }

    /// <summary>
    /// Return true if device can be dupload
    /// </summary>
    /// <returns></returns>
    public bool CanUpload()
    {
      if (FunctionalDescriptor.WTransferSize == 0)
      {
        QueryDFU_FunctionalDescriptor(ref FunctionalDescriptor);
      }

      return ((FunctionalDescriptor.BmAttributes & (byte)DFU_Attribute.CAN_UPLOAD) != 0);
    }

    /// <summary>
    /// Upload given block from internal working buffer of the device
    /// </summary>
    /// <param name="wBlockNum"></param>
    /// <param name="count"></param>
    /// <param name="buffer"></param>
    /// <param name="bytesRead"></param>
    public void Upload(UInt16 wBlockNum, UInt16 count, byte[] buffer, out UInt16 bytesRead)
    {
      if (Visa == null) throw new ObjectDisposedException("Internal USB connection object already closed");
      bytesRead = 0;
      if (DFU_USBInterface == INVALID_INTERFACE_NR)
      {
        DFU_USBInterface = GetDFU_InterfaceNr();
      }

      try
      {
        Visa.UsbControlIn(((short)USB_RequestType.REQTYPE_IN | (short)USB_RequestType.REQTYPE_CLASS | (short)USB_RequestType.REQTYPE_INTERFACE),
                            (byte)DFU_Request.UPLOAD, wBlockNum, DFU_USBInterface, count, buffer, out bytesRead);
      }
      catch (ExternalException visaEx)
      {
        MapInteropException(visaEx);
      }
    }

    /// <summary>
    /// Query working buffer size
    /// </summary>
    /// <returns></returns>
    public UInt16 QueryTransferSize()
    {
      if (FunctionalDescriptor.WTransferSize == 0)
      {
        QueryDFU_FunctionalDescriptor(ref FunctionalDescriptor);
      }
      return FunctionalDescriptor.WTransferSize;
    }

    /// <summary>
    /// Aborts internal device state machine
    /// </summary>
    public void Abort()
    {
      ushort dfu_interface = GetDFU_InterfaceNr();
      try
      {
        Visa.UsbControlOut(((short)USB_RequestType.REQTYPE_OUT | (short)USB_RequestType.REQTYPE_CLASS | (short)USB_RequestType.REQTYPE_INTERFACE),
                              (byte)DFU_Request.ABORT, 0, dfu_interface, 0, null);
      }
      catch (ExternalException visaEx)
      {
        MapInteropException(visaEx);
      }
    }

    /// <summary>
    /// Clears the error status of the camera
    /// </summary>
    public void ClearStatus()
    {
      ushort dfu_interface = GetDFU_InterfaceNr();
      try
      {
        Visa.UsbControlOut(((short)USB_RequestType.REQTYPE_OUT | (short)USB_RequestType.REQTYPE_CLASS | (short)USB_RequestType.REQTYPE_INTERFACE),
                              (byte)DFU_Request.CLRSTATUS, 0, dfu_interface, 0, null);
      }
      catch (ExternalException visaEx)
      {
        MapInteropException(visaEx);
      }
    }

    /// <summary>
    /// Query internal state of the device
    /// </summary>
    /// <returns></returns>
    public State QueryState()
    {
      ushort dfu_interface = GetDFU_InterfaceNr();
      UInt16 responseSize = 0;
      try
      {
        Visa.UsbControlIn(((short)USB_RequestType.REQTYPE_IN | (short)USB_RequestType.REQTYPE_CLASS | (short)USB_RequestType.REQTYPE_INTERFACE),
                              (byte)DFU_Request.GETSTATE, 0, dfu_interface, 1, HandlerRawBuffer, out responseSize);
      }
      catch (ExternalException visaEx)
      {
        MapInteropException(visaEx);
      }
      if (responseSize != 1)
      {
        throw new DFU_DeviceException(DFU_DeviceException.Code.RESPONSE_LENGTH_UNEXPECTED);
      }
      if (!Enum.IsDefined(typeof(State), HandlerRawBuffer[0]))
      {
        throw new DFU_DeviceException(DFU_DeviceException.Code.RESPONSE_PARAM_RANGE_ERR);
      }

      return (State)HandlerRawBuffer[0];
    }

    /// <summary>
    /// Query device status and polling time
    /// </summary>
    /// <param name="response"></param>
    public void QueryDFU_StatusAndState(ref StatusResponse response)
    {
      ushort dfu_interface = GetDFU_InterfaceNr();
      UInt16 responseSize = 0;
      try
      {
        Visa.UsbControlIn(((short)USB_RequestType.REQTYPE_IN | (short)USB_RequestType.REQTYPE_CLASS | (short)USB_RequestType.REQTYPE_INTERFACE),
                              (byte)DFU_Request.GETSTATUS, 0, dfu_interface, DFU_STATUS_RESPONSE_SIZE, HandlerRawBuffer, out responseSize);
      }
      catch (ExternalException visaEx)
      {
        MapInteropException(visaEx);
      }

      // Sometimes we miss one request (obviously I am doing sonething wrong). Retry once on such mishap.
      if (responseSize == 0)
      {
        try
        {
          Visa.UsbControlIn(((short)USB_RequestType.REQTYPE_IN | (short)USB_RequestType.REQTYPE_CLASS | (short)USB_RequestType.REQTYPE_INTERFACE),
                                (byte)DFU_Request.GETSTATUS, 0, dfu_interface, DFU_STATUS_RESPONSE_SIZE, HandlerRawBuffer, out responseSize);
        }
        catch (ExternalException visaEx)
        {
          MapInteropException(visaEx);
        }            
      }

      // Status byte 0 and state byte 4 are range-checked before casting so an unknown value raises
      // RESPONSE_PARAM_RANGE_ERR instead of producing an undefined enum.
      if (responseSize != DFU_STATUS_RESPONSE_SIZE)
      {
        throw new DFU_DeviceException(DFU_DeviceException.Code.RESPONSE_LENGTH_UNEXPECTED);
      }
      if (!Enum.IsDefined(typeof(Status), HandlerRawBuffer[0]))
      {
        throw new DFU_DeviceException(DFU_DeviceException.Code.RESPONSE_PARAM_RANGE_ERR);
      }
      if (!Enum.IsDefined(typeof(State), HandlerRawBuffer[4]))
      {
        throw new DFU_DeviceException(DFU_DeviceException.Code.RESPONSE_PARAM_RANGE_ERR);
      }

      response.bStatus = (Status)HandlerRawBuffer[0];
      response.bState = (State)HandlerRawBuffer[4];
      // Poll timeout is a 24-bit little-endian value in bytes 1..3; bytes 01 02 03 give 0x030201 =
      // 197121.
      response.bwPollTimeout = (uint)HandlerRawBuffer[3] << 16 | (uint)HandlerRawBuffer[2] << 8 | HandlerRawBuffer[1];
      response.descIndex = HandlerRawBuffer[5];
    }

    /// <summary>
    /// Enable/disable DFU device
    /// </summary>
    /// <param name="state"></param>
    public void SetInterfaceState(bool state)
    {
      if (Visa == null) throw new ObjectDisposedException("Internal USB connection object already closed");

      ushort param = (ushort)(state ? 0x01 : 0x00);
      try
      {
        Visa.UsbControlOut(((short)USB_RequestType.REQTYPE_OUT | (short)USB_RequestType.REQTYPE_VENDOR | (short)USB_RequestType.REQTYPE_DEVICE),
                              (byte)USB_VendorRequest.SET_DFU_INTERFACE_STATE, param, 0, 0, null);
      }
      catch (ExternalException visaEx)
      {
        MapInteropException(visaEx);
      }
    }

    public bool QueryInterfaceState()
    {
      if (Visa == null) throw new ObjectDisposedException("Internal USB connection object already closed");

      UInt16 responseSize = 0;
      try
      {
        Visa.UsbControlIn(((short)USB_RequestType.REQTYPE_IN | (short)USB_RequestType.REQTYPE_VENDOR | (short)USB_RequestType.REQTYPE_DEVICE),
                              (byte)USB_VendorRequest.GET_DFU_INTERFACE_STATE, 0, 0, 1, HandlerRawBuffer, out responseSize);
      }
      catch (ExternalException visaEx)
      {
        MapInteropException(visaEx);
      }
      if (responseSize != 1)
      {
        throw new DFU_DeviceException(DFU_DeviceException.Code.RESPONSE_LENGTH_UNEXPECTED);
      }
      return HandlerRawBuffer[0] > 0;
    }

    public string QueryStatusDescriptionString(ref StatusResponse response)
    {
      if (Visa == null) throw new ObjectDisposedException("Internal USB connection object already closed");

      // Codes above the last known status have no lookup entry, so this guard keeps the array
      // index in range.
      if ((byte)response.bStatus > (byte)Status.ERR_STALLEDPKT)
      {
        return "No description available for status code: " + response.bStatus.ToString();
      }

      if (response.bStatus == Status.ERR_VENDOR)
      {
        try
        {
          // Index 0 means the device supplied no string descriptor for the vendor error.
          if (response.descIndex > 0)
          {
            return QueryStringDescriptor(response.descIndex);
          }
          else
          {
            return "Unknown vendor specific status";
          }
        }
        catch (Exception)
        {
          return "Failed to query vendor specific status";
        }
      }
      return STATUS_DESCRIPTION_LOOKUP[(byte)response.bStatus];
    }

    private void QueryDFU_FunctionalDescriptor(ref DFU_FunctionalDescriptor descript)
    {
      if (Visa == null) { throw new ObjectDisposedException("Internal USB connection object already closed"); }

      UInt16 responseSize = 0;
      try
      {
        // Standard device request for device descriptor request. Descriptor request is performed 
        // by specifying descriptor type and index in the message wValue of the transfer.
        Visa.UsbControlIn(((short)USB_RequestType.REQTYPE_IN | (short)USB_RequestType.REQTYPE_STD | (short)USB_RequestType.REQTYPE_DEVICE), (byte)USB_StandardRequest.GET_DESCRIPTOR,
            (UInt16)((int)USB_DescriptorType.DFU_FUNC << 8), 0, DFU_FUNCTIONAL_DESCRIPTOR_SIZE, HandlerRawBuffer, out responseSize);
      }
      catch (ExternalException visaEx)
      {
        MapInteropException(visaEx);
      }
      if (responseSize != DFU_FUNCTIONAL_DESCRIPTOR_SIZE)
      {
        throw new DFU_DeviceException(DFU_DeviceException.Code.RESPONSE_LENGTH_UNEXPECTED);
      }

      // Interpret output data into C structures
      descript.Header.Size = HandlerRawBuffer[0];
      descript.Header.Type = HandlerRawBuffer[1];
      descript.BmAttributes = HandlerRawBuffer[2];
      // Multi-byte descriptor fields are little-endian, so the higher buffer index forms the high
      // byte.
      descript.WDetachTimeOut = (UInt16)(HandlerRawBuffer[4] << 8 | HandlerRawBuffer[3]);
      descript.WTransferSize = (UInt16)(HandlerRawBuffer[6] << 8 | HandlerRawBuffer[5]);
      descript.BcdDFUVersion = (UInt16)(HandlerRawBuffer[8] << 8 | HandlerRawBuffer[7]);
    }

    private void QueryThorlabsInformationDescriptor(ref DFU_ThorlabsInfoDescriptor desciptor)
    {
      if (Visa == null) { throw new ObjectDisposedException("Internal USB connection object already closed"); }

      UInt16 responseSize = 0;
      try
      {
        // Raw GET_DESCRIPTOR for the vendor info descriptor type 0xA5, index 0.
        Visa.UsbControlIn((byte)0x80, (byte)0x06, (ushort)0xA500, 0, DFU_INFO_DESCRIPTOR_SIZE, HandlerRawBuffer, out responseSize);
      }
      catch (ExternalException visaEx)
      {
        MapInteropException(visaEx);
      }
      if (responseSize != DFU_INFO_DESCRIPTOR_SIZE)
      {
        throw new DFU_DeviceException(DFU_DeviceException.Code.RESPONSE_LENGTH_UNEXPECTED);
      }

      desciptor.Header.Size = HandlerRawBuffer[0];
      desciptor.Header.Type = HandlerRawBuffer[1];
      desciptor.BcdDescrVersion = (UInt16)(HandlerRawBuffer[3] << 8 | HandlerRawBuffer[2]);
      desciptor.IdProduct = (UInt16)(HandlerRawBuffer[5] << 8 | HandlerRawBuffer[4]);
      desciptor.IdProdDfu = (UInt16)(HandlerRawBuffer[7] << 8 | HandlerRawBuffer[6]);
      desciptor.BmAttributes = HandlerRawBuffer[8];
      desciptor.BFlags = HandlerRawBuffer[9];
    }

    private void ReadDeviceDescriptorGeneric(byte bmRequestType, byte bRequest, UInt16 wValue, ref USB_DeviceDescriptor desciptor)
    {
      if (Visa == null) { throw new ObjectDisposedException("Internal USB connection object already closed"); }

      UInt16 responseSize = 0;
      try
      {
        Visa.UsbControlIn(bmRequestType, bRequest, wValue, 0, USB_DEVICE_DESCRIPTOR_SIZE, HandlerRawBuffer, out responseSize);
      }
      catch (ExternalException visaEx)
      {
        MapInteropException(visaEx);
      }
      if (responseSize != USB_DEVICE_DESCRIPTOR_SIZE)
      {
        throw new DFU_DeviceException(DFU_DeviceException.Code.RESPONSE_LENGTH_UNEXPECTED);
      }

      // Interpret output data into C structures
      desciptor.Header.Size = HandlerRawBuffer[0];
      desciptor.Header.Type = HandlerRawBuffer[1];
      desciptor.BcdUSB = (UInt16)(HandlerRawBuffer[3] << 8 | HandlerRawBuffer[2]);
      desciptor.DevClass = HandlerRawBuffer[4];
      desciptor.DevSubClass = HandlerRawBuffer[5];
      desciptor.DevProt = HandlerRawBuffer[6];
      desciptor.MaxPackSize0 = HandlerRawBuffer[7];
      desciptor.IdVendor = (UInt16)(HandlerRawBuffer[9] << 8 | HandlerRawBuffer[8]);
      desciptor.IdProduct = (UInt16)(HandlerRawBuffer[11] << 8 | HandlerRawBuffer[10]);
      desciptor.BcdDev = (UInt16)(HandlerRawBuffer[13] << 8 | HandlerRawBuffer[12]);
      desciptor.IManuf = HandlerRawBuffer[14];
      desciptor.IProduct = HandlerRawBuffer[15];
      desciptor.ISerNr = HandlerRawBuffer[16];
      desciptor.NumConfig = HandlerRawBuffer[17];
    }

    // Convert COM/Interop exception to .NET exception
    private void MapInteropException(ExternalException ex)
    {
      switch (ex.ErrorCode)
      {
        // VISA status for a missing resource becomes NO_SUCH_DEVICE; everything unlisted becomes
        // GENERIC_ERR.
        case (int)ViStatus.ERROR_RSRC_NFOUND:
          throw new DFU_DeviceException(DFU_DeviceException.Code.NO_SUCH_DEVICE, ex.Message);
        case unchecked((int)0xBFFF0200):
          throw new DFU_DeviceException(DFU_DeviceException.Code.ENDPOINT_STALL_ERR, ex.Message);
        default:
          throw new DFU_DeviceException(DFU_DeviceException.Code.GENERIC_ERR, ex.Message);
      }
    }

    private void QueryUSB_LangIdDescript(ref USB_LangIdDescript desciptor)
    {
      UInt16 responseSize = 0;
      try
      {
        Visa.UsbControlIn(((short)USB_RequestType.REQTYPE_IN | (short)USB_RequestType.REQTYPE_STD | (short)USB_RequestType.REQTYPE_DEVICE), (byte)USB_StandardRequest.GET_DESCRIPTOR,
            (UInt16)((int)USB_DescriptorType.STRING << 8), 0, USB_LANG_ID_DESCRIPTOR_SIZE, HandlerRawBuffer, out responseSize);
      }
      catch (ExternalException visaEx)
      {
        MapInteropException(visaEx);
      }
      if (responseSize != USB_LANG_ID_DESCRIPTOR_SIZE)
      {
        throw new DFU_DeviceException(DFU_DeviceException.Code.RESPONSE_LENGTH_UNEXPECTED);
      }

      if (HandlerRawBuffer[1] != (byte)USB_DescriptorType.STRING)
      {
        throw new DFU_DeviceException(DFU_DeviceException.Code.RESPONSE_TYPE_UNEXPECTED);
      }

      // Interpret output data into C structures
      desciptor.Header.Size = HandlerRawBuffer[0];
      desciptor.Header.Type = HandlerRawBuffer[1];
      desciptor.ID = (UInt16)(HandlerRawBuffer[3] << 8 | HandlerRawBuffer[2]);
    }

    private byte QueryStringDescriptorLen(byte index, UInt16 langId)
    {
      UInt16 responseSize = 0;
      try
      {
        // Only 2 bytes are requested so the length byte can be read before the full fetch.
        Visa.UsbControlIn(((short)USB_RequestType.REQTYPE_IN | (short)USB_RequestType.REQTYPE_STD | (short)USB_RequestType.REQTYPE_DEVICE), (byte)USB_StandardRequest.GET_DESCRIPTOR,
            (UInt16)(((int)USB_DescriptorType.STRING << 8) | index), langId, 2, HandlerRawBuffer, out responseSize);
      }
      catch (ExternalException visaEx)
      {
        MapInteropException(visaEx);
      }
      if (responseSize != 2)
      {
        throw new DFU_DeviceException(DFU_DeviceException.Code.RESPONSE_LENGTH_UNEXPECTED);
      }

      if (HandlerRawBuffer[1] != (byte)USB_DescriptorType.STRING)
      {
        throw new DFU_DeviceException(DFU_DeviceException.Code.RESPONSE_TYPE_UNEXPECTED);
      }
      return (byte)HandlerRawBuffer[0];
    }

    /// <summary>
    /// Reads the language ID, then the descriptor's length, then the full descriptor with that
    /// length and language.
    /// </summary>
    private string QueryStringDescriptor(byte strIndex)
    {
      USB_LangIdDescript langHeader = new USB_LangIdDescript();
      QueryUSB_LangIdDescript(ref langHeader);

      byte length = QueryStringDescriptorLen(strIndex, langHeader.ID);

      UInt16 responseSize = 0;
      try
      {
        Visa.UsbControlIn(((short)USB_RequestType.REQTYPE_IN | (short)USB_RequestType.REQTYPE_STD | (short)USB_RequestType.REQTYPE_DEVICE), (byte)USB_StandardRequest.GET_DESCRIPTOR,
            (UInt16)(((int)USB_DescriptorType.STRING << 8) | strIndex), langHeader.ID, length, HandlerRawBuffer, out responseSize);
      }
      catch (ExternalException visaEx)
      {
        MapInteropException(visaEx);
      }
      // The received size must equal the descriptor's own length byte, so a truncated reply
      // throws.
      if (responseSize != (byte)HandlerRawBuffer[0])
      {
        throw new DFU_DeviceException(DFU_DeviceException.Code.RESPONSE_LENGTH_UNEXPECTED);
      }
      // The first two bytes are length and type; the rest is UTF-16LE text, so a 10-byte
      // descriptor yields 4 characters.
      return Encoding.Unicode.GetString(HandlerRawBuffer, 2, responseSize - 2);
    }
  }
}
