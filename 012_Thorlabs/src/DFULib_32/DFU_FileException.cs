using System;

namespace Thorlabs.DFULib_32
{
    /// <summary>
    /// Exception thrown in case of DFU file access issues
    /// </summary>
    public class DFU_FileException : Exception
    {
        /// <summary>
        /// Possible DFU file error codes
        /// </summary>
        public enum Code
        {
            /// <summary>
            /// Each value is used as an index into enDescription, so every new code needs a
            /// matching string at the same position.
            /// </summary>
            DFU_PATH_INVALID = 0
        };

        /// <summary>
        /// The error code of this exception
        /// </summary>
        public Code ExcCode { get; }

        /// <summary>
        /// The constructor called with error code
        /// </summary>
        public DFU_FileException(Code code) : base(enDescription[(int)code])
        {
        }

        /// <summary>
        /// The descriptions of error codes
        /// </summary>
        static readonly string[] enDescription =
        {
            "Given path for DFU file invalid"
        };
    }
}
