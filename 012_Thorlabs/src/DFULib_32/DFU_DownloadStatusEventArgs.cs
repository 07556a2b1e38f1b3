using System;

namespace Thorlabs.DFULib_32
{
    /// <summary>
    /// The state of current download operation
    /// </summary>
    public class DFU_DownloadStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Possible states of a DFU download operation
        /// </summary>
        public enum DownloadState
        {
            /// <summary>
            /// Each value is used as an index into enDescription. MANIFEST sits between DOWNLOAD
            /// and COMPLETE, so both lists must change together.
            /// </summary>
            INIT,
            WAIT_FOR_BOOT_TO_BOOTLOADER,
            PREPARE_DOWNLOAD,
            DOWNLOAD,
            MANIFEST,
            COMPLETE,
            ABORT,
            ERROR
        };

        /// <summary>
        /// The current download state
        /// </summary>
        public DownloadState State { get; }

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
        public DFU_DownloadStatusEventArgs(Exception ex)
        {
            // The error constructor leaves Message null, so ToString prints the exception instead.
            State = DownloadState.ERROR;
            Message = null;
            Ex = ex;
        }

        /// <summary>
        /// The constructor called in download state update
        /// </summary>
        public DFU_DownloadStatusEventArgs(DownloadState state)
        {
            State = state;
            // An undefined value leaves Message null and keeps the array index within range.
            if (Enum.IsDefined(typeof(DownloadState), state))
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
                return "DFU device download error: " + Ex.ToString();
            }
            return "DFU device download state: " + Message;
        }

        /// <summary>
        /// The descriptions of intermediate states
        /// </summary>
        static readonly string[] enDescription =
        {
             "Init DFU device download",
             "Wait for device to enter bootloader",
             "Prepare the DFU file download",
             "Download DFU file to device", 
             "Wait for device to manifest new firmware",
             "Download DFU file to device complete", 
             "User abort the download operation",
             "Error during DFU device download reported"
        };
    }
}
