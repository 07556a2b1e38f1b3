/*
 * Pairs a unit's name and resource key with the text shown for it. Only DisplayUnit notifies
 * bindings, and only when the new text differs from the stored one.
 */
using System;
using Prism.Mvvm;
using System.Windows.Controls;
using WPFLocalizeExtension.Engine;

namespace Thorlabs.PMGUI.SharedResources {
    public class DisplayString : BindableBase {
        #region Private Fields

        private string displayUnit = string.Empty;
        #endregion

        #region Public Properties

        public string UnitName { get; set; }
        public string UnitKey { get; set; }

        public string DisplayUnit {
            get { return displayUnit; }
            set {
                if (!displayUnit.Equals(value)) {
                    displayUnit = value;
                    RaisePropertyChanged("DisplayUnit");
                }
            }
        }
        #endregion
    }
}
