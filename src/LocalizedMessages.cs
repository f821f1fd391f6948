/*
 * Builds a one-time table from %placeholder% tokens to strings from a ResourceManager and
 * substitutes them into status and MSI messages. Initialize must run before Resolve, because
 * Replacements stays null until then. Later Initialize calls are ignored even when they pass a
 * different ResourceManager. Resolve_msi_message builds on Resolve and also cuts the message down
 * to its last sentence.
 */
using System.Collections.Generic;
using System.Resources;

namespace SetupBootstrapper
{
    /// <summary>
    /// Maps placeholder strings embedded in MSI/SLM messages to localized resource values.
    /// </summary>
    public static class LocalizedMessages
    {
        public static Dictionary<string, string> Replacements { get; private set; }

        private static bool _initialized;

        public static void Initialize(ResourceManager rm)
        {
            if (_initialized) return;

            Replacements = new Dictionary<string, string>
            {
                { "%progrInstall%", rm.GetString("progrInstall") },
                { "%progrReinstall%", rm.GetString("progrReinstall") },
                { "%progrUpdate%", rm.GetString("progrUpdate") },
                { "%progrUninstall%", rm.GetString("progrUninstall") },
                { "%todoInstall%", rm.GetString("todoInstall") },
                { "%todoUpdate%", rm.GetString("todoUpdate") },
                { "%todoUninstall%", rm.GetString("todoUninstall") },
                { "%todoReinstall%", rm.GetString("todoReinstall") },
                { "%statAlready%", rm.GetString("statAlready") },
                { "%statInstall%", rm.GetString("statInstall") },
                { "%statUninstall%", rm.GetString("statUninstall") },
                { "%statReinstall%", rm.GetString("statReinstall") },
                { "%statUpdate%", rm.GetString("statUpdate") },
                { "%statDone%", rm.GetString("statDone") },
                { "%statFailure%", rm.GetString("statFailure") },
                { "%statReboot%", rm.GetString("statReboot") },
                { "%statCancel%", rm.GetString("statCancel") },
                { "%statIgnore%", rm.GetString("statIgnore") },
            };

            _initialized = true;
        }

        /// <summary>
        /// Only the first key found during dictionary enumeration is replaced, though every
        /// occurrence of that key is. Example: "%progrInstall% %statDone%" gets only one of its two
        /// tokens resolved.
        /// </summary>
        public static string Resolve(string message)
        {
            foreach (KeyValuePair<string, string> replacement in Replacements)
            {
                if (message.Contains(replacement.Key))
                {
                    return message.Replace(replacement.Key, replacement.Value);
                }
            }
            return message;
        }

        /// <summary>
        /// Resolves placeholders in a message and keeps only the part
        /// after the last sentence separator.
        /// </summary>
        public static string Resolve_msi_message(string message, string language_suffix)
        {
            // Placeholders are resolved before the sentence cut, so text inserted from resources
            // can hold the separator.
            message = LocalizedMessages.Resolve(message);

            string msiMsgSuffix = ". ";
            // The preferred separator depends on the suffix. If it does not occur, the other one
            // is tried, and if neither occurs the whole message is kept.
            if (language_suffix == "_jpn") msiMsgSuffix = "。 ";

            if (message.LastIndexOf(msiMsgSuffix) == -1)
            {
                if (language_suffix == "_jpn")
                    msiMsgSuffix = ". ";
                else
                    msiMsgSuffix = "。 ";
            }
            if (message.Contains(msiMsgSuffix))
            {
                // Both separators are two characters long, so +2 starts just past either one.
                // Example: "Copying files. Please wait" becomes "Please wait".
                message = message.Substring(message.LastIndexOf(msiMsgSuffix) + 2);
            }

            // Every '>' is turned into a space in the returned text.
            return message.Replace('>', ' ');
        }
    }
}
