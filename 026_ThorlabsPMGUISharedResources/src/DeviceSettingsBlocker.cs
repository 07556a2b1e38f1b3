/*
 * Keeps a per-device count of outstanding block requests and reports whether the settings of the
 * currently selected device may be edited. The constructor subscribes to three Prism events: a
 * device change, a list of devices being blocked, and a list of devices being unblocked. All three
 * handlers share the connectedDevices counters and one settingsInfo object. That object is passed
 * as the sender of SettingsChanged. Blocking raises the event when a device's count becomes 1 and
 * that device is selected, unblocking when the count returns to 0, and a device change always
 * raises it.
 */
using System;
using System.Windows;
using Thorlabs.PMGUI.BaseDevice;
using Prism.Events;
using Thorlabs.PMGUI.Contracts.Events;
using System.Collections.Generic;
using Prism.Logging;

namespace Thorlabs.PMGUI.SharedResources {
    public class DeviceSettingsBlocker {
        #region Private Fields

        private IEventAggregator eventAggregator;
        private IMessenger logger;

        /// <summary>
        /// Holds one entry per blocked device name with a positive counter; an entry is removed as
        /// soon as its counter drops to zero.
        /// </summary>
        private List<DeviceBlockerItem> connectedDevices;
        /// <summary>
        /// The same instance is mutated and sent with every SettingsChanged, so listeners always
        /// see the latest source and enable flag.
        /// </summary>
        private SettingsInfo settingsInfo;
        #endregion

        #region Public Constructors

        public DeviceSettingsBlocker(IEventAggregator eventAggregator, IMessenger logger) {
            if (eventAggregator == null) {
                throw new ArgumentNullException("EventAggregator parameter has no valid object.");
            }
            if (logger == null) {
                throw new ArgumentNullException("Logger parameter has no valid object.");
            }

            this.eventAggregator = eventAggregator;
            this.logger = logger;
            settingsInfo = new SettingsInfo();
            connectedDevices = new List<DeviceBlockerItem>();

            // GetEvent results are null-checked, so a missing event type just leaves that handler
            // unsubscribed.
            var devEvent = eventAggregator.GetEvent<DeviceChange>();
            if (devEvent != null) {
                devEvent.Subscribe(DeviceChangeMethod);
            }
            var blockEvent = eventAggregator.GetEvent<DeviceSettingsBlocked>();
            if (blockEvent != null) {
                blockEvent.Subscribe(DeviceSettingsBlockedMethod);
            }
            var unblockEvent = eventAggregator.GetEvent<DeviceSettingsUnlocked>();
            if (unblockEvent != null) {
                unblockEvent.Subscribe(DeviceSettingsUblockedMethod);
            }
        }
        /// <summary>
        /// Settings default to enabled and are disabled only if the new source's CustomName has a
        /// counter above zero. For example, a device blocked twice (counter 2) yields
        /// EnableSettings false when selected. A null source leaves settings enabled and still
        /// raises the event.
        /// </summary>
        public void DeviceChangeMethod(object newSource) {
            settingsInfo.Source = newSource;
            settingsInfo.EnableSettings = true;
            if (settingsInfo.Source != null) {
                for (int i = 0; i < connectedDevices.Count; i++) {
                    if (connectedDevices[i].DeviceName.Equals((settingsInfo.Source as IBaseDevice).CustomName)) {
                        if (connectedDevices[i].BlockerCounter > 0) {
                            settingsInfo.EnableSettings = false;
                        }
                    }
                }
            }
            SettingsChanged?.Invoke(settingsInfo, EventArgs.Empty);
        }
        /// <summary>
        /// Each name in the list, duplicates included, adds one block. An unknown name gets a new
        /// entry starting at 1.
        /// </summary>
        public void DeviceSettingsBlockedMethod(List<string> devices) {
            foreach (string device in devices) {

                bool found = false;
                for (int i = 0; i < connectedDevices.Count; i++) {
                    if (device.Equals(connectedDevices[i].DeviceName)) {
                        found = true;
                        connectedDevices[i].BlockerCounter++;
                        // Only the first block of a device changes what the user sees; later
                        // blocks just raise the count.
                        if (connectedDevices[i].BlockerCounter == 1) {
                            if (settingsInfo.Source != null)
                                if ((settingsInfo.Source as IBaseDevice).CustomName.Equals(device)) {
                                    settingsInfo.EnableSettings = false;
                                    SettingsChanged?.Invoke(settingsInfo, EventArgs.Empty);
                                }
                        }
                        // Names are unique in the list, so the search stops at the first match.
                        break;
                    }
                }
                if (!found) {
                    connectedDevices.Add(new DeviceBlockerItem() { DeviceName = device, BlockerCounter = 1 });
                    if (settingsInfo.Source != null)
                        if ((settingsInfo.Source as IBaseDevice).CustomName.Equals(device)) {
                            settingsInfo.EnableSettings = false;
                            SettingsChanged?.Invoke(settingsInfo, EventArgs.Empty);
                        }
                }
            }
        }
        /// <summary>
        /// Each name removes one block; names with no entry are ignored. A device blocked twice
        /// needs two unblocks before its settings are re-enabled and its entry is removed.
        /// </summary>
        public void DeviceSettingsUblockedMethod(List<string> devices) {
            foreach (string device in devices) {
                // An exception for one device is swallowed and processing continues with the next
                // name.
                try {
                    for (int i = 0; i < connectedDevices.Count; i++) {
                        if (device.Equals(connectedDevices[i].DeviceName)) {
                            connectedDevices[i].BlockerCounter--;
                            if (connectedDevices[i].BlockerCounter == 0) {
                                if (settingsInfo.Source != null)
                                    if ((settingsInfo.Source as IBaseDevice).CustomName.Equals(connectedDevices[i].DeviceName)) {
                                        settingsInfo.EnableSettings = true;
                                        SettingsChanged?.Invoke(settingsInfo, EventArgs.Empty);
                                    }
                                // Removing here is fine because the break right after stops the
                                // indexed loop.
                                connectedDevices.RemoveAt(i);
                            }
                            break;
                        }
                    }
                } catch {
                }
            }
        }
        #endregion

        #region Public Events

        /// <summary>
        /// Raised with settingsInfo as sender and empty arguments.
        /// </summary>
        public event EventHandler SettingsChanged;

        #endregion
    }
}
