/*
 * Exposes user32's RegisterWindowMessage, which maps a message name to a system-wide message
 * identifier.
 */
using System.Runtime.InteropServices;

namespace SetupBootstrapper
{
    static class Win32
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern uint RegisterWindowMessage(string lpString);
    }
}
