using System;

namespace Thorlabs.DFULib_32
{
    /// <summary>
    /// The Interaction event of an DFU operation requiring user confirmation
    /// </summary>
    public class DFU_ProcessUserInteractionEventArgs : EventArgs
    {
        /// <summary>
        /// Possible user interactions of a DFU upload operation
        /// </summary>
        public enum InteractionType
        {
            /// <summary>
            /// Each value is used as an index into enDescription, so new types need a string at the
            /// same position.
            /// </summary>
            UPLOAD_MAYBE_CORRUPT_FW,
            UPLOAD_NO_DFU_MODE_DEVICE_FOUND,
            UPLOAD_TO_MANY_DFU_MODE_DEVICE_FOUND,
        };

        /// <summary>
        /// The current interaction required by user
        /// </summary>
        public InteractionType Type { get; }

        /// <summary>
        /// The constructor called to request user interaction
        /// </summary>
        public DFU_ProcessUserInteractionEventArgs(InteractionType type)
        {
            Type = type;
        }

        /// <summary>
        /// Overridden method for debug output on console
        /// </summary>
        public override string ToString()
        {
            // Casted values outside the enum fall back to a generic text instead of indexing past
            // the array.
            if (Enum.IsDefined(typeof(InteractionType), Type))
            {
                return enDescription[(int)Type];
            }
            return "Unknown user interaction request";
        }

        /// <summary>
        /// The descriptions of array of possible user interactions
        /// </summary>
        static readonly string[] enDescription =
        {
            "Be aware the uploaded device firmware may be corrupt.",
            "Found noo device in DFU mode for upload.",
            "Found to many devices in DFU mode for upload."
        };
    }
}
