/*
 * Drives one connected phone through the iTunesMobileDevice library. A subscription callback pairs
 * the device, opens its file service and notification proxy, and fills the static device
 * properties; the file methods then work through the AFC connection it stored. Connection state is
 * static, so every wrapper object shares one device. Native path strings are freed right after
 * each call, and copies move 64 KB chunks, raise progress per chunk and stop once
 * _cancelFileOperation is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ITMDWrapper;

public partial class CITMDWrapper
{
	private const int COPY_CHUNK_SIZE = 65536;

	private unsafe void OpenDeviceConnection()
	{
		try
		{
			// The delegate is kept in dnc so it stays reachable while native code holds the
			// function pointer made from it; a local would let the garbage collector free it.
			dnc = DeviceNotificationCallbackWorker;
			void* notification = null;
			NativeMethods.AMDeviceNotificationSubscribe((void*)Marshal.GetFunctionPointerForDelegate(dnc), 0u, 0u, 0u, &notification);
		}
		catch (DllNotFoundException ex)
		{
			// A missing iTunesMobileDevice.dll surfaces here, on the first call into it. The flag
			// lets callers tell this case apart from no device arriving.
			IsMobileDeviceDLLFailedToLoad = true;
			ReportException(ex);
		}
	}

	private unsafe void DeviceNotificationCallbackWorker(am_device_notification_callback_info* info)
	{
		DeviceConnectedEventArgs deviceConnectedEventArgs = new DeviceConnectedEventArgs();
		// Message 1 is handled as an arrival: the device is remembered, connected, paired if
		// needed and validated. Only a validated device gets its services started.
		if (info->msg == 1)
		{
			_connectedDevice = info->dev;
			NativeMethods.AMDeviceConnect(_connectedDevice);
			deviceConnectedEventArgs.PairingStatus = DevicePairingStatus.DevicePaired;
			// Pairing is attempted only when the device is not already paired. PairingStatus
			// starts as DevicePaired and is downgraded by the first step that fails.
			if (NativeMethods.AMDeviceIsPaired(_connectedDevice) != 1 && NativeMethods.AMDevicePair(_connectedDevice) != 0)
			{
				deviceConnectedEventArgs.PairingStatus = DevicePairingStatus.DevicePairingFailed;
			}
			else if (NativeMethods.AMDeviceValidatePairing(_connectedDevice) != 0)
			{
				deviceConnectedEventArgs.PairingStatus = DevicePairingStatus.DevicePairingValidationFailed;
			}
			else
			{
				NativeMethods.AMDeviceStartSession(_connectedDevice);
				uint handle = 0u;
				// Starting com.apple.afc2 first doubles as the jailbreak test: success sets the
				// flag, and failure falls back to com.apple.afc on the same handle.
				_deviceIsJailBreaked = NativeMethods.AMDeviceStartService(_connectedDevice, NativeMethods.CFSTR("com.apple.afc2"), &handle, null) == 0;
				if (!_deviceIsJailBreaked)
				{
					NativeMethods.AMDeviceStartService(_connectedDevice, NativeMethods.CFSTR("com.apple.afc"), &handle, null);
				}
				_afc_service_connection = handle;
				afc_connection* connection = null;
				NativeMethods.AFCConnectionOpen(handle, 0u, &connection);
				afcConnection = connection;
				DeviceIdentifier = _copyString(NativeMethods.AMDeviceCopyDeviceIdentifier(_connectedDevice));
				DeviceName = _copyString((__CFString*)NativeMethods.AMDeviceCopyValue(_connectedDevice, null, NativeMethods.CFSTR("DeviceName")));
				IOSVersion = _copyString((__CFString*)NativeMethods.AMDeviceCopyValue(_connectedDevice, null, NativeMethods.CFSTR("ProductVersion")));
				DeviceClass = _copyString((__CFString*)NativeMethods.AMDeviceCopyValue(_connectedDevice, null, NativeMethods.CFSTR("DeviceClass")));
				// Started only after the device pointer is set, because _startNotificationProxy
				// reads _connectedDevice.
				_startNotificationProxy();
				deviceConnectedEventArgs.ServicesStarted = true;
			}
			// Raised for every arrival, including after a pairing failure, so listeners must check
			// ServicesStarted.
			raise_OnDeviceConnectedEvent(deviceConnectedEventArgs);
		}
		else if (info->msg == 2 && info->dev == _connectedDevice)
		{
			if (_notificationRunning)
			{
				StopNotificationProxy();
			}
			afcConnection = null;
			_connectedDevice = null;
			raise_OnDeviceDisconnectedEvent(deviceConnectedEventArgs);
		}
	}

	/// <summary>
	/// Takes ownership of a copied CoreFoundation string: it converts the string and then releases
	/// it, so callers pass only values returned by Copy functions. A null input comes back as null.
	/// </summary>
	private static unsafe string _copyString(__CFString* value)
	{
		if (value == null)
		{
			return null;
		}
		string result = WASStringConversions.CFStringToString(value);
		NativeMethods.CFRelease(value);
		return result;
	}

	private static unsafe void _startNotificationProxy()
	{
		uint service = 0u;
		NativeMethods.AMDeviceStartService(_connectedDevice, NativeMethods.CFSTR("com.apple.mobile.notification_proxy"), &service, null);
		_notificationproxy_service_connection = service;
		NativeMethods.AMDObserveNotification(service, NativeMethods.CFSTR("com.apple.springboard.deviceWillShutDown"));
		NativeMethods.AMDObserveNotification(service, NativeMethods.CFSTR("com.apple.mobile.application_installed"));
		NativeMethods.AMDObserveNotification(service, NativeMethods.CFSTR("com.apple.mobile.application_uninstalled"));
		_notificationProxyEventHandler = NotificationProxyEventWorker;
		NativeMethods.AMDListenForNotifications(service, _notificationProxyEventHandler, null);
		_notificationRunning = true;
	}

	public static void StopNotificationProxy()
	{
		NativeMethods.AMDShutdownNotificationProxy(_notificationproxy_service_connection);
		_notificationRunning = false;
	}

	/// <summary>
	/// Returns null when the folder cannot be opened. Otherwise it returns the entry names without
	/// . and .., with each folder marked by a trailing '*', so a subfolder "sub" is listed as
	/// "sub*".
	/// </summary>
	public unsafe List<string> GetDirectoryListing(string path, EDirectoryFileTypes fileTypes)
	{
		string directory = _validateSourcePath(path);
		afc_directory* dir = null;
		sbyte* nativePath = WASStringConversions.StringToPCHAR(directory);
		int result = NativeMethods.AFCDirectoryOpen(afcConnection, nativePath, &dir);
		NativeMethods.FreePCHAR(nativePath);
		if (result != 0)
		{
			return null;
		}
		List<string> list = new List<string>();
		sbyte* entry = null;
		while (NativeMethods.AFCDirectoryRead(afcConnection, dir, &entry) == 0 && entry != null)
		{
			string name = new string(entry);
			if (name != "." && name != "..")
			{
				list.Add((_readFileInfo(directory + "/" + name, "st_ifmt") == "S_IFDIR") ? (name + "*") : name);
			}
		}
		NativeMethods.AFCDirectoryClose(afcConnection, dir);
		return list;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public bool IsDirectory(string path)
	{
		return _readFileInfo(_validateSourcePath(path), "st_ifmt") == "S_IFDIR";
	}

	/// <summary>
	/// Yields 0 both for an empty file and when the size cannot be read; st_size arrives as decimal
	/// text.
	/// </summary>
	public ulong GetFileSize(string path)
	{
		string size = _readFileInfo(_validateSourcePath(path), "st_size");
		return (size == null) ? 0uL : ulong.Parse(size);
	}

	/// <summary>
	/// Scans every key/value pair of the file's info and returns the value of key, the last one if
	/// the key repeats. It returns null when the path cannot be opened or has no such key.
	/// </summary>
	private static unsafe string _readFileInfo(string devicePath, string key)
	{
		afc_dictionary* info = null;
		sbyte* nativePath = WASStringConversions.StringToPCHAR(devicePath);
		int result = NativeMethods.AFCFileInfoOpen(afcConnection, nativePath, &info);
		NativeMethods.FreePCHAR(nativePath);
		if (result != 0)
		{
			return null;
		}
		string value = null;
		sbyte* k = null;
		sbyte* v = null;
		while (NativeMethods.AFCKeyValueRead(info, &k, &v) == 0 && k != null)
		{
			if (new string(k) == key)
			{
				value = new string(v);
			}
		}
		NativeMethods.AFCKeyValueClose(info);
		return value;
	}

	public unsafe void CreateDirectory(string path)
	{
		sbyte* nativePath = WASStringConversions.StringToPCHAR(_validateSourcePath(path));
		NativeMethods.AFCDirectoryCreate(afcConnection, nativePath);
		NativeMethods.FreePCHAR(nativePath);
	}

	/// <summary>
	/// Returns 0 as the failure value after reporting an IOException through ReportException, so
	/// callers test for 0 rather than catch.
	/// </summary>
	private static unsafe long _openDeviceFile(string path, ulong mode)
	{
		long fileRef = 0L;
		sbyte* nativePath = WASStringConversions.StringToPCHAR(_validateSourcePath(path));
		int result = NativeMethods.AFCFileRefOpen(afcConnection, nativePath, mode, &fileRef);
		NativeMethods.FreePCHAR(nativePath);
		if (result != 0)
		{
			ReportException(new IOException("Cannot open " + path + " on the device (AFC error " + result + ")"));
			return 0L;
		}
		return fileRef;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool GetFile(string source, string destination)
	{
		// Clearing the flag at the start means that a cancel requested before the call has no
		// effect.
		_cancelFileOperation = false;
		long fileRef = _openDeviceFile(source, 1uL);
		if (fileRef == 0)
		{
			return false;
		}
		uint total = (uint)GetFileSize(source);
		uint done = 0u;
		byte[] buffer = new byte[COPY_CHUNK_SIZE];
		int result = 0;
		using (FileStream stream = File.Create(destination))
		{
			fixed (byte* data = buffer)
			{
				// length is both the buffer size passed in and the count read passed back, so it
				// is reset before every read; a zero count ends the loop at end of file. A
				// 100000-byte file gives progress values of 65536 and then 100000.
				uint length = COPY_CHUNK_SIZE;
				while (!_cancelFileOperation && (result = NativeMethods.AFCFileRefRead(afcConnection, fileRef, data, &length)) == 0 && length != 0)
				{
					stream.Write(buffer, 0, (int)length);
					done += length;
					raise_OnCopyProgressEvent(total, done, source);
					length = COPY_CHUNK_SIZE;
				}
			}
		}
		NativeMethods.AFCFileRefClose(afcConnection, fileRef);
		// The partial local file is deleted here, after the using block has closed the stream that
		// holds it.
		if (_cancelFileOperation || result != 0)
		{
			File.Delete(destination);
			return false;
		}
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool PutFile(FileCopyInfo fci)
	{
		_cancelFileOperation = false;
		string fileName = string.IsNullOrEmpty(fci.FileName) ? Path.GetFileName(fci.FullSourcePath) : fci.FileName;
		int result = 0;
		using (FileStream stream = File.OpenRead(fci.FullSourcePath))
		{
			long fileRef = _openDeviceFile(fci.DestinationDirectory + "/" + fileName, 3uL);
			if (fileRef == 0)
			{
				return false;
			}
			uint total = (uint)stream.Length;
			uint done = 0u;
			byte[] buffer = new byte[COPY_CHUNK_SIZE];
			fixed (byte* data = buffer)
			{
				int length;
				// The loop stops on cancel, at the end of the local file, or at the first failed
				// write; the result of that write decides the return value.
				while (!_cancelFileOperation && (length = stream.Read(buffer, 0, COPY_CHUNK_SIZE)) > 0 && (result = NativeMethods.AFCFileRefWrite(afcConnection, fileRef, data, (uint)length)) == 0)
				{
					done += (uint)length;
					raise_OnCopyProgressEvent(total, done, fci.FullSourcePath);
				}
			}
			NativeMethods.AFCFileRefClose(afcConnection, fileRef);
		}
		return !_cancelFileOperation && result == 0;
	}

	private unsafe void _determineDiskUsage()
	{
		WASMobileDeviceDiskUsageByCategory diskUsage = new WASMobileDeviceDiskUsageByCategory();
		// Each public property of WASMobileDeviceDiskUsageByCategory is looked up by its own name
		// in the com.apple.disk_usage domain. A missing value leaves the property at its default,
		// and each property is set with a boxed long, so it must accept one.
		foreach (PropertyInfo property in typeof(WASMobileDeviceDiskUsageByCategory).GetProperties())
		{
			void* value = NativeMethods.AMDeviceCopyValue(_connectedDevice, NativeMethods.CFSTR("com.apple.disk_usage"), NativeMethods.CFSTR(property.Name));
			if (value != null)
			{
				long number = 0L;
				NativeMethods.CFNumberGetValue(value, NativeMethods.kCFNumberSInt64Type, &number);
				NativeMethods.CFRelease(value);
				property.SetValue(diskUsage, number, null);
			}
		}
		raise_OnDiskUsageDeterminedEvent(diskUsage);
	}
}
