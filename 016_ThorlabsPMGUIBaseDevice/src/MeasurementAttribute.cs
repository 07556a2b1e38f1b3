/*
 * Property-level attribute that describes a measurement by name, binding, unit and types. Range
 * defaults to empty text, and UseForMonitoring and UseForMeasurementView both default to true
 * unless set.
 */
using System;

namespace Thorlabs.PMGUI.BaseDevice
{
    /// <summary>
    /// Find all settings and measurements with reflection.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class MeasurementAttribute : Attribute
    {
        public string Name { get; set; }
        public string Binding { get; set; }
        public string Unit { get; set; }
        public string Range { get; set; } = "";
        public bool UseForMonitoring { get; set; } = true;
        public bool UseForMeasurementView { get; set; } = true;
        public Type PropertyType { get; set; }
        public Type ClassType { get; set; }
    }
}
