/*
 * Plain data types: HelpSettings carries the persisted help options (language name, auto-update
 * flag and CSV separator keys) on top of BaseSettings, and StringKeyValueSelect is a bindable
 * option entry with a selection state and English and localized display texts.
 */
using System;
using System.Xml.Serialization;
using Prism.Mvvm;
using Thorlabs.PMGUI.BaseDevice;

namespace Thorlabs.PMGUI.Help.ViewModels
{
    /// <summary>
    /// Marked serializable with public settable properties, so each value is read and written as
    /// is.
    /// </summary>
    [Serializable]
    public class HelpSettings : BaseSettings
    {
        public string Language { get; set; }

        public bool AutoCheckUpdate { get; set; }
        public string ColumnSeparator { get; set; }
        public string DecimalSeparator { get; set; }       
    }

    public class StringKeyValueSelect : BindableBase
    {
        bool selected;
        public bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                // Raises a notification on every assignment, even when the value is unchanged.
                selected = value;
                RaisePropertyChanged("Selected");
            }
        }
        /// <summary>
        /// Stable identifier compared against stored settings; it raises no change notification.
        /// </summary>
        public string Key { get; set; }
        string usValue;
        public string USValue 
        {
            get
            {
                return usValue;
            }
            set
            {
                if(usValue == value)
                {
                    return;
                }
                usValue = value;
                RaisePropertyChanged("USValue");
            }
        }
        string customValue;
        public string CustomValue
        {
            get
            {
                return customValue;
            }
            set
            {
                if(customValue == value)
                {
                    return;
                }
                customValue = value;
                RaisePropertyChanged("CustomValue");
            }
        }
    }
}
