namespace SetupBootstrapper
{
    /// <summary>
    /// A target folder of a package that the user may move, named by its directory property.
    /// </summary>
    public class CustomDir
    {
        private readonly long cost;

        public CustomDir(string pathname, string defaultDirectory, string targetDirectory, string title, long cost, bool fixedCost)
        {
            Pathname = pathname;
            DefaultDirectory = defaultDirectory;
            TargetDirectory = targetDirectory;
            Title = title;
            this.cost = cost;
        }

        /// <summary>
        /// The directory property, such as INSTALLDIR.
        /// </summary>
        public string Pathname { get; private set; }

        public string DefaultDirectory { get; private set; }

        public string TargetDirectory { get; private set; }

        public string Title { get; private set; }

        /// <summary>
        /// The bytes needed when the folder is placed at path: the files' size wherever it goes.
        /// </summary>
        public long GetCost(string path)
        {
            return cost;
        }

        public void SetTargetDir(string path)
        {
            TargetDirectory = path;
        }
    }
}
