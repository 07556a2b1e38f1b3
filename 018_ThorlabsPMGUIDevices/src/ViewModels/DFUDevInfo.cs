/*
 * Holds one entry in a list of devices reported through the DFU library: plain text details, the
 * resource name and the raw found-device event data. Only Selected, Successfull and Failed raise
 * change notifications, so a bound view updates as soon as any of those three flags is set.
 */
using Prism.Mvvm;
using Thorlabs.DFULib_32;

namespace Thorlabs.PMGUI.Devices.ViewModels
{
    public class DFUDevInfo : BindableBase
    {
        #region Members

        public string Product { get; set; }
        public string Serialnumber { get; set; }
        public string Version { get; set; }

        public string ResourceName { get; set; }

        public DFU_DeviceFoundEventArgs DFUDev { get; set; }

        private bool selected = false;
        public bool Selected
        {
            get { return selected; }
            set { selected = value; RaisePropertyChanged("Selected"); }
        }

        private bool successfull = false;
        public bool Successfull
        {
            get { return successfull; }
            set { successfull = value; RaisePropertyChanged("Successfull"); }
        }

        private bool failed = false;
        public bool Failed
        {
            get { return failed; }
            set { failed = value; RaisePropertyChanged("Failed"); }
        }

        /// <summary>
        /// Progress is a plain auto-property, so assigning it raises no change notification for
        /// bound views.
        /// </summary>
        public double Progress { get; set; }

        #endregion Members
    }
}
