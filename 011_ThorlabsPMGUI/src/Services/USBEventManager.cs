namespace Thorlabs.PMGUI.Services {
	using System;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Usb devices plug in / out event manager
	/// </summary>
	public static class USBEventManager {
		// Event that is sent by USB device
		public const Int32 DeviceArrivedEventID = 0x8000; // Usb device was plugged in
		public const Int32 DeviceRemovedEventID = 0x8004; // Usb device was removed
		/// <summary>
		/// Window message whose wParam carries the arrival or removal codes above.
		/// </summary>
		public const Int32 DeviceChangedEventTypeID = 0x0219; // Something changed
		public const Int32 DeviceInterfaceID = 5; // What do we care about? Device interface messages.

		// This GUID is for all USB serial host PnP drivers, but you can replace it 
		// with any valid device class guid.
		private static readonly Guid deviceInterfaceGUID =
											new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");
		// Register recipient of usb event messages.
		private static readonly IDictionary<IntPtr, IntPtr> registeredRecipient =
											new Dictionary<IntPtr, IntPtr>();
		/// <summary>
		/// Registeres recipient to receive device notification fro given recipient.
		/// The recipient can be form or service.
		/// This function uses deviceInterfaceGUID as device class guid.
		/// </summary>
		/// <param name="recipient">Recipient that will receive notifications.</param>
		/// <returns>True on success, otherwise false.</returns>
		public static bool RegisterDeviceNotificationRecipient(IntPtr recipient) {
			Boolean result = true;
			try {
				// Set filter for device class
				DevBroadcastDeviceinterface devBroadcastDeviceInterface = new DevBroadcastDeviceinterface 
				{
					DeviceType = (int) USBEventManager.DeviceInterfaceID,
					Reserved = 0,
					ClassGuid = USBEventManager.deviceInterfaceGUID,
					Name = 0
				};

				// Size must be set after the other fields and before the structure is copied,
				// because the native call reads it to know how much of the filter is valid.
				devBroadcastDeviceInterface.Size = Marshal.SizeOf(devBroadcastDeviceInterface);

				// Get the handle
				IntPtr p_devBouadcastDeviceInterface = Marshal.AllocHGlobal(devBroadcastDeviceInterface.Size);
				// The buffer is fresh from AllocHGlobal, so there is no old structure in it that
				// needs deleting first.
				Marshal.StructureToPtr(devBroadcastDeviceInterface, p_devBouadcastDeviceInterface, true); // true means fDeleteOld
				// A recipient is registered at most once; a second call returns false and keeps
				// the first notification handle.
				if (!USBEventManager.registeredRecipient.ContainsKey(recipient)) {
					IntPtr notificationHandle = NativeMethods.RegisterRecipient(recipient, p_devBouadcastDeviceInterface, 0);
					// The filter is only needed during the native call, so it is freed straight
					// after registering.
					Marshal.FreeHGlobal(p_devBouadcastDeviceInterface);
					// A zero handle means registration failed; the recipient is then not recorded
					// and the method still returns true.
					if (IntPtr.Zero != notificationHandle)
						USBEventManager.registeredRecipient.Add(recipient, notificationHandle);
				} else {
					result = false;
					// The exception is caught just below, so callers only ever see false, never
					// the exception.
					throw new Exception("USB EventManager:\nRecipient allready registered.");
				}
			} catch (Exception) {
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Unregisteres recipient to receive device notification fro given recipient.
		/// The recipient can be form or service.
		/// </summary>
		/// <returns>True on success, otherwise false.</returns>
		public static bool UnregisterDeviceNotificationRecipient(IntPtr recipient) {
			Boolean result = true;
			try {
				IntPtr notificationHandle;
				// Unregistering a recipient that was never registered does nothing and still
				// returns true.
				if (USBEventManager.registeredRecipient.TryGetValue(recipient, out notificationHandle)) {
					NativeMethods.UnregisterRecipient(notificationHandle);
					USBEventManager.registeredRecipient.Remove(recipient);
				}
			} catch (Exception) {
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Own data structure with GUID added
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class DevBroadcastDeviceinterface {
			public Int32 Size;
			public Int32 DeviceType;
			public Int32 Reserved;
			public Guid ClassGuid;
			public Int16 Name;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public class DevBroadcastDeviceinterface_1 {
			public Int32 Size;
			public Int32 DeviceType;
			public Int32 Reserved;
			public Guid ClassGuid;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
			public Char[] Name;
		}

		[StructLayout(LayoutKind.Sequential)]
		public class DevBroadcast {
			public Int32 Size;
			public Int32 DeviceType;
			public Int32 Reserved;
		}

		internal class NativeMethods {
			private const string nativeLibrary = "user32.dll";

			[DllImport(nativeLibrary, EntryPoint = "RegisterDeviceNotification", SetLastError = true, CharSet = CharSet.Ansi)]
			public static extern IntPtr RegisterRecipient(IntPtr recipient, IntPtr notificationFilter, Int32 flags);

			[DllImport(nativeLibrary, EntryPoint = "UnregisterDeviceNotification", SetLastError = true, CharSet = CharSet.Ansi)]
			public static extern Boolean UnregisterRecipient(IntPtr notificationHandle);
		}

		private delegate IntPtr USBEventHandler(IntPtr notification, Int32 eventTypeID, IntPtr eventID, IntPtr lparam, ref Boolean handled);
	}
}
