namespace SetupBootstrapper
{
    /// <summary>
    /// A feature of an MSI package that the user may select; Install says whether it is installed.
    /// </summary>
    public class MSIFeature
    {
        public MSIFeature(string name, string title, string description, bool install)
        {
            Name = name;
            Title = title;
            Description = description;
            Install = install;
        }

        public string Name { get; private set; }

        public string Title { get; private set; }

        public string Description { get; private set; }

        public bool Install { get; set; }
    }
}
