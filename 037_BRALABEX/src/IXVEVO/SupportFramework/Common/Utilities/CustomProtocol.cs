using Microsoft.Win32;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    /// <summary>
    /// Registers a program as the handler of a URL protocol ("name://..."): the Windows classes key
    /// of the protocol, marked "URL Protocol", whose open command starts the program with the link.
    /// </summary>
    public static class CustomProtocol
    {
        /// <summary>What the last call did, for the debug log.</summary>
        public static string DebugLog { get; private set; }

        private static RegistryKey Classes(bool currentUser)
        {
            return (currentUser ? Registry.CurrentUser : Registry.LocalMachine).CreateSubKey(@"Software\Classes");
        }

        private static string Command(string applicationPath)
        {
            return "\"" + applicationPath + "\" \"%1\"";
        }

        public static void RegisterUrlProtocol(string protocol, string applicationPath, bool currentUser)
        {
            using (RegistryKey classes = Classes(currentUser))
            using (RegistryKey key = classes.CreateSubKey(protocol))
            {
                key.SetValue("", "URL:" + protocol + " Protocol");
                key.SetValue("URL Protocol", "");
                using (RegistryKey command = key.CreateSubKey(@"shell\open\command"))
                    command.SetValue("", Command(applicationPath));
            }
            DebugLog = "Registered protocol " + protocol + " to " + applicationPath;
        }

        /// <summary>
        /// Removes the protocol's key; with onlyOwn, only when its open command starts this application.
        /// </summary>
        public static void UnregisterUrlProtocol(string protocol, string applicationPath, bool currentUser, bool onlyOwn)
        {
            using (RegistryKey classes = Classes(currentUser))
            {
                string command;
                using (RegistryKey open = classes.OpenSubKey(protocol + @"\shell\open\command"))
                    command = open?.GetValue("") as string;
                if (command == null || (onlyOwn && command != Command(applicationPath)))
                {
                    DebugLog = "Protocol " + protocol + " is not registered to " + applicationPath;
                    return;
                }
                classes.DeleteSubKeyTree(protocol);
            }
            DebugLog = "Unregistered protocol " + protocol;
        }
    }
}
