// Stands in for NI-VISA .NET (NationalInstruments.Visa.ResourceManager), which no registry serves:
// only the members the project calls. It opens a session by its VISA resource name.
using System;

namespace NationalInstruments.Visa
{
    public class ResourceManager
    {
        /// <summary>
        /// Opens a session for a resource such as "USB0::0x1313::0x8078::P0001234::INSTR". A USB
        /// resource gives a UsbSession; any other valid resource gives a plain Session. A name that
        /// is no VISA resource throws, as VISA does for an unknown resource.
        /// </summary>
        public Session Open(string resourceName)
        {
            if (string.IsNullOrEmpty(resourceName) || !resourceName.Contains("::"))
                throw new ArgumentException("VISA: invalid resource reference " + resourceName);
            if (resourceName.StartsWith("USB", StringComparison.OrdinalIgnoreCase))
                return new UsbSession(resourceName);
            return new Session(resourceName);
        }
    }
}
