using System;

namespace DorroTia
{
    public class StorageDeviceEventArgs : EventArgs
    {
        /// <summary>
        /// Starts at the enum's default value until a handler assigns it.
        /// </summary>
        public StorageDeviceSelectorEventResponse EventResponse { get; set; }
    }

    /// <summary>
    /// Contains all basic event arguments were need.
    /// </summary>
    public class StorageDevicePromptEventArgs : EventArgs
    {
        /// <summary>
        /// False unless explicitly set.
        /// </summary>
        public bool PromptForDevice { get; set; }
    }
}
