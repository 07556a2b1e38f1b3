using System;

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
        public enum Code { NO_SUCH_DEVICE, GENERIC_ERR, RESPONSE_LENGTH_UNEXPECTED, ENDPOINT_STALL_ERR, RESPONSE_PARAM_RANGE_ERR, RESPONSE_TYPE_UNEXPECTED }

        /// <summary>
        /// Code passed at construction
        /// </summary>
        public Code ExcCode { get; }

        /// <summary>
        /// Null entries give the exception the base Exception default message; use the constructor
        /// taking a message for those codes.
        /// </summary>
        private static readonly String[] enDescription =
        {
            null,
            null,
            "Response length missmatch",
            null,
            "USB Response parameter out of range",
            "Respone type missmatch"
        };

        /// <summary>
        /// Use one of the predefuiend codes to construct an exception
        /// </summary>
        /// <param name="code">A code form the list in the Code enumeration field</param>
        public DFU_DeviceException(Code code) : base(enDescription[(int)code])
        {
            ExcCode = code;
        }

        /// <summary>
        /// Use one of the predefuiend codes to construct an exception
        /// </summary>
        /// <param name="code">A code form the list in the Code enumeration field</param>
        public DFU_DeviceException(Code code, String message) : base(message)
        {
            ExcCode = code;
        }
    }
}
