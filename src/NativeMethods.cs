/*
 * Declares the iTunesMobileDevice.dll and CoreFoundation.dll entry points the wrapper calls, all
 * with the Cdecl convention and opaque pointer types. It also holds small helpers for C strings,
 * constant CFStrings and size text. Callers read the AMDevice and AFC results as 0 on success, and
 * they release the values returned by the Copy functions with CFRelease. A DLL is loaded on the
 * first call into it, so a missing one shows up then as DllNotFoundException.
 */
using System.Runtime.InteropServices;
using ITMDWrapper;

/// <summary>
/// The C++ side of the wrapper: its helper functions and the imports of Apple's
/// iTunesMobileDevice and CoreFoundation libraries.
/// </summary>
internal static class NativeMethods
{
	private const string ITunesMobileDevice = "iTunesMobileDevice.dll";

	private const string CoreFoundation = "CoreFoundation.dll";

	public const uint kCFStringEncodingUTF8 = 0x08000100u;

	public const int kCFNumberSInt64Type = 4;

	/// <summary>
	/// Gives a size in bytes as a readable text (bytes, KB, MB, GB).
	/// </summary>
	public static string getFileSizeVersion2(long size)
	{
		// Picks the largest unit the size reaches, in steps of 1024, and prints two decimals in
		// the current culture. For example, 1536 gives "1.50 KB" and 1073741824 gives "1.00 GB",
		// while 1023 and any negative size stay in bytes.
		if (size >= 1073741824L)
		{
			return (size / 1073741824.0).ToString("0.00") + " GB";
		}
		if (size >= 1048576L)
		{
			return (size / 1048576.0).ToString("0.00") + " MB";
		}
		if (size >= 1024L)
		{
			return (size / 1024.0).ToString("0.00") + " KB";
		}
		return size + " bytes";
	}

	/// <summary>
	/// Frees a string that WASStringConversions.StringToPCHAR allocated.
	/// </summary>
	public static unsafe void FreePCHAR(sbyte* ptr)
	{
		// Releases with Marshal.FreeHGlobal, so the pointer must come from that heap.
		Marshal.FreeHGlobal((nint)ptr);
	}

	/// <summary>
	/// Makes a CFString for a managed string (CFSTR).
	/// </summary>
	public static unsafe __CFString* CFSTR(string str)
	{
		// The temporary C string lives only for the duration of the make call, and no caller
		// releases the returned CFString.
		sbyte* cString = WASStringConversions.StringToPCHAR(str);
		__CFString* result = __CFStringMakeConstantString(cString);
		FreePCHAR(cString);
		return result;
	}

	// No native exception crosses into this library, so an exception_ptr holds plain storage:
	// copying it copies that storage, destroying it clears it.
	public static unsafe void __ExceptionPtrCopy(std.exception_ptr* target, std.exception_ptr* other)
	{
		*target = *other;
	}

	public static unsafe void __ExceptionPtrDestroy(std.exception_ptr* target)
	{
		*target = default(std.exception_ptr);
	}

	/// <summary>
	/// OpenDeviceConnection passes 0 for the three uint arguments and makes no use of the handle
	/// returned through the last pointer.
	/// </summary>
	[DllImport(ITunesMobileDevice, CallingConvention = CallingConvention.Cdecl)]
	public static extern unsafe int AMDeviceNotificationSubscribe(void* callback, uint unused0, uint unused1, uint unused2, void** notification);

	[DllImport(ITunesMobileDevice, CallingConvention = CallingConvention.Cdecl)]
	public static extern unsafe int AMDeviceConnect(am_device* device);

	/// <summary>
	/// Callers treat a result of 1 as already paired.
	/// </summary>
	[DllImport(ITunesMobileDevice, CallingConvention = CallingConvention.Cdecl)]
	public static extern unsafe int AMDeviceIsPaired(am_device* device);

	[DllImport(ITunesMobileDevice, CallingConvention = CallingConvention.Cdecl)]
	public static extern unsafe int AMDevicePair(am_device* device);

	[DllImport(ITunesMobileDevice, CallingConvention = CallingConvention.Cdecl)]
	public static extern unsafe int AMDeviceValidatePairing(am_device* device);

	[DllImport(ITunesMobileDevice, CallingConvention = CallingConvention.Cdecl)]
	public static extern unsafe int AMDeviceStartSession(am_device* device);

	/// <summary>
	/// Writes the service connection handle through handle. Callers pass null as the last argument
	/// and read a result of 0 as started.
	/// </summary>
	[DllImport(ITunesMobileDevice, CallingConvention = CallingConvention.Cdecl)]
	public static extern unsafe int AMDeviceStartService(am_device* device, __CFString* serviceName, uint* handle, uint* unknown);

	/// <summary>
	/// Returns an untyped CoreFoundation value that the caller casts by key, such as a string for
	/// DeviceName or a number for the disk-usage keys, and must release. Null means there is no
	/// value.
	/// </summary>
	[DllImport(ITunesMobileDevice, CallingConvention = CallingConvention.Cdecl)]
	public static extern unsafe void* AMDeviceCopyValue(am_device* device, __CFString* domain, __CFString* key);

	[DllImport(ITunesMobileDevice, CallingConvention = CallingConvention.Cdecl)]
	public static extern unsafe __CFString* AMDeviceCopyDeviceIdentifier(am_device* device);

	[DllImport(ITunesMobileDevice, CallingConvention = CallingConvention.Cdecl)]
	public static extern unsafe int AFCConnectionOpen(uint handle, uint ioTimeout, afc_connection** connection);

	[DllImport(ITunesMobileDevice, CallingConvention = CallingConvention.Cdecl)]
	public static extern unsafe int AFCDirectoryOpen(afc_connection* connection, sbyte* path, afc_directory** directory);

	/// <summary>
	/// Returns one entry name per call; callers stop at a null entry.
	/// </summary>
	[DllImport(ITunesMobileDevice, CallingConvention = CallingConvention.Cdecl)]
	public static extern unsafe int AFCDirectoryRead(afc_connection* connection, afc_directory* directory, sbyte** entry);

	[DllImport(ITunesMobileDevice, CallingConvention = CallingConvention.Cdecl)]
	public static extern unsafe int AFCDirectoryClose(afc_connection* connection, afc_directory* directory);

	[DllImport(ITunesMobileDevice, CallingConvention = CallingConvention.Cdecl)]
	public static extern unsafe int AFCDirectoryCreate(afc_connection* connection, sbyte* path);

	[DllImport(ITunesMobileDevice, CallingConvention = CallingConvention.Cdecl)]
	public static extern unsafe int AFCFileInfoOpen(afc_connection* connection, sbyte* path, afc_dictionary** info);

	/// <summary>
	/// Steps through the info dictionary one pair per call; callers stop at a null key.
	/// </summary>
	[DllImport(ITunesMobileDevice, CallingConvention = CallingConvention.Cdecl)]
	public static extern unsafe int AFCKeyValueRead(afc_dictionary* info, sbyte** key, sbyte** value);

	[DllImport(ITunesMobileDevice, CallingConvention = CallingConvention.Cdecl)]
	public static extern unsafe int AFCKeyValueClose(afc_dictionary* info);

	/// <summary>
	/// mode is passed through unchanged; GetFile opens with 1 and PutFile with 3.
	/// </summary>
	[DllImport(ITunesMobileDevice, CallingConvention = CallingConvention.Cdecl)]
	public static extern unsafe int AFCFileRefOpen(afc_connection* connection, sbyte* path, ulong mode, long* fileRef);

	/// <summary>
	/// length carries the buffer size in and the number of bytes read out; callers end a copy when
	/// it comes back as 0.
	/// </summary>
	[DllImport(ITunesMobileDevice, CallingConvention = CallingConvention.Cdecl)]
	public static extern unsafe int AFCFileRefRead(afc_connection* connection, long fileRef, byte* buffer, uint* length);

	[DllImport(ITunesMobileDevice, CallingConvention = CallingConvention.Cdecl)]
	public static extern unsafe int AFCFileRefWrite(afc_connection* connection, long fileRef, byte* buffer, uint length);

	[DllImport(ITunesMobileDevice, CallingConvention = CallingConvention.Cdecl)]
	public static extern unsafe int AFCFileRefClose(afc_connection* connection, long fileRef);

	[DllImport(ITunesMobileDevice, CallingConvention = CallingConvention.Cdecl)]
	public static extern unsafe int AMDObserveNotification(uint proxy, __CFString* notification);

	/// <summary>
	/// The delegate is marshalled to a function pointer, so the caller must keep it referenced for
	/// as long as notifications can arrive.
	/// </summary>
	[DllImport(ITunesMobileDevice, CallingConvention = CallingConvention.Cdecl)]
	public static extern unsafe int AMDListenForNotifications(uint proxy, CITMDWrapper.NotificationProxyEventDelgate callback, void* user);

	[DllImport(ITunesMobileDevice, CallingConvention = CallingConvention.Cdecl)]
	public static extern int AMDShutdownNotificationProxy(uint proxy);

	[DllImport(CoreFoundation, CallingConvention = CallingConvention.Cdecl)]
	public static extern unsafe __CFString* __CFStringMakeConstantString(sbyte* cStr);

	// CFIndex is 32 bits wide in Apple's CoreFoundation for Windows.
	[DllImport(CoreFoundation, CallingConvention = CallingConvention.Cdecl)]
	public static extern unsafe int CFStringGetLength(__CFString* str);

	/// <summary>
	/// CoreFoundation's Boolean is one byte wide, hence the U1 marshalling of the result.
	/// </summary>
	[DllImport(CoreFoundation, CallingConvention = CallingConvention.Cdecl)]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool CFStringGetCString(__CFString* str, sbyte* buffer, int bufferSize, uint encoding);

	/// <summary>
	/// With kCFNumberSInt64Type, valuePtr must point at 8 bytes, such as a long.
	/// </summary>
	[DllImport(CoreFoundation, CallingConvention = CallingConvention.Cdecl)]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool CFNumberGetValue(void* number, int theType, void* valuePtr);

	[DllImport(CoreFoundation, CallingConvention = CallingConvention.Cdecl)]
	public static extern unsafe void CFRelease(void* cf);
}
