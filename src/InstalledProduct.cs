using WixToolset.Dtf.WindowsInstaller;

namespace SetupBootstrapper
{
    /// <summary>
    /// An installed product that a package replaces: it is removed before the package installs.
    /// </summary>
    public class InstalledProduct : MSIInstallation
    {
        private readonly ProductInstallation product;
        private readonly Log log;

        public InstalledProduct(ProductInstallation product, Log log)
        {
            this.product = product;
            this.log = log;
        }

        public override string Name
        {
            get
            {
                return product.ProductName;
            }
        }

        /// <summary>
        /// Removes the product; a failure is reported through ReportError and gives false.
        /// </summary>
        public bool Uninstall(InstallUIOptions uiOptions, bool verbose)
        {
            statusUpdate("%progrUninstall%", Name);
            InstallerException error = runEngine(() => Installer.ConfigureProduct(product.ProductCode, 0, InstallState.Absent, ""), uiOptions, log, verbose);
            if (error != null)
            {
                reportError(Name, "removal_failed", error.Message, error.ErrorCode);
                return false;
            }
            statusUpdate("%statDone%", Name);
            return true;
        }
    }
}
