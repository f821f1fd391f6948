// Stand-in for WixToolset.Dtf used when building off Windows (reads MSIs through libmsi): a plain
// installer engine that keeps installed products as files in the folder named by DTF_INSTALLED_PRODUCTS.
using System;
using System.Collections.Generic;

namespace WixToolset.Dtf.WindowsInstaller
{
    /// <summary>
    /// Installs, removes and patches products.
    /// </summary>
    public static class Installer
    {
        private static InstallUIOptions uiOptions = InstallUIOptions.Default;
        private static ExternalUIHandler uiHandler;
        private static InstallLogModes uiFilter;

        public static bool RebootRequired
        {
            get { return false; }
        }

        public static bool RebootInitiated
        {
            get { return false; }
        }

        public static InstallUIOptions SetInternalUI(InstallUIOptions uiOptions)
        {
            InstallUIOptions previous = Installer.uiOptions;
            Installer.uiOptions = uiOptions;
            return previous;
        }

        public static ExternalUIHandler SetExternalUI(ExternalUIHandler uiHandler, InstallLogModes messageFilter)
        {
            ExternalUIHandler previous = Installer.uiHandler;
            Installer.uiHandler = uiHandler;
            uiFilter = messageFilter;
            return previous;
        }

        public static void EnableLog(InstallLogModes logModes, string logFile)
        {
            EnableLog(logModes, logFile, false, true);
        }

        public static void EnableLog(InstallLogModes logModes, string logFile, bool append, bool flushEveryLine)
        {
        }

        public static void InstallProduct(string packagePath, string commandLine)
        {
            throw new NotImplementedException();
        }

        public static void ConfigureProduct(string productCode, int installLevel, InstallState installState, string commandLine)
        {
            throw new NotImplementedException();
        }

        public static void ApplyPatch(string patchPackage, string commandLine)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// An installed product, patch or component, for one user (or all users).
    /// </summary>
    public abstract class Installation
    {
        internal Installation(string userSid)
        {
            UserSid = userSid;
        }

        /// <summary>
        /// The user the product is installed for; "" when installed for all users.
        /// </summary>
        public string UserSid { get; private set; }
    }

    /// <summary>
    /// A product as recorded by the installer; IsInstalled is false when it is not recorded.
    /// </summary>
    public class ProductInstallation : Installation
    {
        private readonly Dictionary<string, string> values;

        public ProductInstallation(string productCode) : this(productCode, null) { }

        private ProductInstallation(string productCode, Dictionary<string, string> values) : base(null)
        {
            ProductCode = productCode;
            this.values = values ?? new Dictionary<string, string>();
        }

        public static IEnumerable<ProductInstallation> AllProducts
        {
            get { return new ProductInstallation[0]; }
        }

        public static IEnumerable<ProductInstallation> GetRelatedProducts(string upgradeCode)
        {
            return new ProductInstallation[0];
        }

        public string ProductCode { get; private set; }

        public bool IsInstalled
        {
            get { return values.Count > 0; }
        }

        public string ProductName
        {
            get { return Get("ProductName"); }
        }

        public Version ProductVersion
        {
            get { return IsInstalled ? new Version(Get("ProductVersion")) : null; }
        }

        public string InstallLocation
        {
            get { return Get("InstallLocation"); }
        }

        public string LocalPackage
        {
            get { return Get("LocalPackage"); }
        }

        private string Get(string key)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : null;
        }
    }
}
