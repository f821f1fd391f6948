namespace SetupBootstrapper
{
    /// <summary>
    /// A target folder of a package that the user may move, named by its directory property.
    /// A cost that is not fixed is asked from the owner through CostRequest.
    /// </summary>
    public class CustomDir
    {
        private readonly long cost;
        private readonly bool fixedCost;

        public event featureCost CostRequest;
        public event setDir TargetDirChanged;

        public CustomDir(string pathname, string defaultDirectory, string targetDirectory, string title, long cost, bool fixedCost)
        {
            Pathname = pathname;
            DefaultDirectory = defaultDirectory;
            TargetDirectory = targetDirectory;
            Title = title;
            this.cost = cost;
            this.fixedCost = fixedCost;
        }

        /// <summary>
        /// The directory property, such as INSTALLDIR.
        /// </summary>
        public string Pathname { get; private set; }

        public string DefaultDirectory { get; private set; }

        public string TargetDirectory { get; private set; }

        public string Title { get; private set; }

        /// <summary>
        /// The bytes needed when the folder is placed at path.
        /// </summary>
        public long GetCost(string path)
        {
            if (!fixedCost && CostRequest != null)
            {
                return CostRequest(this, path);
            }
            return cost;
        }

        public void SetTargetDir(string path)
        {
            TargetDirectory = path;
            if (TargetDirChanged != null)
            {
                TargetDirChanged(this);
            }
        }
    }
}
