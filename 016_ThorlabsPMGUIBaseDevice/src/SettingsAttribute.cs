/*
 * Property-level attribute that carries many display and binding options as strings, flags and
 * types, and can be sorted by Index through IComparable. Some strings default to empty text or to
 * the toggle labels "Left", "Center" and "Right". The constructor sets EnableDisabling to false
 * and Format to empty; the other members stay null or zero.
 */
using System;

namespace Thorlabs.PMGUI.BaseDevice
{
    /// <summary>
    /// Find all settings and measurements with reflection.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SettingsAttribute : Attribute, IComparable
    {
        public string Name { get; set; }
        public string Unit { get; set; }
        public string Binding { get; set; }
        public string BindingEnable { get; set; }
        public string BindingVisibility { get; set; }
        public string ControlType { get; set; }
        public string MethodToCall { get; set; }
        public string ResetMethodToCall { get; set; } = "";
        public string CancelMethodToCall { get; set; } = "";
        public string ToggleBtnLeft { get; set; } = "Left";
        public string ToggleBtnMiddle { get; set; } = "Center";
        public string ToggleBtnRight { get; set; } = "Right";
        public Type PropertyType { get; set; }
        public Type ClassType { get; set; }
        public string Node { get; set; }
        public string Source { get; set; }
        public bool EnableDisabling { get; set; }
        public int Index { get; set; }
        public string Mask { get; set; }
        public string Format { get; set; }
        public string DisplayPath { get; set; }
        public bool Saved { get; set; }
        public string WarningText { get; set; }
        public string WarningVisible { get; set; }
        public string MessageBoxText { get; set; }
        public string CalledMethodOnCancel { get; set; }
        public string OldValue { get; set; }
        public string MethodEnableCheckSettings { get; set; }
        public string MethodDisableCheckSettings { get; set; }
        public string TitleKey { get; set; }
        public string UnitsSource { get; set; }
        public string IsUpdated { get; set; }
        public string ToolTip { get; set; }

        public SettingsAttribute()
        {
            EnableDisabling = false;
            Format = string.Empty;
        }

        /// <summary>
        /// Sorting orders these attributes by ascending Index. o must be a SettingsAttribute:
        /// another type throws InvalidCastException, and null throws when its Index is read.
        /// </summary>
        public int CompareTo(object o)
        {
            SettingsAttribute stm = this;
            SettingsAttribute sto = (SettingsAttribute)o;
            return LogicalStringCompare(stm.Index, sto.Index);
        }

        /// <summary>
        /// A plain integer comparison that returns -1, 0 or 1. Equal indexes compare as 0, so
        /// sorting does not guarantee their relative order.
        /// </summary>
        private int LogicalStringCompare(int indexA, int indexB)
        {
            if (indexA < indexB)
                return -1;

            if (indexB < indexA)
                return 1;

            else if (indexB == indexA)
            {
                return 0;
            }
            return -1;
        }
    }
}
