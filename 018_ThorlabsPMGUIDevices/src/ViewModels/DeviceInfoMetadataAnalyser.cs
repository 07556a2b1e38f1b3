/*
 * Walks an object graph by reflection and collects every property-level SettingsAttribute, each
 * paired with the object that declares the property. The root's class-level DeviceInfoAttribute
 * decides which property values are followed. A property whose declared type exactly equals one of
 * its ValidTypes is read, and its value is scanned the same way with the same root, so ValidTypes
 * always come from the top-level object. GetDeviceInfoAttribute is the lookup used to find that
 * attribute.
 */
using System.Collections.Generic;
using System.Reflection;
using Thorlabs.PMGUI.BaseDevice;

namespace Thorlabs.PMGUI.Devices.ViewModels
{
	public static class DeviceInfoMetadataAnalyser
    {
        /// <summary>
        /// Get all Settings attributes
        /// </summary>
        /// <param name="source">object used as source</param>
        /// <param name="root">object for settings atributes</param>
        /// <param name="settingsAttributes">output List with all SettingsAttributes</param>
        public static void GetPropertiesofObject(object source, object root, List<System.Tuple<SettingsAttribute, object>> settingsAttributes)
        {
            //Get DeviceInfoAttribute

            System.Type type = root.GetType();
            object[] rawSourceAttributes = type.GetCustomAttributes(true);

            // Null when the root type has no DeviceInfoAttribute; then nothing is descended into
            // and only the direct SettingsAttributes of source are collected.
            DeviceInfoAttribute attribute = GetDeviceInfoAttribute(rawSourceAttributes);


            foreach (System.Reflection.PropertyInfo property in source.GetType().GetProperties())
            {
                ExParamAttribute exparameterAttr = null;
                var rawPropertyAttributes = property.GetCustomAttributes(true);
                //try to Get SettingsAttribute
                foreach (object propertyAttributes in rawPropertyAttributes)
                {
                    if (propertyAttributes is SettingsAttribute && propertyAttributes is SettingsAttribute)
                    {
                        SettingsAttribute attr = propertyAttributes as SettingsAttribute;
                        // Each SettingsAttribute on the property adds one entry with source as its
                        // owner. The list is only appended to here, so callers must empty it first
                        // if they want a fresh result.
                        settingsAttributes.Add(new System.Tuple<SettingsAttribute, object>(attr, source));
                    }

                    if (propertyAttributes is ExParamAttribute)
                    {
                        exparameterAttr = (ExParamAttribute)propertyAttributes;
                    }
                }
                
                //What types can contain a SettingsAttribute
                if (attribute != null && attribute.ValidTypes != null)
                {
                    for (int siteOfValidTypes = 0; siteOfValidTypes < attribute.ValidTypes.Length; siteOfValidTypes++)
                    {
                        if (property.PropertyType == attribute.ValidTypes[siteOfValidTypes])
                        {
                            //Get sub-variables
                            var propertyAccess = property.GetValue(source);
                            // Recursion is skipped for a null value, or when the property carries
                            // an ExParamAttribute whose UseForSettingsInfo is false. A property
                            // without ExParamAttribute is followed.
                            if (propertyAccess == null || ((exparameterAttr != null) && (exparameterAttr == null || !exparameterAttr.UseForSettingsInfo)))
                            {
                                // Both branches break, so the type scan ends at the first matching
                                // valid type.
                                break;
                            }
                            else
                            {
                                GetPropertiesofObject(propertyAccess, root, settingsAttributes);         //recursive call
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first DeviceInfoAttribute in the array, or null when none is present; an
        /// empty array also gives null.
        /// </summary>
        public static DeviceInfoAttribute GetDeviceInfoAttribute(object[] rawSourceAttributes)
        {
            foreach (object attribute in rawSourceAttributes)
            {
                if (attribute is DeviceInfoAttribute)
                {
                    return attribute as DeviceInfoAttribute;
                }
            }
            return null;
        }

    }
}
