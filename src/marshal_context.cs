/*
 * Holds objects that must be released after marshaling; disposing the context disposes every
 * IDisposable entry in insertion order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace msclr.interop
{
    /// <summary>
    /// The static flag is initialized to true; node types such as NativePointerHandle inherit from
    /// this class.
    /// </summary>
    internal class context_node_base
    {
        public static bool _Needs_Context = true;
    }

    internal class marshal_context : IDisposable
    {
        internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

        /// <summary>
        /// Entries that do not implement IDisposable are skipped, and the list is not emptied
        /// afterwards.
        /// </summary>
        private void CleanUp()
        {
            foreach (object node in _clean_up_list)
            {
                IDisposable disposable = node as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }

        /// <summary>
        /// Cleanup runs only when disposing is true, which is what the public Dispose passes.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                CleanUp();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
