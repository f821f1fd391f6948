namespace SetupBootstrapper
{
    /// <summary>
    /// Exit codes for command lines that cannot be used. They avoid 0 and 100 (success and failure
    /// of a run) and 1602 (cancelled).
    /// </summary>
    public enum ErrorCode
    {
        INVALID_INSTALLER_DIRECTORY = 10,
        INTUNE_TARGETPATH_MISMATCH = 11,
        INVALID_RESULTXML_PATH = 12,
        INVALID_ARTIFACTINFO_PATH = 13,
        INVALID_STATUSFILE_PATH = 14,
        INVALID_LOG_PATH = 15
    }

    /// <summary>
    /// Error codes that the setup reports for its own failures; none is 0 or 1602.
    /// </summary>
    public enum SetupErrors
    {
        CriticalErrorOccured = 20,
        IntuneWinAppUtilMissing = 21,
        GenericIntuneWinCmdLineError = 22
    }
}
