using System;
using System.Linq;

namespace ObvoFen.Models
{
    /// <summary>
    /// The program's arguments: an obvofen:// link (obvofen://run?LaunchPoint=71&amp;Device=SN&amp;SessionId=...),
    /// or /p &lt;launch point&gt;, /sn &lt;serial number&gt;, /silent, /verbose, and /register or /unregister.
    /// </summary>
    internal static class CommandLineParser
    {
        private static readonly string[] args = Environment.GetCommandLineArgs().Skip(1).ToArray();

        private static string Link => args.FirstOrDefault(arg => arg.StartsWith(CommonUtils.UrlProtocol + "://", StringComparison.OrdinalIgnoreCase));

        private static string LinkValue(string name)
        {
            if (Link != null && Link.Contains("?"))
            {
                foreach (string pair in Link.Substring(Link.IndexOf('?') + 1).TrimEnd('/').Split('&'))
                {
                    string[] nameValue = pair.Split(new[] { '=' }, 2);
                    if (nameValue.Length == 2 && nameValue[0].Equals(name, StringComparison.OrdinalIgnoreCase))
                        return Uri.UnescapeDataString(nameValue[1]);
                }
            }
            return string.Empty;
        }

        private static int SwitchIndex(string name) => Array.FindIndex(args, arg => arg.Equals(name, StringComparison.OrdinalIgnoreCase));

        /// <summary>The link's parameter, else the value after the switch.</summary>
        private static string Value(string linkName, string switchName)
        {
            string value = LinkValue(linkName);
            int index = SwitchIndex(switchName);
            return value != string.Empty || index < 0 || index + 1 >= args.Length ? value : args[index + 1];
        }

        private static bool Flag(string linkName, string switchName)
        {
            return SwitchIndex(switchName) >= 0 || LinkValue(linkName).Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        internal static string LaunchPoint => Value("LaunchPoint", "/p");
        internal static string SessionId => Value("SessionId", "/session");
        internal static string PrinterSerialNumber => Value("Device", "/sn");
        internal static string Context => Value("Context", "/context");
        internal static string Source => Value("Source", "/source");
        internal static bool IsSilentMode => Flag("Silent", "/silent");
        internal static bool IsVerboseMode => Flag("Verbose", "/verbose");
        internal static bool IsStateDataEnabled => Flag("EnableStateData", "/statedata");
        internal static bool Register => SwitchIndex("/register") >= 0;
        internal static bool Unregister => SwitchIndex("/unregister") >= 0;
        /// <summary>A link whose parameters cannot be read.</summary>
        internal static bool HasLinkError => Link != null && !Link.Contains("?");
    }

    /// <summary>Registers or unregisters the obvofen:// protocol when the arguments ask to.</summary>
    internal class CustomProtocolManager
    {
        public bool ParsingError { get; } = CommandLineParser.HasLinkError;

        public bool RegisteringActionRequested()
        {
            if (!CommandLineParser.Register)
                return false;
            IXVEVO.SupportFramework.Common.Utilities.CustomProtocol.RegisterUrlProtocol(CommonUtils.UrlProtocol, System.Reflection.Assembly.GetExecutingAssembly().Location, false);
            return true;
        }

        public bool UnregisteringActionRequested()
        {
            if (!CommandLineParser.Unregister)
                return false;
            IXVEVO.SupportFramework.Common.Utilities.CustomProtocol.UnregisterUrlProtocol(CommonUtils.UrlProtocol, System.Reflection.Assembly.GetExecutingAssembly().Location, false, true);
            return true;
        }
    }
}
