using System; 

namespace Thorlabs.PMGUI.BaseDevice
{
    //for naming conventions of classes see:
    //https://msdn.microsoft.com/en-us/library/ms229045(v=vs.110).aspx

    [AttributeUsage(AttributeTargets.Property)]
    public class ExParamAttribute : Attribute
    {
        /// <summary>
        /// Flags choosing whether the marked property appears in settings info and monitoring.
        /// </summary>
        public bool UseForSettingsInfo { get; set; }
        public bool UseForMonitoring { get; set; }
    }
}
