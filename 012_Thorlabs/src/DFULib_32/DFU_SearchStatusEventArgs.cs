using System;

namespace Thorlabs.DFULib_32
{
    /// <summary>
    /// The state of current search operation
    /// </summary>
    public class DFU_SearchStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Possible states of a DFU search operation
        /// </summary>
        public enum SearchState
        {
            /// <summary>
            /// Each value is used as an index into enDescription, so the order and count of the two
            /// must stay in step.
            /// </summary>
            INIT,
            TEST_TL_DESCRIPT,
            ENABLE_DFU_USING_TL_DESCRIPT,
            WAIT_REENUMERATION_WITH_DFU_INTERFACE,
            SEARCH_DFU_MODE,
            BRING_TO_RUNTIME,
            WAIT_FOR_REENUMERATION_WITH_DFU_RUNTIME,
            SEARCH_FOR_RUNTIME,
            COMPLETE,
            ABORT,
            ERROR
        };

        /// <summary>
        /// The current search state
        /// </summary>
        public SearchState State { get; }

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
        public DFU_SearchStatusEventArgs(Exception ex)
        {
            // The error constructor leaves Message null, so ToString prints the exception instead.
            State = SearchState.ERROR;
            Message = null;
            Ex = ex;
        }

        /// <summary>
        /// The constructor called in search state update
        /// </summary>
        public DFU_SearchStatusEventArgs(SearchState state)
        {
            State = state;
            // An undefined value leaves Message null and keeps the array index within range.
            if (Enum.IsDefined(typeof(SearchState), state))
            {
                Message = enDescription[(int)state];
            }
            // Ex stays null here, which ToString uses to choose the state text.
            Ex = null;
        }


        /// <summary>
        /// Overridden method for debug output on console
        /// </summary>
        public override string ToString()
        {
            // A non-null exception takes priority over the state message.
            if (Ex != null)
            {
                return "DFU device search error: " + Ex.ToString();
            }
            return "DFU device search state: " + Message;
        }

        /// <summary>
        /// The descriptions of intermediate states
        /// </summary>
        static readonly string[] enDescription =
        {
             "Init DFU device search",
             "Test if we have to enable DFU for Thorlabs devices first",
             "Enable Thorlabs device DFU interface",
             "Wait until Thorlabs device booted with DFU interface",
             "Search for any devices in bootloader",
             "Try to boot all devices to application",
             "Wait until all devices booted to application",
             "Search for DFU devices in Runtime mode",
             "Search for DFU devices complete", 
             "User abort the search operation",
             "Error during DFU device search reported"
        };
    }
}
