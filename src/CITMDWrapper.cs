/*
 * Wraps a native mobile-device library for a host program: static fields hold the shared device
 * session (device pointer, file-service connections, service handles, device facts), and instance
 * fields hold per-operation state and handlers. Events use synchronized add/remove accessors, and
 * the raise helpers snapshot the delegate before invoking it. The file-transfer methods walk
 * directory trees recursively and rely on GetFile, PutFile, IsDirectory, GetDirectoryListing and
 * CreateDirectory for single-item work. _validateSourcePath rewrites device paths according to the
 * jailbreak flag. Failures go through ReportException, and long work such as connecting or
 * measuring disk usage is started on new threads.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ITMDWrapper;

public partial class CITMDWrapper
{
	/// <summary>
	/// The connect, disconnect, notification and exception handler fields are static, so every
	/// instance shares one subscriber list for each; the other handler fields belong to each
	/// instance.
	/// </summary>
	private static CITMDWrapper.DeviceConnectedEventHandler _onDeviceConnected;

	private static CITMDWrapper.DeviceConnectedEventHandler _onDeviceDisconnected;

	private CITMDWrapper.DetermineDiskUsageCompleteEventHandler _onDiskUsageDetermined;

	private CITMDWrapper.ProgressIndicationEventHandler _onCopyProgress;

	private CITMDWrapper.ProgressIndicationEventHandler _onApplicationProgress;

	private CITMDWrapper.ProgressIndicationEventHandler _onApplicationInstall;

	private CITMDWrapper.ApplicationOperationCompleteEventHandler _onArchiveComplete;

	private CITMDWrapper.ApplicationOperationCompleteEventHandler _onArchiveRemovalComplete;

	private CITMDWrapper.ApplicationOperationCompleteEventHandler _onApplicationInstallComplete;

	private static EventHandler<string> _onNotificationReceived;

	private EventHandler _onUninstallApplicationsComplete;

	private static CITMDWrapper.MobileDeviceWrapperExceptionEventHandler _onMobileDeviceWrapperException;

	public unsafe delegate void ApiCallBackManagedHandler(void* callbackInfo);

	public delegate void AppUninstallDelegate(nint callbackInfo);

	public unsafe delegate void AppArchiveApplicationDelegate(void* callbackInfo);

	/// <summary>
	/// Device facts are static and start as null, so any instance can read them and they hold the
	/// same values for all instances.
	/// </summary>
	public static string DeviceIdentifier = null;

	public static string DeviceName = null;

	public static string IOSVersion = null;

	public static string DeviceClass = null;

	public static NotificationProxyEventDelgate _notificationProxyEventHandler = null;

	public int installProxyServiceConnection;

	public uint installService;

	public uint springBoardService;

	public ApiCallBackManagedHandler _apiCallBack;

	public AppUninstallDelegate _appUninstallDelegatePointer;

	public AppArchiveApplicationDelegate _appArchiveApplicationDelegatePointer;

	private WASCoreFoundation _coreFoundation;

	private static bool _isWaitingForConnectedDevicePairing;

	private static bool _notificationRunning;

	private static bool _shuttingDown;

	private static bool _isWantingPasscode;

	public List<byte> ReadFileContentResult;

	private bool _cancelFileOperation;

	private static bool _lastNotificationMessageConnect;

	private static bool _isInstallingApps;

	/// <summary>
	/// Static, so it is shared by every instance; the constructor assigns it.
	/// </summary>
	private static Mutex _operationMutex;

	private string _dllPathITunesMobileDevice;

	private static bool _deviceIsJailBreaked;

	public static bool IsMobileDeviceDLLFailedToLoad;

	private static unsafe HINSTANCE__* _iTunesMobileDevice;

	private DeviceNotificationCallback dnc;

	private static unsafe afc_connection* afcConnection;

	private static unsafe afc_connection* _sandboxAFCConnection;

	private static unsafe afc_connection* _standardAFCConnection;

	private static unsafe afc_connection* _houseArrestServiceConnection;

	private uint _ha_service_connection;

	private static uint _afc_service_connection;

	private static uint _notificationproxy_service_connection;

	private uint _screenshotService;

	private Thread _determineDiskUsageWorkerThread;

	/// <summary>
	/// The device pointer and the file-service connection pointers are static, so all instances act
	/// on the same native session.
	/// </summary>
	private static unsafe am_device* _connectedDevice;

	/// <summary>
	/// Non-readonly static prefix; _validateSourcePath adds or strips it, and GetMediaPartitionPath
	/// returns it.
	/// </summary>
	private static string MEDIA_PARTITION_PREAMBLE = "/var/mobile/Media";

	/// <summary>
	/// Delegate.Combine and Remove return new delegates, so each add or remove is a
	/// read-modify-write; Synchronized on a static accessor locks on the type, which keeps
	/// concurrent subscriptions from losing one another.
	/// </summary>
	public static event DeviceConnectedEventHandler OnDeviceConnectedEvent
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			_onDeviceConnected = (DeviceConnectedEventHandler)Delegate.Combine(_onDeviceConnected, value);
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			_onDeviceConnected = (DeviceConnectedEventHandler)Delegate.Remove(_onDeviceConnected, value);
		}
	}

	public static event DeviceConnectedEventHandler OnDeviceDisconnectedEvent
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			_onDeviceDisconnected = (DeviceConnectedEventHandler)Delegate.Combine(_onDeviceDisconnected, value);
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			_onDeviceDisconnected = (DeviceConnectedEventHandler)Delegate.Remove(_onDeviceDisconnected, value);
		}
	}

	/// <summary>
	/// On instance accessors, Synchronized locks on this instance, so only subscriptions to the
	/// same wrapper are serialized.
	/// </summary>
	public event DetermineDiskUsageCompleteEventHandler OnDiskUsageDeterminedEvent
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			_onDiskUsageDetermined = (DetermineDiskUsageCompleteEventHandler)Delegate.Combine(_onDiskUsageDetermined, value);
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			_onDiskUsageDetermined = (DetermineDiskUsageCompleteEventHandler)Delegate.Remove(_onDiskUsageDetermined, value);
		}
	}

	public event ProgressIndicationEventHandler OnCopyProgressEvent
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			_onCopyProgress = (ProgressIndicationEventHandler)Delegate.Combine(_onCopyProgress, value);
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			_onCopyProgress = (ProgressIndicationEventHandler)Delegate.Remove(_onCopyProgress, value);
		}
	}

	public event ProgressIndicationEventHandler OnApplicationProgressEvent
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			_onApplicationProgress = (ProgressIndicationEventHandler)Delegate.Combine(_onApplicationProgress, value);
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			_onApplicationProgress = (ProgressIndicationEventHandler)Delegate.Remove(_onApplicationProgress, value);
		}
	}

	public event ProgressIndicationEventHandler OnApplicationInstallEvent
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			_onApplicationInstall = (ProgressIndicationEventHandler)Delegate.Combine(_onApplicationInstall, value);
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			_onApplicationInstall = (ProgressIndicationEventHandler)Delegate.Remove(_onApplicationInstall, value);
		}
	}

	public event ApplicationOperationCompleteEventHandler OnArchiveCompleteEvent
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			_onArchiveComplete = (ApplicationOperationCompleteEventHandler)Delegate.Combine(_onArchiveComplete, value);
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			_onArchiveComplete = (ApplicationOperationCompleteEventHandler)Delegate.Remove(_onArchiveComplete, value);
		}
	}

	public event ApplicationOperationCompleteEventHandler OnArchiveRemovalCompleteEvent
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			_onArchiveRemovalComplete = (ApplicationOperationCompleteEventHandler)Delegate.Combine(_onArchiveRemovalComplete, value);
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			_onArchiveRemovalComplete = (ApplicationOperationCompleteEventHandler)Delegate.Remove(_onArchiveRemovalComplete, value);
		}
	}

	public event ApplicationOperationCompleteEventHandler OnApplicationInstallCompleteEvent
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			_onApplicationInstallComplete = (ApplicationOperationCompleteEventHandler)Delegate.Combine(_onApplicationInstallComplete, value);
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			_onApplicationInstallComplete = (ApplicationOperationCompleteEventHandler)Delegate.Remove(_onApplicationInstallComplete, value);
		}
	}

	public static event EventHandler<string> OnNotificationReceived
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			_onNotificationReceived = (EventHandler<string>)Delegate.Combine(_onNotificationReceived, value);
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			_onNotificationReceived = (EventHandler<string>)Delegate.Remove(_onNotificationReceived, value);
		}
	}

	public event EventHandler OnUninstallApplicationsComplete
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			_onUninstallApplicationsComplete = (EventHandler)Delegate.Combine(_onUninstallApplicationsComplete, value);
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			_onUninstallApplicationsComplete = (EventHandler)Delegate.Remove(_onUninstallApplicationsComplete, value);
		}
	}

	/// <summary>
	/// The handler field is copied into a local first, so a concurrent unsubscribe between the null
	/// check and the call cannot turn the field null under the invocation; this pattern repeats in
	/// every raise helper below.
	/// </summary>
	[SpecialName]
	protected static void raise_OnDeviceConnectedEvent(DeviceConnectedEventArgs value0)
	{
		DeviceConnectedEventHandler deviceConnectedEventHandler = _onDeviceConnected;
		if (deviceConnectedEventHandler != null)
		{
			deviceConnectedEventHandler(value0);
		}
	}

	[SpecialName]
	protected static void raise_OnDeviceDisconnectedEvent(DeviceConnectedEventArgs value0)
	{
		DeviceConnectedEventHandler deviceConnectedEventHandler = _onDeviceDisconnected;
		if (deviceConnectedEventHandler != null)
		{
			deviceConnectedEventHandler(value0);
		}
	}

	[SpecialName]
	protected void raise_OnDiskUsageDeterminedEvent(WASMobileDeviceDiskUsageByCategory value0)
	{
		DetermineDiskUsageCompleteEventHandler determineDiskUsageCompleteEventHandler = this._onDiskUsageDetermined;
		if (determineDiskUsageCompleteEventHandler != null)
		{
			determineDiskUsageCompleteEventHandler(value0);
		}
	}

	[SpecialName]
	protected void raise_OnCopyProgressEvent(uint value0, uint value1, string value2)
	{
		ProgressIndicationEventHandler progressIndicationEventHandler = this._onCopyProgress;
		if (progressIndicationEventHandler != null)
		{
			progressIndicationEventHandler(value0, value1, value2);
		}
	}

	[SpecialName]
	protected void raise_OnApplicationProgressEvent(uint value0, uint value1, string value2)
	{
		ProgressIndicationEventHandler progressIndicationEventHandler = this._onApplicationProgress;
		if (progressIndicationEventHandler != null)
		{
			progressIndicationEventHandler(value0, value1, value2);
		}
	}

	[SpecialName]
	protected void raise_OnApplicationInstallEvent(uint value0, uint value1, string value2)
	{
		ProgressIndicationEventHandler progressIndicationEventHandler = this._onApplicationInstall;
		if (progressIndicationEventHandler != null)
		{
			progressIndicationEventHandler(value0, value1, value2);
		}
	}

	[SpecialName]
	protected void raise_OnArchiveCompleteEvent(string value0, string value1, [MarshalAs(UnmanagedType.U1)] bool value2)
	{
		ApplicationOperationCompleteEventHandler applicationOperationCompleteEventHandler = this._onArchiveComplete;
		if (applicationOperationCompleteEventHandler != null)
		{
			applicationOperationCompleteEventHandler(value0, value1, value2);
		}
	}

	[SpecialName]
	protected void raise_OnArchiveRemovalCompleteEvent(string value0, string value1, [MarshalAs(UnmanagedType.U1)] bool value2)
	{
		ApplicationOperationCompleteEventHandler applicationOperationCompleteEventHandler = this._onArchiveRemovalComplete;
		if (applicationOperationCompleteEventHandler != null)
		{
			applicationOperationCompleteEventHandler(value0, value1, value2);
		}
	}

	[SpecialName]
	protected void raise_OnApplicationInstallCompleteEvent(string value0, string value1, [MarshalAs(UnmanagedType.U1)] bool value2)
	{
		ApplicationOperationCompleteEventHandler applicationOperationCompleteEventHandler = this._onApplicationInstallComplete;
		if (applicationOperationCompleteEventHandler != null)
		{
			applicationOperationCompleteEventHandler(value0, value1, value2);
		}
	}

	[SpecialName]
	protected static void raise_OnNotificationReceived(object value0, string value1)
	{
		EventHandler<string> eventHandler = _onNotificationReceived;
		if (eventHandler != null)
		{
			eventHandler(value0, value1);
		}
	}

	[SpecialName]
	protected void raise_OnUninstallApplicationsComplete(object value0, EventArgs value1)
	{
		EventHandler eventHandler = this._onUninstallApplicationsComplete;
		if (eventHandler != null)
		{
			eventHandler(value0, value1);
		}
	}

	/// <summary>
	/// Each construction replaces the static field with a new handle to the same named system
	/// mutex, not yet owned, so every instance and process that uses this name shares one lock
	/// object.
	/// </summary>
	public CITMDWrapper()
	{
		_operationMutex = new Mutex(initiallyOwned: false, "itmdwrapper_operation_mutex");
	}

	/// <summary>
	/// MarshalAs U1 marshals the bool as a single byte for native callers; the other bool members
	/// use the same attribute.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public static bool IsNotificationsRunning()
	{
		return _notificationRunning;
	}

	/// <summary>
	/// Returns as soon as the thread starts; OpenDeviceConnection runs on a
	/// single-threaded-apartment thread, so the connection is not open yet when this method
	/// returns.
	/// </summary>
	public void AttemptConnect()
	{
		Thread thread = new Thread(OpenDeviceConnection);
		thread.SetApartmentState(ApartmentState.STA);
		thread.Start();
	}

	/// <summary>
	/// Joins the host destination with a backslash, e.g. DestinationDirectory "C:\out" and FileName
	/// "a.txt" give "C:\out\a.txt".
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public bool GetFile(FileCopyInfo fci)
	{
		return GetFile(fci.FullSourcePath, fci.DestinationDirectory + "\\" + fci.FileName);
	}

	/// <summary>
	/// Copies a device tree to the host depth-first and returns false on empty arguments, on the
	/// first failed file or subtree, or on an exception, which is reported first; items already
	/// copied stay on the host.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public bool GetDirectory(string source, string destination)
	{
		if (string.IsNullOrEmpty(source))
		{
			return false;
		}
		if (string.IsNullOrEmpty(destination))
		{
			return false;
		}
		try
		{
			// A null listing is treated like an empty directory, so the method returns true.
			List<string> directoryListing = GetDirectoryListing(source, EDirectoryFileTypes.AllFiles);
			if (directoryListing != null)
			{
				foreach (string item in directoryListing)
				{
					if (item == null)
					{
						continue;
					}
					// Entries lose any '*' at either end before use, e.g. "Photos*" becomes
					// "Photos"; device paths are joined with "/" and host paths with a backslash.
					string path = source + "/" + item.Trim('*');
					if (IsDirectory(path))
					{
						// The host folder must exist before the recursive call writes files into
						// it.
						if (!Directory.Exists(destination + "\\" + item.Trim('*')))
						{
							Directory.CreateDirectory(destination + "\\" + item.Trim('*'));
						}
						if (!GetDirectory(path, destination + "\\" + item.Trim('*')))
						{
							return false;
						}
					}
					else
					{
						if (!GetFile(path, destination + "\\" + item.Trim('*')))
						{
							return false;
						}
					}
				}
			}
			return true;
		}
		catch (Exception ex)
		{
			ReportException(ex);
		}
		return false;
	}

	/// <summary>
	/// Copies a host tree to the device, all files of a level first and then each subdirectory
	/// recursively; returns false on empty arguments, on the first failed PutFile or subtree, or
	/// after reporting an exception.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public bool PutDirectory(string source, string destination)
	{
		if (string.IsNullOrEmpty(source))
		{
			return false;
		}
		if (string.IsNullOrEmpty(destination))
		{
			return false;
		}
		try
		{
			// Both listings are taken before anything is created on the device, and they are not
			// recursive; subfolders are handled by the loop below.
			string[] files = Directory.GetFiles(source, "*");
			string[] directories = Directory.GetDirectories(source, "*");
			CreateDirectory(destination);
			foreach (string sourceFilePath in files)
			{
				FileCopyInfo fci = new FileCopyInfo(sourceFilePath, destination, 0);
				if (!PutFile(fci))
				{
					return false;
				}
			}
			foreach (string directory in directories)
			{
				// Device paths use "/", e.g. host folder "C:\pics\2020" under destination "/DCIM"
				// maps to "/DCIM/2020".
				string subDestination = destination + "/" + Path.GetFileName(directory);
				CreateDirectory(subDestination);
				if (!PutDirectory(directory, subDestination))
				{
					return false;
				}
			}
			return true;
		}
		catch (Exception ex)
		{
			ReportException(ex);
		}
		return false;
	}

	/// <summary>
	/// Sums sizes recursively in bytes as returned by GetFileSize; an empty path or a path that is
	/// not a directory gives 0.
	/// </summary>
	public ulong GetDirectorySize(string deviceSource)
	{
		if (string.IsNullOrEmpty(deviceSource))
		{
			return 0u;
		}
		if (!IsDirectory(deviceSource))
		{
			return 0u;
		}
		string path = null;
		ulong size = 0uL;
		foreach (string item in GetDirectoryListing(deviceSource, EDirectoryFileTypes.AllFiles))
		{
			path = deviceSource + "/" + item;
			// Unlike GetDirectory, only a trailing '*' is removed here, and it is removed from the
			// joined path.
			path = path.TrimEnd('*');
			if (IsDirectory(path))
			{
				size += GetDirectorySize(path);
			}
			else
			{
				size += GetFileSize(path);
			}
		}
		return size;
	}

	/// <summary>
	/// Sets the flag to true; this method never resets it.
	/// </summary>
	public void CancelFileOperation()
	{
		_cancelFileOperation = true;
	}

	public string GetMediaPartitionPath()
	{
		return MEDIA_PARTITION_PREAMBLE;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public bool IsDeviceJailBreaked()
	{
		return _deviceIsJailBreaked;
	}

	/// <summary>
	/// Only writes a marker line to the console; it neither reads nor releases callbackInfo.
	/// </summary>
	public unsafe void AppArchiveApplicationCallBackWorker(void* callbackInfo)
	{
		Console.WriteLine("** AppArchiveApplicationCallBackWorker **");
	}

	public static event MobileDeviceWrapperExceptionEventHandler OnMobileDeviceWrapperExceptionEvent
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			_onMobileDeviceWrapperException = (MobileDeviceWrapperExceptionEventHandler)Delegate.Combine(_onMobileDeviceWrapperException, value);
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			_onMobileDeviceWrapperException = (MobileDeviceWrapperExceptionEventHandler)Delegate.Remove(_onMobileDeviceWrapperException, value);
		}
	}

	[SpecialName]
	protected static void raise_OnMobileDeviceWrapperExceptionEvent(Exception value0)
	{
		MobileDeviceWrapperExceptionEventHandler mobileDeviceWrapperExceptionEventHandler = _onMobileDeviceWrapperException;
		if (mobileDeviceWrapperExceptionEventHandler != null)
		{
			mobileDeviceWrapperExceptionEventHandler(value0);
		}
	}

	/// <summary>
	/// Stores the new thread before starting it; a second call overwrites the stored reference and
	/// leaves the earlier thread running.
	/// </summary>
	public void StartDetermineDiskUsage()
	{
		Thread thread = new Thread(_determineDiskUsage);
		_determineDiskUsageWorkerThread = thread;
		thread.Start();
	}

	/// <summary>
	/// Normalizes a device path; null comes back unchanged, and otherwise the result always starts
	/// with "/".
	/// </summary>
	private static string _validateSourcePath(string source)
	{
		if (source == null)
		{
			return source;
		}
		// A leading "!" flips the handling: Replace removes every "!", not only the first. On a
		// jailbroken device that is all it does; otherwise every occurrence of the media prefix is
		// also removed, e.g. "!/var/mobile/Media/DCIM" becomes "/DCIM".
		if (source.StartsWith("!"))
		{
			if (_deviceIsJailBreaked)
			{
				return source.Replace("!", "");
			}
			source = source.Replace("!", "");
			source = source.Replace(MEDIA_PARTITION_PREAMBLE, "");
			if (!source.StartsWith("/"))
			{
				source = "/" + source;
			}
			return source;
		}
		// Without "!", a jailbroken device gets the media prefix added, e.g. "DCIM" becomes
		// "/DCIM" and then "/var/mobile/Media/DCIM"; a path that already starts with the prefix
		// keeps it once.
		if (_deviceIsJailBreaked)
		{
			if (!source.StartsWith("/"))
			{
				source = "/" + source;
			}
			if (!source.StartsWith(MEDIA_PARTITION_PREAMBLE))
			{
				source = MEDIA_PARTITION_PREAMBLE + source;
			}
			return source;
		}
		// Neither "!" nor jailbroken: only a leading slash is ensured, e.g. "DCIM" becomes
		// "/DCIM".
		if (!source.StartsWith("/"))
		{
			source = "/" + source;
		}
		return source;
	}

	/// <summary>
	/// Static so static callbacks can use it; it writes the full exception text to the console,
	/// then raises the exception event using the same snapshot pattern and does not rethrow.
	/// </summary>
	private static void ReportException(Exception ex)
	{
		Console.WriteLine(ex.ToString());
		MobileDeviceWrapperExceptionEventHandler mobileDeviceWrapperExceptionEventHandler = _onMobileDeviceWrapperException;
		if (mobileDeviceWrapperExceptionEventHandler != null)
		{
			mobileDeviceWrapperExceptionEventHandler(ex);
		}
	}

	/// <summary>
	/// Cdecl matches the calling convention native code uses for this function pointer; a delegate
	/// handed to native code has to stay reachable for as long as native code may call it, and the
	/// field dnc holds one of this type.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private unsafe delegate void DeviceNotificationCallback(am_device_notification_callback_info* p);

	/// <summary>
	/// Converts the native string, logs it, and either stops the proxy or forwards the name to
	/// OnNotificationReceived with a null sender.
	/// </summary>
	private static unsafe void NotificationProxyEventWorker(__CFString* str, void* user)
	{
		string notification = WASStringConversions.CFStringToString(str);
		Console.WriteLine("Device Notification Received : " + notification);
		// The shutdown notification stops the notification proxy and is not forwarded to
		// subscribers.
		if (notification == "com.apple.springboard.deviceWillShutDown")
		{
			StopNotificationProxy();
		}
		else
		{
			EventHandler<string> eventHandler = _onNotificationReceived;
			if (eventHandler != null)
			{
				eventHandler(null, notification);
			}
		}
	}

	/// <summary>
	/// The raise helpers pass the bundle id, an operation name and an error flag, with the flag
	/// marshaled as one byte.
	/// </summary>
	public delegate void ApplicationOperationCompleteEventHandler(string bundleId, string operation, [MarshalAs(UnmanagedType.U1)] bool hasError);

	public delegate void CopyProgressIndicationEventHandler(uint maximum, uint current);

	public delegate void DetermineDiskUsageCompleteEventHandler(WASMobileDeviceDiskUsageByCategory diskUsage);

	public delegate void DeviceConnectedEventHandler(DeviceConnectedEventArgs dcea);

	public delegate void MobileDeviceWrapperExceptionEventHandler(Exception e);

	/// <summary>
	/// Cdecl with the same parameters as NotificationProxyEventWorker, so that method can be handed
	/// to native code as this delegate.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public unsafe delegate void NotificationProxyEventDelgate(__CFString* str, void* data);

	public delegate void ProgressIndicationEventHandler(uint maximum, uint current, string description);
}
