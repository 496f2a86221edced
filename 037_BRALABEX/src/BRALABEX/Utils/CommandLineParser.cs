using IXVEVO.SupportFramework.Common.Utilities;
using System;
using System.Reflection;
using static IXVEVO.SSF.Common.DebugLog;

namespace BRALABEX.Utils
{
    /// <summary>
    /// Static holder for launch options read from the protocol link or plain command line; the
    /// values persist for the life of the process.
    /// </summary>
    class CommandLineParser
    {
        // String containing all the command line arguments
        public static string AllArgs = string.Empty;
        /// <summary>
        /// "CyneVan"
        /// </summary>
        public static string AppProtocolPrefix = "CyneVan";

        /// <summary>
        /// Lower-case protocol prefix followed by "://"
        /// </summary>
        static string launcherprotocol = AppProtocolPrefix.ToLower() + "://";

        public static bool Register
        {
            get;
            set;
        }

        public static bool Unregister
        {
            get;
            set;
        }

        public static string LaunchPoint
        {
            get;
            set;
        }

        public static string SessionId
        {
            get;
            set;
        }

        public static bool IsSilentMode
        {
            get;
            set;
        }

        public static bool IsStateDataEnabled
        {
            get;
            set;
        }

        public static bool IsVerboseMode
        {
            get;
            set;
        }

        public static string OptionalTasks
        {
            get;
            set;
        }

        public static string Context
        {
            get;
            set;
        }

        public static string Source
        {
            get;
            set;
        }

        /// <summary>
        /// Parses command line parameters passed to the application.
        /// </summary>
        /// <param name="args">String array of command line parameters</param>
        /// <returns>bool - True=continue processing; False=do not continue processing</returns>
        public static bool ParseCommandLine(string[] args)
        {
            // Declarations
            char[] chrAnds = "&".ToCharArray();
            char[] chrEquals = "=".ToCharArray();
            string working;
            string param;
            string inputString = string.Empty;
            string inputParameter;
            string inputCommands = string.Empty;
            bool isArgsOK;

            if (IsDebug) LogDebugMessage("args.length=" + args.Length.ToString() + "\r\nargs: " + string.Join(" ", args), IndentType.None);

            // Do we have a command line?
            isArgsOK = true;
            // Any null or empty argument makes the whole parse return false.
            for (int i = 0; i < args.Length; i++)
            {
                if (string.IsNullOrEmpty(args[i]))
                {
                    isArgsOK = false;
                }
            }

            if (isArgsOK)
            {
                // With more than one argument the first one, the executable path, is skipped; a
                // single argument is used as is.
                for (int i = (args.Length > 1) ? 1 : 0; i < args.Length; i++)
                {
                    inputCommands += args[i] + " ";
                }
                inputCommands = inputCommands.Trim();

                // The URI may have a trailing forward slash. Need to remove it else Assembly.GetExecutingAssembly().GetName().Name will not be in the command line arguments while debugging
                if (inputCommands.Substring(inputCommands.Length - 1) == "/")
                {
                    inputCommands = inputCommands.Substring(0, inputCommands.Length - 1);
                }

                if (IsDebug) LogDebugMessage("InputParameters = " + inputCommands.Trim(), IndentType.None);

                // Lowered copy is used only for matching; values are cut from inputCommands so
                // their original case is kept.
                inputParameter = inputCommands.ToLower();

                //if the application protocol is part of the arg passed to application
                if (inputParameter.Equals(launcherprotocol))
                {
                    return true;
                }
                // If the first part of the passed URL string is the protocol prefix...
                else if (inputParameter.StartsWith(launcherprotocol))
                {
                    // Separate the string after the protocol prefix
                    var inputCmdlineLen = inputParameter.Length;
                    var protocolPrefixLen = launcherprotocol.Length;

                    if (inputCmdlineLen > protocolPrefixLen)
                    {
                        inputString = inputCommands.Substring(protocolPrefixLen, inputCmdlineLen - protocolPrefixLen);
                        if (IsDebug) LogDebugMessage("Input = " + inputString, IndentType.None);
                    }


                    int idxQuestionMark = inputString.IndexOf("?");

                    // Invalid input
                    if (idxQuestionMark < 0)
                    {
                        return false;
                    }

                    // requestURI holds the part up to and including the question mark, for example
                    // "run?".
                    string requestURI = inputString.Substring(0, idxQuestionMark + 1);

                    inputString = inputString.Substring(idxQuestionMark + 1);

                    // Everything after the question mark is the command
                    if (string.IsNullOrEmpty(inputString))
                    {
                        // A link ending at the question mark is accepted with no options set.
                        return true;
                    }

                    // Look for all the parameter/value pairs (separated by "&") and parse them out
                    string[] splitParams = inputString.Split(chrAnds);
                    foreach (var param1 in splitParams)
                    {
                        // Each parameter separated by two strings with an '='
                        string[] split = param1.Split(chrEquals, 2);
                        int splitLen = split.Length;
                        param = split[0]; // This is the parameter
                        // A parameter with no "=" gets an empty value.
                        working = splitLen == 1 ? "" : split[1]; // This is the value FOR the parameter

                        switch (param.ToLower())
                        {
                            case "launchpoint":
                                int result = 0;
                                // A non-numeric launch point is ignored, which later fails the
                                // LaunchPoint check.
                                if (Int32.TryParse(working, out result))
                                {
                                    LaunchPoint = working;
                                }
                                break;
                            case "sessionid":
                                // This string is inconsequential but should exist
                                SessionId = working;
                                break;
                            case "silentmode":
                                // If not null, this will be 'true' or 'false'
                                IsSilentMode = (working.ToLower() == "true");
                                break;
                            case "verbosemode":
                                // If not null, this will be 'true' or 'false'
                                IsVerboseMode = (working.ToLower() == "true");
                                break;
                            case "enablestatedata":
                                // If not null, this should be llower of string 'true'
                                IsStateDataEnabled = (working.ToLower() == "true");
                                break;
                            case "context":
                                Context = working;
                                break;
                            case "source":
                                Source = working;
                                break;
                            case "optionaltasks":
                                OptionalTasks = working.ToLower();
                                break;
                            default:
                                if (IsDebug) LogDebugMessage("Unsupported parameter: " + param, IndentType.None);
                                break;
                        }
                    }
                    var isContinueLaunch = true;
                    // Protect in case they passed "&" without anything after it
                    // SB can relaunch apps in silent mode without displaying the UI in many cases.  This should not be the case for this app.
                    if (string.IsNullOrEmpty(LaunchPoint) || (IsStateDataEnabled && ((string.IsNullOrEmpty(SessionId) || string.IsNullOrEmpty(Source)) || string.IsNullOrEmpty(Context) )))
                    {
                        isContinueLaunch = false;
                    }
                    return isContinueLaunch;
                }
                // Is this a Register request?
                else if (args.Length > 1 && args[1] == "/Register")
                {
                    Register = true;
                    return true;
                }
                // Is this an Unregister request?
                else if (args.Length > 1 && args[1] == "/Unregister")
                {
                    Unregister = true;
                    return true;
                }
                else if (args.Length > 1)
                {
                    // Any other multi-argument command line takes its launch point from a "/p"
                    // switch, defaulting to "0".
                    LaunchPoint = getLaunchPoint();
                    return true;
                }
                else if (args.Length == 1 && (args[0].ToLower() == Assembly.GetExecutingAssembly().Location.ToLower()))
                {
                    LaunchPoint = "0";
                    return true;
                }
                else if(args[0].ToLower() == Assembly.GetExecutingAssembly().GetName().Name.ToLower())
                {
                    LaunchPoint = "0";
                    return true;
                }
                else if (args[0].ToLower() == Assembly.GetExecutingAssembly().GetName().Name.ToLower() + ".exe")
                {
                    LaunchPoint = "0";
                    return true;
                }
            }
            // Default
            return false;
        }

        /// <summary>
        /// Returns the number after the first "/p" switch, matched in any case, or "0" when the
        /// switch is missing, has no value or the value is not an integer.
        /// </summary>
        private static string getLaunchPoint()
        {
            // Used for monitoring
            string lpValue = "0";
            string[] args = Environment.GetCommandLineArgs();
            for (int i = 0; i <= args.Length - 1; i++)
            {
                string item = args[i];
                if (item.ToLower().Equals("/p"))
                {
                    if (args.Length > i + 1)
                    {
                        int resultNUM = 0;
                        lpValue = args[i + 1];
                        if (!Int32.TryParse(lpValue, out resultNUM))
                        {
                            lpValue = "0";
                        }
                    }
                    break;
                }
            }
            return lpValue;
        }
    }
}
