namespace Thorlabs.PMGUI.ViewModels
{
    using Prism.Logging;
    using Prism.Mvvm;
    using System;
    using System.Windows;
    using Thorlabs.PMGUI.BaseDevice;

    /// <summary>
    /// Stored through BaseSettings; the defaults below apply when nothing has been saved yet.
    /// </summary>
    [Serializable]
    public class ShellSettings : BaseSettings
    {
        public ShellSettings() { }

        /// <summary>
        /// Default window size of 1024 by 733; position and state default to zero and Normal.
        /// </summary>
        public double WindowHeight = 733;
        public double WindowWidth = 1024;
        public double WindowTop;
        public double WindowLeft;
        public WindowState WindowState;

        public string OpenFolderPath
        {
            get;
            set;
        }

        //folder path for exported images  
        public string FolderPath
        {
            get;
            set;
        }
        //folder path for Continuous Menu exported images  
        public string FolderPM400Path
        {
            get;
            set;
        }

        //folder path for Continuous Menu exported images  
        public string SaveImageFolderPath
        {
            get;
            set;
        }
    }
}
