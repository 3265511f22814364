/*
 * Declares opaque native handle types as fieldless structs, so managed code can hold typed
 * pointers to them; only the device notification struct has fields.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Size = 1 gives a fieldless struct a nonzero size, so it can be used as a pointer target.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 1)]
[NativeCppClass]
internal struct afc_connection
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
[NativeCppClass]
internal struct afc_directory
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
[NativeCppClass]
internal struct afc_dictionary
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
[NativeCppClass]
internal struct am_device
{
}

[StructLayout(LayoutKind.Sequential)]
[NativeCppClass]
internal struct am_device_notification_callback_info
{
	/// <summary>
	/// Sequential layout keeps dev first and msg second, so the field order must not change.
	/// </summary>
	public unsafe am_device* dev;

	public uint msg;
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
[NativeCppClass]
public struct __CFString
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
[NativeCppClass]
public struct __CFBoolean
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
[NativeCppClass]
public struct HINSTANCE__
{
}
