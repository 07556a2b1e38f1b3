using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Prism.Events;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Contracts.Events;
using Thorlabs.PMGUI.Devices.ViewModels;
using Thorlabs.PMGUI.SharedResources;
using Thorlabs.PMGUI.ViewModels;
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

    // 018: the settings a device shows, found through its [DeviceInfo] types, and the auto-connect list kept between starts.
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

        [Fact]
        public void AutoConnectDevicesComeBackFromTheSettingsFileUnderTheNameTheModuleGivesThem()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "<ArrayOfAnyType/>");
                var events = new EventAggregator();
                var manager = new SettingsManager(events, new Messenger());
                manager.LoadSettings(path);
                var saved = new AutoConnectDevices { UniqueIdentifier = "None", EnableAutoConnect = false, SearchNetDevices = true, LastConnectedIPorHostName = "pm-host" };
                saved.FullClassNameWithDll = typeof(AutoConnectDevices).ToString() + "," + typeof(AutoConnectDevices).Assembly.GetName().Name;
                saved.ResourceNames.Add("USB0::0x1313::0x8072::P001::INSTR");
                saved.LastUsedNetworkDevices.Add("TCPIP0::pm-host::INSTR");
                events.GetEvent<SaveSettings>().Publish(saved);
                manager.SaveSettings();

                var nextStart = new EventAggregator();
                object loaded = null;
                nextStart.GetEvent<UpdateSettings>().Subscribe(payload => loaded = payload);
                new SettingsManager(nextStart, new Messenger()).LoadSettings(path);

                var devices = Assert.IsType<AutoConnectDevices>(Assert.Single(Assert.IsType<List<object>>(loaded)));
                Assert.False(devices.EnableAutoConnect);
                Assert.True(devices.SearchNetDevices);
                Assert.Equal("pm-host", devices.LastConnectedIPorHostName);
                Assert.Equal(new[] { "USB0::0x1313::0x8072::P001::INSTR" }, devices.ResourceNames);
                Assert.Equal(new[] { "TCPIP0::pm-host::INSTR" }, devices.LastUsedNetworkDevices);
                Assert.Empty(devices.EmptySerialConnections);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
