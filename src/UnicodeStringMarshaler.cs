/*
 * Copies a managed string into unmanaged memory as a null-terminated UTF-16 buffer, writes its
 * address to the caller's pointer, and releases that buffer when disposed.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace msclr.interop
{
    internal class UnicodeStringMarshaler : context_node_base, IDisposable
    {
        private nint _ip;

        /// <summary>
        /// The pointer written to toObject shares _ip, so it is usable only until Dispose runs.
        /// </summary>
        public unsafe UnicodeStringMarshaler(char** toObject, string fromObject)
        {
            _ip = Marshal.StringToHGlobalUni(fromObject);
            *toObject = (char*)_ip;
        }

        private void FreeString()
        {
            // A null input string leaves _ip zero, so no free happens.
            if (_ip != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_ip);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            FreeString();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
