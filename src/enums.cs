/*
 * Request names an action asked of an installable unit and State its installed status;
 * ICustomizable exposes one of each.
 */
using SetupBootstrapper;

namespace SetupBootstrapper
{
    public enum Request
    {
        already,
        defaultDisable,
        done,
        failure,
        ignore,
        inProgress,
        install,
        reinstall,
        setDefault,
        uninstall,
        update,
        adminInstall,
        reboot
    }

    public enum State
    {
        Absent,
        Newer,
        Older,
        Same,
        Unknown,
        AlreadyUpgraded
    }
}
