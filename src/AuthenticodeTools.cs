/*
 * Checks a file's Authenticode signature through WinVerifyTrust from Wintrust.dll. IsTrusted calls
 * the private string overload. That overload builds a WINTRUST_FILE_INFO, wraps it in a
 * WINTRUST_DATA, copies the action GUID and that data into HGlobal buffers owned by
 * UnmanagedPointer instances, and passes both pointers to the native function. The using blocks
 * release those buffers and the file info when the call returns.
 */
using System;
using System.Runtime.InteropServices;

namespace SetupBootstrapper
{
    static class AuthenticodeTools
    {
        /// <summary>
        /// An internal function to validate if the WinVerifyTrust function succeded.  
        /// </summary>
        [DllImport("Wintrust.dll", PreserveSig = true, SetLastError = false)]
        private static extern uint WinVerifyTrust(IntPtr hWnd, IntPtr pgActionID, IntPtr pWinTrustData);

        private static uint WinVerifyTrust(string fileName)
        {
            // The action GUID selects the generic verify policy that WinVerifyTrust applies to the
            // file.
            Guid wintrust_action_generic_verify_v2 = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");
            uint result = 0;
            // Guid.Empty leaves the file info without a known subject pointer, so it allocates
            // nothing for that.
            using (WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO(fileName, Guid.Empty))
            using (UnmanagedPointer guidPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid))),
            AllocMethod.HGlobal))
            using (UnmanagedPointer wvtDataPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_DATA))),
            AllocMethod.HGlobal))
            {
                WINTRUST_DATA data = new WINTRUST_DATA(fileInfo);
                IntPtr pGuid = (IntPtr)guidPtr;
                IntPtr pData = (IntPtr)wvtDataPtr;
                // The native function takes raw pointers, so both structures are copied into the
                // unmanaged buffers first.
                Marshal.StructureToPtr(wintrust_action_generic_verify_v2, pGuid, true);
                Marshal.StructureToPtr(data, pData, true);
                result = WinVerifyTrust(IntPtr.Zero, pGuid, pData);
                // This releases what the managed WINTRUST_DATA holds; the copy in wvtDataPtr is
                // freed by its UnmanagedPointer when the using block ends.
                data.Dispose();
            }
            return result;
        }

        public static bool IsTrusted(string fileName)
        {
            // Zero is the success status; any non-zero status returned for the file counts as not
            // trusted.
            return WinVerifyTrust(fileName) == 0;
        }
    }

    #region WINTRUST_FILE_INFO
    /// <summary>
    /// Sequential layout with Unicode strings lets the marshaler build the native structure, with
    /// the path as a wide-character string.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct WINTRUST_FILE_INFO : IDisposable
    {
        public UInt32 cbStruct;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pcwszFilePath;
        public System.IntPtr hFile;
        public System.IntPtr pgKnownSubject;
        public WINTRUST_FILE_INFO(string fileName, Guid subject)
        {
            // cbStruct holds the marshaled size of the structure, which the native API reads from
            // the structure itself.
            cbStruct = (UInt32)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            pcwszFilePath = fileName;

            // Unmanaged memory for the subject is allocated only for a non-empty GUID, and Dispose
            // frees it only in that case.
            if (subject != Guid.Empty)
            {
                pgKnownSubject = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
                Marshal.StructureToPtr(subject, pgKnownSubject, true);
            }
            else
            {
                pgKnownSubject = IntPtr.Zero;
            }
            // With no file handle, WinVerifyTrust works from the path in pcwszFilePath.
            hFile = IntPtr.Zero;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (pgKnownSubject != IntPtr.Zero)
            {
                Marshal.DestroyStructure(this.pgKnownSubject, typeof(Guid));
                Marshal.FreeHGlobal(this.pgKnownSubject);
            }
        }

        #endregion
    }
    #endregion WINTRUST_FILE_INFO

    /// <summary>
    /// Owns one unmanaged pointer and frees it with the method it was allocated by, either on
    /// Dispose or from the finalizer.
    /// </summary>
    internal sealed class UnmanagedPointer : IDisposable
    {
        IntPtr m_ptr;
        AllocMethod m_meth;
        internal UnmanagedPointer(IntPtr ptr, AllocMethod method)
        {
            m_meth = method;
            m_ptr = ptr;
        }
        ~UnmanagedPointer()
        {
            Dispose(false);
        }
        private void Dispose(bool disposing)
        {
            if (m_ptr != IntPtr.Zero)
            {
                if (m_meth == AllocMethod.HGlobal)
                {
                    Marshal.FreeHGlobal(m_ptr);
                }
                else if (m_meth == AllocMethod.CoTaskMem)
                {
                    Marshal.FreeCoTaskMem(m_ptr);
                }
                // Zeroing the field after freeing means a second Dispose, or a later finalizer
                // run, frees nothing again.
                m_ptr = IntPtr.Zero;
            }
            if (disposing)
            {
                // After an explicit Dispose the finalizer is no longer needed, so it is
                // suppressed.
                GC.SuppressFinalize(this);
            }
        }
        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        /// <summary>
        /// The implicit conversion lets an UnmanagedPointer be passed wherever an IntPtr is
        /// expected, as the WinVerifyTrust overload does.
        /// </summary>
        public static implicit operator IntPtr(UnmanagedPointer ptr)
        {
            return ptr.m_ptr;
        }
    }
}
