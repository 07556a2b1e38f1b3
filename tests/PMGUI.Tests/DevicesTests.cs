/*
 * Checks which settings the metadata analyser collects from a device object, expecting each result
 * as a pair of the [Settings] attribute and the object that owns the property. The device carries
 * a "Root" setting and four properties of the [DeviceInfo]-listed inner type. Only the root
 * setting and the inner settings of First and Shown should come back, in that order. Missing is
 * null, and Hidden is marked [ExParam] with UseForSettingsInfo = false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Devices.ViewModels;
using Xunit;

namespace PMGUI.Tests
{
    public class DevicesTestInner
    {
        [Settings(Name = "Inner")]
        public int Level { get; set; }
    }

    [DeviceInfo(ValidTypes = new[] { typeof(DevicesTestInner) })]
    public class DevicesTestDevice
    {
        [Settings(Name = "Root")]
        public int Range { get; set; }

        public DevicesTestInner First { get; set; } = new DevicesTestInner();

        public DevicesTestInner Missing { get; set; }

        [ExParam(UseForSettingsInfo = false)]
        public DevicesTestInner Hidden { get; set; } = new DevicesTestInner();

        [ExParam(UseForSettingsInfo = true)]
        public DevicesTestInner Shown { get; set; } = new DevicesTestInner();
    }

    // 018: the settings a device shows, found through its [DeviceInfo] types.
    public class DevicesTests
    {
        [Fact]
        public void SettingsAreCollectedFromTheDeviceAndItsValidSubObjectsOnly()
        {
            var device = new DevicesTestDevice();
            var found = new List<Tuple<SettingsAttribute, object>>();
            DeviceInfoMetadataAnalyser.GetPropertiesofObject(device, device, found);

            Assert.Equal(new[] { "Root", "Inner", "Inner" }, found.Select(f => f.Item1.Name));
            Assert.Equal(new object[] { device, device.First, device.Shown }, found.Select(f => f.Item2));
        }
    }
}
