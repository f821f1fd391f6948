using System;
using System.Runtime.InteropServices;

namespace SetupBootstrapper
{
    /// <summary>
    /// The WINTRUST_DATA that WinVerifyTrust reads, fields in native order. It checks one file with
    /// no UI; pFile holds a native copy of the file info, freed by Dispose after the call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct WINTRUST_DATA : IDisposable
    {
        public UInt32 cbStruct;
        public IntPtr pPolicyCallbackData;
        public IntPtr pSIPClientData;
        public UiChoice dwUIChoice;
        public RevocationCheckFlags fdwRevocationChecks;
        public UnionChoice dwUnionChoice;
        public IntPtr pFile;
        public StateAction dwStateAction;
        public IntPtr hWVTStateData;
        public IntPtr pwszURLReference;
        public TrustProviderFlags dwProvFlags;
        public UIContext dwUIContext;
        public IntPtr pSignatureSettings;

        public WINTRUST_DATA(WINTRUST_FILE_INFO fileInfo)
        {
            cbStruct = (UInt32)Marshal.SizeOf(typeof(WINTRUST_DATA));
            pPolicyCallbackData = IntPtr.Zero;
            pSIPClientData = IntPtr.Zero;
            dwUIChoice = UiChoice.NoUI;
            fdwRevocationChecks = RevocationCheckFlags.None;
            dwUnionChoice = UnionChoice.File;
            pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            Marshal.StructureToPtr(fileInfo, pFile, false);
            dwStateAction = StateAction.Ignore;
            hWVTStateData = IntPtr.Zero;
            pwszURLReference = IntPtr.Zero;
            dwProvFlags = TrustProviderFlags.Safer;
            dwUIContext = UIContext.Execute;
            pSignatureSettings = IntPtr.Zero;
        }

        /// <summary>
        /// Frees the native file info, the path string it points to included.
        /// </summary>
        public void Dispose()
        {
            if (pFile != IntPtr.Zero)
            {
                Marshal.DestroyStructure(pFile, typeof(WINTRUST_FILE_INFO));
                Marshal.FreeHGlobal(pFile);
                pFile = IntPtr.Zero;
            }
        }
    }

    /// <summary>
    /// These values are passed to native trust verification, so each number must match what the
    /// native side expects, not just the name.
    /// </summary>
    internal enum UiChoice : int
    {
        All = 1,
        NoUI = 2,
        NoBad = 3,
        NoGood = 4
    }

    /// <summary>
    /// WholeChain takes the value 1 from the implicit numbering that follows None = 0.
    /// </summary>
    internal enum RevocationCheckFlags : int
    {
        None = 0,
        WholeChain
    };


    /// <summary>
    /// The numbers 0 to 4 come from declaration order, so inserting a member would shift every
    /// value after it.
    /// </summary>
    internal enum StateAction : int
    {
        Ignore = 0,
        Verify,
        Close,
        AutoCache,
        AutoCacheFlush
    }


    /// <summary>
    /// Bit flags that can be combined with OR, so each member must stay a distinct power of two.
    /// </summary>
    internal enum TrustProviderFlags : int
    {
        UseIE4Trust = 0x1,

        /// <summary>
        /// Suppresses IE4 Chain dialog upon finding invalid signature
        /// </summary>
        NoIE4Chain = 0x2,

        NoPolicyUsage = 0x4,

        RevocationCheckNone = 0x10,

        /// <summary>
        /// Check for revocation on leaf certificate only
        /// </summary>
        RevocationCheckEndCert = 0x20,

        /// <summary>
        /// Check for revocation on all certificates in the chain. Fails on non-available CRL's
        /// Does not include root certificate.
        /// </summary>
        RevocationCheckChain = 0x40,

        /// <summary>
        /// Check for revocation on all certificates in the chain. Fails on non-available CRL's
        /// Excludes root certificate.
        /// </summary>
        RecovationCheckChainExcludeRoot = 0x80,

        /// <summary>
        /// Safer does more detailed checking on some information in the certificate object.
        /// Included in the detailed checking is enhanced key usage checking - allow
        /// callers to pass in usage attribute to check.
        ///
        /// Safer is only available in WinXP SP2 and Win2k3
        ///
        /// Some key usage names are when ==
        /// Net Ping == SAFER_KEYUSAGE_NETPING
        /// Calendar == SAFER_KEYUSAGE_CALENDAR
        /// EFS == SAFER_KEYUSAGE_EFS
        /// Web Dev == SAFER_KEYUSAGE_WEBDEV
        /// Mail == SAFER_KEYUSAGE_MAIL
        /// SAFER_KEYUSAGE_PUBLISHING
        /// SAFER_KEYUSAGE_LOTUSNOTES
        /// SAFER_KEYUSAGE_VISIO
        /// SAFER_KEYUSAGE_WINDOWS_CATALOG
        /// SAFER_KEYUSAGE_WINDOWS_KDC
        /// SAFER_KEYUSAGE_DOWNLOAD
        /// </summary>
        Safer = 0x100,

        /// <summary>
        /// Allow caller to generate new per CAD" hash and use this in comparisons to ensure
        /// not only the same file, but specifically the same file from the publisher.
        /// </summary>
        HashOnly = 0x200,

        /// <summary>
        /// By default, all cert chains that end in a non-standard root CA are considered
        /// "suspect" because the user has not (explicitly) chosen this root. Specifying
        /// this flag causes the default checks to be run (as well as the specified
        /// override)
        /// </summary>
        UseDefaultOSVerCheck = 0x400,

        /// <summary>
        /// Allows for revocation status of certs that have expired after their timestamp.
        /// Essentially allows for lifetime signing
        /// </summary>
        LifetimeSigning = 0x800,
    }



    /// <summary>
    /// The union choice determines which entry within the union of data structures
    /// is active for this call. Choose one and make sure that all references in
    /// the rest of the structures reflect this choice.
    /// </summary>
    internal enum UnionChoice : int
    {
        /// <summary>
        /// Numbering starts at 1, so Catalog, Blob, Signer and Cert are 2, 3, 4 and 5.
        /// </summary>
        File = 1,
        Catalog,
        Blob,
        Signer,
        Cert
    }



    internal enum UIContext : int
    {
        Execute = 0,
        Install = 1
    }
}
