using System;

namespace Thorlabs.DFULib_32
{
    /// <summary>
    /// The state of current upload operation
    /// </summary>
    public class DFU_UploadStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Possible states of a DFU upload operation
        /// </summary>
        public enum UploadState
        {
            /// <summary>
            /// Each value is used as an index into enDescription, so the order and count of the two
            /// must stay in step.
            /// </summary>
            INIT,
            WAIT_FOR_BOOT_TO_BOOTLOADER,
            PREPARE_UPLOAD,
            UPLOAD,
            COMPLETE,
            ABORT,
            ERROR
        };

        /// <summary>
        /// The current upload state
        /// </summary>
        public UploadState State { get; }

        /// <summary>
        /// In case of error the reason exception
        /// </summary>
        public Exception Ex { get; }

        /// <summary>
        /// In case of state well known message for debugging console
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// The constructor called with error
        /// </summary>
        public DFU_UploadStatusEventArgs(Exception ex)
        {
            // The error constructor leaves Message null, so ToString prints the exception instead.
            State = UploadState.ERROR;
            Message = null;
            Ex = ex;
        }

        /// <summary>
        /// The constructor called in upload state update
        /// </summary>
        public DFU_UploadStatusEventArgs(UploadState state)
        {
            State = state;
            // An undefined value leaves Message null and keeps the array index within range.
            if (Enum.IsDefined(typeof(UploadState), state))
            {
                Message = enDescription[(int)state];
            }
            Ex = null;
        }


        /// <summary>
        /// Overridden method for debug output on console
        /// </summary>
        public override string ToString()
        {
            if (Ex != null)
            {
                // A non-null exception takes priority over the state message.
                return "DFU device upload error: " + Ex.ToString();
            }
            return "DFU device upload state: " + Message;
        }

        /// <summary>
        /// The descriptions of intermediate states
        /// </summary>
        static readonly string[] enDescription =
        {
             "Init DFU device upload",
             "Wait for device to enter bootloader",
             "Prepare the DFU file upload",
             "Upload DFU file from device", 
             "Upload DFU file from device complete", 
             "User abort the upload operation",
             "Error during DFU device upload reported"
        };
    }
}
