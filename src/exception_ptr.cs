/*
 * Reserves the 16 bytes of a native exception pointer, although its one field covers only eight,
 * and hands copying and destruction to native functions that work on raw pointers to it.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace std
{
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    internal struct exception_ptr
    {
        private long _storage;

        [SpecialName]
        public static unsafe void CopyFrom(exception_ptr* target, exception_ptr* other)
        {
            NativeMethods.__ExceptionPtrCopy(target, other);
        }

        [SpecialName]
        public static unsafe void Destroy(exception_ptr* target)
        {
            NativeMethods.__ExceptionPtrDestroy(target);
        }
    }
}
