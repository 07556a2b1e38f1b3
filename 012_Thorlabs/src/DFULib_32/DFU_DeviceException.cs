/*
 * Defines the exception raised for DFU device communication failures, carrying one Code value and
 * a message built from that code's Description attribute. The message table is filled once, when
 * the class is first used, by reading each Code member's attribute through reflection and storing
 * the texts in value order. Both constructors look the code up in that table, and the second also
 * appends caller-supplied detail in parentheses.
 */
using System;
using System.ComponentModel;

namespace Thorlabs.DFULib_32
{
    /// <summary>
    /// Exception to encapsulate any communication error,
    /// </summary>
    public class DFU_DeviceException : Exception
    {
        /// <summary>
        /// Codes describing the reason for the exception
        /// </summary>
        public enum Code
        {
            /// <summary>
            /// Members take consecutive values from 0, and the message table is indexed by
            /// (int)code. New members must keep the values contiguous and carry a Description
            /// attribute, because the table build reads element [0] of each member's attributes and
            /// would throw at type initialisation without one.
            /// </summary>
            [Description("Device already detached from USB controller")]
            SUCCESS = 0,
            [Description("GetStatus request not followed by transition to DFU error state")]
            DEVICE_IN_ERR,
            [Description("Device already in firmware update mode")]
            DEVICE_IN_STATE,
            [Description("Memory address is of none of recognized types")]
            MEM_ADDR_NOT_RECOGNIZED,
            [Description("GetStatus request is not followed by transition of device state to on of required DFU states")]
            STATE_TRANSITION_FAILED,
            [Description("Memory address counter exceeded the memory len buffer")]
            MEM_ADDR_EXCEEDED_BUF_LEN,
            [Description("Memory erase command unsupported in given memory address region")]
            FEAT_ADDR_NOT_SUPPORTED_ERR,
            [Description("Flash memory buffer can not be erased because single sector data is wrong")]
            FLASH_SECTOR_ERASE_FAIL,
            [Description("Abort called when device not in DFU_DNLOAD_SYNC, DFU_DNLOAD_IDLE, or DFU_UPLOAD_IDLE state")]
            ABORT_CALL_DEVICE_IN_STATE_ERR,
            [Description("Memory buffer can not be erased because single sector erase failed")]
            FLASH_CLEAR_SECTOR_ERR,

            [Description("Response param field known range error. Unknown state of attribute")]
            RESPONSE_PARAM_RANGE_ERR,
            [Description("Response returned by the device has different length then queried")]
            RESPONSE_LENGTH_UNEXPECTED,
            [Description("Response type differs from query returned by the device")]
            RESPONSE_TYPE_UNEXPECTED,


            [Description("Could not find any DFU device with given PID/VID")]
            NO_SUCH_DEVICE,


            [Description("Inner error - Not recognized error state of the device")]
            GENERIC_ERR,
            [Description("Endpoint requested action unsupported/not recognised by the device")]
            ENDPOINT_STALL_ERR
        }

        /// <summary>
        /// Code passed at construction
        /// </summary>
        public Code ExcCode { get; }

        /// <summary>
        /// The [Description] text of each code, indexed by the code's value.
        /// </summary>
        private static readonly String[] enDescription = Array.ConvertAll((Code[])Enum.GetValues(typeof(Code)),
            c => ((DescriptionAttribute)typeof(Code).GetField(c.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false)[0]).Description);

        /// <summary>
        /// Use one of the predefuiend codes to construct an exception
        /// </summary>
        /// <param name="code">A code form the list in the Code enumeration field</param>
        public DFU_DeviceException(Code code) : base(enDescription[(int)code])
        {
            // The code is kept alongside the message so handlers can switch on it instead of
            // parsing text.
            ExcCode = code;
        }

        /// <summary>
        /// This constructor adds context to the looked-up text: NO_SUCH_DEVICE with str "x" gives
        /// the message "Could not find any DFU device with given PID/VID (x)".
        /// </summary>
        public DFU_DeviceException(Code code, string str) :
            base(enDescription[(int)code] + " (" + str + ")")
        {
            ExcCode = code;
        }
    }
}
