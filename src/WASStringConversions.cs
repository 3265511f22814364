/*
 * Copies managed strings into unmanaged memory as UTF-8, ANSI or UTF-16 text, and reads
 * CoreFoundation strings back as UTF-8. Memory for the native copies comes from the HGlobal
 * allocator, so the caller owns each returned pointer and releases it with Marshal.FreeHGlobal.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Microsoft.Win32;

namespace ITMDWrapper
{
    public class WASStringConversions
    {
        /// <summary>
        /// Convert a managed string into native pointer.
        /// </summary>
        /// <param name="ManagedString">Managed string.</param>
        /// <returns>Native pointer.</returns>
        public static IntPtr MarshalManagedToNative(string ManagedString)
        {
            IntPtr Ptr = IntPtr.Zero;
            // Null or empty input yields IntPtr.Zero rather than an empty native string.
            if (String.IsNullOrEmpty(ManagedString))
                return IntPtr.Zero;

            try
            {
                byte[] UniEncBytes = Encoding.UTF8.GetBytes(ManagedString);
                // Each byte has size 1, so the buffer is the UTF-8 length plus one terminator
                // byte. For "abc" that is 4 bytes, with the zero written at offset 3.
                int ByteLength = Marshal.SizeOf(UniEncBytes[0]) * UniEncBytes.Length;
                int NativeBuffSize = Marshal.SizeOf(UniEncBytes[0]) + ByteLength;

                Ptr = Marshal.AllocHGlobal(NativeBuffSize);
                Marshal.Copy(UniEncBytes, 0, Ptr, UniEncBytes.Length);
                Marshal.WriteByte(Ptr, NativeBuffSize - 1, 0);

                return Ptr;
            }
            catch (Exception)
            {
                Debug.Assert(false);
            }

            return IntPtr.Zero;
        }

        public unsafe static sbyte* StringToPCHAR(string str)
        {
            return (sbyte*)Marshal.StringToHGlobalAnsi(str);
        }

        public unsafe static char* StringToWPCHAR(string str)
        {
            IntPtr ptr = Marshal.StringToHGlobalUni(str);
            return (char*)ptr.ToPointer();
        }

        /// <summary>
        /// Convert a CoreFoundation string into a managed string.
        /// </summary>
        public unsafe static string CFStringToString(__CFString* str)
        {
            // Four bytes per UTF-16 unit is enough for any UTF-8 encoding, plus one byte for the
            // terminator. The decoded text stops at the first zero byte.
            byte[] buffer = new byte[NativeMethods.CFStringGetLength(str) * 4 + 1];
            fixed (byte* data = buffer)
            {
                NativeMethods.CFStringGetCString(str, (sbyte*)data, buffer.Length, NativeMethods.kCFStringEncodingUTF8);
            }
            return Encoding.UTF8.GetString(buffer, 0, Array.IndexOf(buffer, (byte)0));
        }
    }
}
