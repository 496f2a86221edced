/*
 * Wraps a CASL COM interop library that is loaded by reflection at run time. The static
 * constructor finds the interop assembly in one of two install folders and checks its signature.
 * It then creates one command object and caches the names of the GET, SET and EXECUTE commands it
 * supports; _initialized becomes true only when all of this succeeds. The Get, Set and Execute
 * wrappers share that object under one lock and refuse unlisted commands. They turn failures into
 * log entries and event-log warnings instead of exceptions, mapping COM HRESULTs to text through
 * the error table. The version is read from the CaslVer.exe file, with a CASL GET as fallback.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using System.Diagnostics;
using System.IO;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.Talsatro.TransferInterface.Utils;


namespace IXVEVO.ActiveHealth.Commons.Utils
{
    public class CaslUtils
    {

        /// <summary>
        /// This is the signer subject expected when only the older install folder is found; the
        /// newer folder is checked against a different subject.
        /// </summary>
        private const String OLD_CASL_SUBJECT_NAME = "CN=Velvito-Calmelix Company, O=Velvito-Calmelix Company, L=Springfield, S=California, C=US";
        private static readonly ILog LOG = LogManager.GetLogger(typeof(CaslUtils));
        /// <summary>
        /// This path is set in the static constructor and read by CaslVersionFromExe.
        /// </summary>
        private static String CASL_VER_EXE_PATH;
        private static String CASL_INTEROP_LOCATION;
        /// <summary>
        /// The three lists are filled once in the static constructor. Each wrapper checks command
        /// names against them with an exact, case-sensitive Contains.
        /// </summary>
        private static List<String> _supportedGetCommands = new List<String>();
        private static List<String> _supportedSetCommands = new List<String>();
        private static List<String> _supportedExecuteCommands = new List<String>();
        /// <summary>
        /// A single lock serialises every GET, SET and EXECUTE on the shared command object.
        /// </summary>
        private static Object _mutexLock = new Object();
        private static Assembly _caslAssembly;
        private static Type _caslCommandType;
        /// <summary>
        /// This one instance of the interop command class is reused by every call.
        /// </summary>
        private static Object _caslCommand;
        /// <summary>
        /// It is set only as the last step of a fully successful static constructor; every wrapper
        /// returns early while it is false.
        /// </summary>
        private static bool _initialized = false;
        /// <summary>
        /// Keys are HRESULT values stored as unsigned integers. COMException.HResult is a signed
        /// int, so the wrappers cast it before lookup. For example, -2147479550 becomes 0x80001002.
        /// </summary>
        private static Dictionary<UInt32, String> CASL_ERROR_CODES = new Dictionary<UInt32, String>() {
            { 0x00000000, "Method successful"  },
            { 0x80000001, "Return value from BIOS indicating that data is pending."  },
            { 0x80000002, "Return value from BIOS indicating an invalid signature."  },
            { 0x80000003, "Return value from BIOS indicating an invalid command value."  },
            { 0x80000004, "Return value from BIOS indicating an invalid command type."  },
            { 0x80000005, "Return value from BIOS indicating invalid data size."  },
            { 0x80000006, "Return value from BIOS indicating an invalid command parameter."  },
            { 0x80000007, "Return value from BIOS indicating that a secure/encrypted command is required."  },
            { 0x80000008, "Return value from BIOS indicating that no secure session established."  },
            { 0x80000009, "Return value from BIOS indicating that a secure session is already established."  },
            { 0x8000000a, "Return value from BIOS indicating that the attempt to start a secure session has failed."  },
            { 0x8000000b, "Return value from BIOS indicating some other permission/authentication has failed."  },
            { 0x8000000c, "Return value from BIOS indicating an invalid username."  },
            { 0x8000000d, "Return value from BIOS indicating a hardware error example is failure to write to the flash."  },
            { 0x8000000e, "Return value from BIOS indicating an invalid administrator password."  },
            { 0x8000000f, "Return value from BIOS indicating that an invalid number of bytes was attempted to be read from or written to flash memory."  },
            { 0x80000010, "Return value from BIOS indicating an invalid offset was passed for a flash read or write operation."  },
            { 0x80000011, "Return value from BIOS indicating an invalid flash interface version."  },
            { 0x80000012, "Return value from BIOS indicating an invalid flash memory checksum."  },
            { 0x80000013, "Return value from BIOS indicating a flash operation is already in progress."  },
            { 0x80000014, "Return value from BIOS indicating that a flash-in-progress flag has not been set."  },
            { 0x8000001c, "Return value from BIOS indicating an unknown error."  },
            { 0x80000020, "Return value from BIOS indicating that a theft recovery key has already been activated."  },
            { 0x80000021, "Return value from BIOS indicating that an invalid theft recovery key has been provided."  },
            { 0x80000022, "Return value from BIOS indicating that the theft recovery retry count has been exceeded."  },
            { 0x80000023, "Return value from BIOS indicating that the presented theft recovery key does not match."  },
            { 0x80000024, "Return value from BIOS indicating that a proposed new user name already exists."  },
            { 0x80000025, "Return value from BIOS indicating that a requested user is not present in BIOS."  },
            { 0x80000026, "Return value from BIOS indicating that no Auth.Next Domain policy has been set yet."  },
            { 0x80000027, "Return value from BIOS indicating that the BIOS domain is not yet enabled."  },
            { 0x80000028, "Return value from BIOS indicating that a proposed BIOS admin password violates the BIOS password policy."  },
            { 0x80000029, "Return value from BIOS indicating that a password can NOT be input using BIOS input mechanisms.Used with command enBIOSSecurityCommandTypes.e_GET_VALIDATE_WINDOWS_PASSWORD."  },
            { 0x80000030, "Return value from BIOS indicating that the Token Policy not set"  },
            { 0x80000031, "Return value from BIOS indicating that the IXVEVO SpareKey override policy not set"  },
            { 0x80000032, "Return value from BIOS indicating that the number of PT Users added to BIOS has exceeded the maximum limit."  },
            { 0x80000033, "Keyboard layout provided to validate a password is not supported by the BIOS domain"  },
            { 0x80000034, "Battery not available"  },
            { 0x80000035, "Embedded controller unable to perform the command"  },
            { 0x80000036, "Embedded controller unable to perform the command as a battery control operation is in progress"  },
            { 0x80000037, "Battery detected but not communicating. (The embedded controller will trickle charge the battery for 30 seconds if it is not communicating to wake up the battery.)"  },
            { 0x80000038, "Administrator password not set - Set VT possible return code"  },
            { 0x80000039, "Peak Power Shift and Charging schedules are in conflict after Set."  },
            { 0x80000040, "Return value from BIOS indicating that Firebird is already active and not available."  },
            { 0x80000041, "Return value from BIOS indicating that Firebird timed out on last command."  },
            { 0x80000042, "Return value from BIOS indicating that the given customer public key does not exist."  },
            { 0x80000043, "Return value from BIOS indicating that the Remote Secure Erase feature has been permanently disabled"  },
            { 0x80000044, "Return value from BIOS indicating that the SMC command blob for RSE is missing the public key or customer name."  },
            { 0x80000045, "Return value from BIOS indicating that there is no Remote Secure Erase log entry."  },
            { 0x800000fe, "Unable to communicate with BIOS."  },
            { 0x80001001, "A general exception occurred"  },
            { 0x80001002, "The command/method is invalid or not supported"  },
            { 0x80001003, "The XML supplied does not comply with the schema as outlined in hpCasl.xsd"  },
            { 0x80001005, "The calling process is not signed by Velvito-Calmelix"  },
            { 0x80001006, "Invalid parameter to Get/Set/Execute method. The command is not supported."  },
            { 0x80001007, "XML element not found in the specified XML document."  },
            { 0x80001008, "Not authorized to access the info."  },
            { 0x80001009, "The value is out of valid range."  },
            { 0x8000100a, "The process does not have elevated privilege."  },
            { 0x8000100b, "The command name is null"  },
            { 0x8000100c, "A necessary component is missing"  },
            { 0x8000100d, "The event has already been registered as shared"  },
            { 0x8000100e, "The event has already been registered as exclusive"  },
            { 0x8000100f, "The event has already been registered"  },
            { 0x80001010, "The event has not been registered"  },
            { 0x80001011, "CASL notification fails to start"  },
            { 0x80001012, "The data was not provided by the source (usually BIOS)"  },
            { 0x80001013, "The command is not supported on the system under the current conditions"  },
            { 0x80001014, "The system failed to perform a memory allocation"  },
            { 0x80001015, "The call to the plug-in did not arrive via the CASL Library"  },
            { 0x80001016, "Same as VDS_E_NOT_ENOUGH_SPACE. See vdserr.h.There is not enough space availabe to create the HP_TOOLS partition."  },
            { 0x80001017, "Same as VDS_E_PARTITION_LIMIT_REACHED. See vdserr.h.The maximum number of partitions (primary partitions or primary partitions with an extended partition) already exists when the caller tries to create an additional primary partition or extended partition."  },
            { 0x80001018, "Returned when an attempt is made to create an HP_TOOLS partition on a GPT disk.Currently only MBR disks are supported."  },
            { 0x80001019, "The HP_TOOLS partition is available but there is no drive letter associated with it.Access MUST be made via the GUID path or not at all."  },
            { 0x8000101a, "The HP_TOOLS partition is available but there is no drive letter associated with it.Access MUST be made via the GUID path or not at all."  },
            { 0x800010ff, "An unknown error has occurred. " }
        };
        /// <summary>
        /// This runs once, before the first use of any static member. It catches every exception,
        /// so type initialisation itself never fails, and the class stays usable with _initialized
        /// left false.
        /// </summary>
        static CaslUtils()
        {
            try
            {
                LOG.Debug("Static constructor initialized");
                // On a 64-bit OS, Program Files (x86) is used, so both candidate installs are
                // looked for in the 32-bit folder.
                CASL_VER_EXE_PATH = String.Format(@"{0}\Velvito-Calmelix\Shared\CaslVer.exe", Environment.GetFolderPath(Environment.Is64BitOperatingSystem ? Environment.SpecialFolder.ProgramFilesX86 : Environment.SpecialFolder.ProgramFiles));
                String HP_CASL_VER_EXE_PATH = String.Format(@"{0}\IXVEVO\Shared\CaslVer.exe", Environment.GetFolderPath(Environment.Is64BitOperatingSystem ? Environment.SpecialFolder.ProgramFilesX86 : Environment.SpecialFolder.ProgramFiles));
                String OLD_CASL_INTEROP_LOCATION = String.Format(@"{0}\Velvito-Calmelix\Shared\Net4.5\Interop.hputilsLib.dll", Environment.GetFolderPath(Environment.Is64BitOperatingSystem ? Environment.SpecialFolder.ProgramFilesX86 : Environment.SpecialFolder.ProgramFiles));
                String NEW_CASL_INTEROP_LOCATION = String.Format(@"{0}\IXVEVO\Shared\Net4.5\Interop.hputilsLib.dll", Environment.GetFolderPath(Environment.Is64BitOperatingSystem ? Environment.SpecialFolder.ProgramFilesX86 : Environment.SpecialFolder.ProgramFiles));
                // If both installs exist, the newer folder wins and the older one is never
                // checked.
                if (File.Exists(NEW_CASL_INTEROP_LOCATION))
                {
                    LOG.Info("Using CASL 7+.X");
                    CASL_VER_EXE_PATH = HP_CASL_VER_EXE_PATH;
                    CASL_INTEROP_LOCATION = NEW_CASL_INTEROP_LOCATION;

                    // A failed signature check returns before the assembly is loaded, leaving
                    // _initialized false, so every later call returns default(T).
                    if (!SecurityUtils.VerifyFileSignature(new FileInfo(CASL_INTEROP_LOCATION), "CN=Velvito-Calmelix Company, O=Velvito-Calmelix Company, L=Springfield, S=California, C=US, PostalCode=00000, STREET=100 Main Street, SERIALNUMBER=0000000, OID.1.3.6.1.4.1.311.60.2.1.2=Delaware, OID.1.3.6.1.4.1.311.60.2.1.3=US, OID.2.5.4.15=Private Organization"))
                    {
                        LOG.Warn("CASL assembly isn't signed");
                        EventLogUtils.WriteEntryInEvents("CASL assembly isn't signed", EventLogEntryType.Warning, WindowsEventCodes.CaslIncorrectlySigned);
                        return;
                    }
                }
                else if (File.Exists(OLD_CASL_INTEROP_LOCATION))
                {
                    LOG.Info("Using CASL 6.X");
                    CASL_VER_EXE_PATH = CASL_VER_EXE_PATH;
                    CASL_INTEROP_LOCATION = OLD_CASL_INTEROP_LOCATION;
                    if (!SecurityUtils.VerifyFileSignature(new FileInfo(CASL_INTEROP_LOCATION), OLD_CASL_SUBJECT_NAME)) {
                        LOG.Warn("CASL assembly isn't signed");
                        EventLogUtils.WriteEntryInEvents("CASL assembly isn't signed", EventLogEntryType.Warning, WindowsEventCodes.CaslIncorrectlySigned);
                        return;
                    }
                }
                else
                {
                    // A missing install is only logged at info level, with no event-log entry.
                    LOG.Info("CASL not found");
                    return;
                }

                // The assembly is loaded from the exact path that just passed the signature check.
                _caslAssembly = Assembly.LoadFile(CASL_INTEROP_LOCATION);
                // If the type is missing, GetType returns null and the next line throws. The
                // exception is caught below.
                _caslCommandType = _caslAssembly.GetType("hputilsLib.CaslCommandClass");
                _caslCommand = Activator.CreateInstance(_caslCommandType);
                // This one-element array receives the method's out parameter. Reflection writes
                // the out value back into parameter[0], and the array is reused for all three
                // queries.
                Object[] parameter = new object[1];
                LOG.Debug("Reading supported GET commands");
                _caslCommandType.GetMethod("SupportedGetCommands").Invoke(_caslCommand, parameter);
                String[] supportedCommands = (String[])parameter[0];
                _supportedGetCommands.AddRange(supportedCommands);

                LOG.Debug("Reading supported SET commands");
                _caslCommandType.GetMethod("SupportedSetCommands").Invoke(_caslCommand, parameter);
                supportedCommands = (String[])parameter[0];
                _supportedSetCommands.AddRange(supportedCommands);

                LOG.Debug("Reading supported EXECUTE commands");
                _caslCommandType.GetMethod("SupportedExecuteCommands").Invoke(_caslCommand, parameter);
                supportedCommands = (String[])parameter[0];
                _supportedExecuteCommands.AddRange(supportedCommands);

                // This flag is set only after all three lists have loaded, so an exception
                // part-way through leaves it false even if some lists were already filled.
                _initialized = true;
                LOG.Debug("Static contructor finished");

            }
            catch (Exception error)
            {
                // The failure is logged as an error and written to the event log; the wrappers
                // then report "not properly initialized" on every call.
                String message = "CASL Initialization failed = " + error.Message;
                LOG.Error(message, error);
                EventLogUtils.WriteEntryInEvents(message, System.Diagnostics.EventLogEntryType.Error, WindowsEventCodes.CaslInitializationFailed);
            }
        }
        /// <summary>
        /// Runs a CASL GET by name and returns its value cast to T. It returns default(T) if CASL
        /// is not initialised, the name is not in the supported GET list, or the call fails in any
        /// way.
        /// </summary>
        public static T GetCaslValue<T>(String caslConstant)
        {
            lock (_mutexLock)
            {
                if (!_initialized)
                {
                    LOG.Warn("CASL wasn't properly initialized");
                    return default(T); ;
                }
                LOG.DebugFormat("Running a CASL GET '{0}'", caslConstant);
                if (!_supportedGetCommands.Contains(caslConstant))
                {
                    LOG.Warn("CASL GET " + caslConstant + " is not supported");
                    return default(T); ;
                }
                try
                {
                    // Slot 1 is a placeholder that the interop method's out parameter replaces
                    // with the result.
                    Object[] parameters = new Object[] { caslConstant, new object() };
                    _caslCommandType.GetMethod("Get").Invoke(_caslCommand, parameters);
                    Object rawResult = parameters[1];
                    LOG.DebugFormat("CASL GET '{0}' returned", caslConstant);
                    // A mismatch is only logged. The cast below then either succeeds or throws an
                    // InvalidCastException that the general catch turns into default(T). A null
                    // result makes GetType throw, which also ends in default(T).
                    if (rawResult.GetType() != typeof(T))
                    {
                        String errorMessage = "Different return type for CASL GET than expected. Returned: " + rawResult.GetType().FullName + " | Expected: " + typeof(T).FullName;
                        LOG.Warn(errorMessage);
                        EventLogUtils.WriteEntryInEvents(errorMessage, System.Diagnostics.EventLogEntryType.Warning, WindowsEventCodes.CaslWrongType);
                    }

                    return (T)rawResult;

                }
                catch (System.Runtime.InteropServices.COMException err)
                {
                    // Example: an HResult of -2147479550 casts to 0x80001002, which the table maps
                    // to "The command/method is invalid or not supported".
                    UInt32 hResult = (UInt32)(err.HResult);
                    // Codes not in the table are printed in uppercase hex without leading zeros;
                    // for example, 0x1234 shows as "[NON CASL ESPECIFIC = 0x1234]".
                    String caslErrorCode = CASL_ERROR_CODES.ContainsKey(hResult) ? CASL_ERROR_CODES[hResult] : "[NON CASL ESPECIFIC = 0x" + hResult.ToString("X") + "]";
                    String errorMessage = String.Format("COM Exception running a Casl GET {0} command = {1}", caslConstant, caslErrorCode);
                    LOG.Warn(errorMessage, err);
                    EventLogUtils.WriteEntryInEvents(errorMessage + ": " + err.Message, System.Diagnostics.EventLogEntryType.Warning, WindowsEventCodes.Casl);
                    return default(T); ;
                }
                catch (Exception err)
                {
                    String errorMessage = String.Format("Error running a Casl GET {0} command", caslConstant);
                    LOG.Warn(errorMessage, err);
                    EventLogUtils.WriteEntryInEvents(errorMessage + ": " + err.Message, System.Diagnostics.EventLogEntryType.Warning, WindowsEventCodes.Casl);
                    return default(T); ;
                }
            }

        }
        /// <summary>
        /// Runs a CASL EXECUTE with one input value and returns the out result cast to T. It
        /// follows the same checks and default(T) fallbacks as GetCaslValue, but against the
        /// supported EXECUTE list.
        /// </summary>
        public static T ExecuteCaslCommand<T>(String caslCommand, object input)
        {
            lock (_mutexLock)
            {
                if (!_initialized)
                {
                    LOG.Warn("CASL wasn't properly initialized");
                    return default(T); ;
                }
                // A null input is logged as the text "null"; otherwise ToString of the input is
                // logged.
                LOG.DebugFormat("Running a CASL EXECUTE '{0}', params {1}", caslCommand, input == null ? "null" : input.ToString());
                if (!_supportedExecuteCommands.Contains(caslCommand))
                {
                    LOG.Warn("CASL EXECUTE " + caslCommand + " is not supported");
                    return default(T); ;
                }
                try
                {
                    // The slots are the command name, the input passed through unchanged, and a
                    // placeholder that receives the out result read from slot 2.
                    Object[] parameters = new Object[] { caslCommand, input, new object() };
                    _caslCommandType.GetMethod("Execute").Invoke(_caslCommand, parameters);
                    LOG.DebugFormat("CASL EXECUTE '{0}' returned", caslCommand);
                    Object rawResult = parameters[2];
                    if (rawResult.GetType() != typeof(T))
                    {
                        String errorMessage = "Different return type for CASL EXECUTE than expected. Returned: " + rawResult.GetType().FullName + " | Expected: " + typeof(T).FullName;
                        LOG.Warn(errorMessage);
                        EventLogUtils.WriteEntryInEvents(errorMessage, System.Diagnostics.EventLogEntryType.Warning, WindowsEventCodes.CaslWrongType);
                    }

                    return (T)rawResult;
                }
                catch (System.Runtime.InteropServices.COMException err)
                {
                    UInt32 hResult = (UInt32)(err.HResult);
                    String caslErrorCode = CASL_ERROR_CODES.ContainsKey(hResult) ? CASL_ERROR_CODES[hResult] : "[NON CASL ESPECIFIC = 0x" + hResult.ToString("X") + "]";
                    String errorMessage = String.Format("COM Exception running a Casl EXECUTE {0} command = {1}", caslCommand, caslErrorCode);
                    LOG.Warn(errorMessage, err);
                    EventLogUtils.WriteEntryInEvents(errorMessage + ": " + err.Message, System.Diagnostics.EventLogEntryType.Warning, WindowsEventCodes.Casl);
                    return default(T);
                }
                catch (Exception err)
                {
                    String errorMessage = String.Format("Error running a Casl EXECUTE {0} command", caslCommand);
                    LOG.Warn(errorMessage, err);
                    EventLogUtils.WriteEntryInEvents(errorMessage + ": " + err.Message, System.Diagnostics.EventLogEntryType.Warning, WindowsEventCodes.Casl);
                    return default(T);

                }
            }
        }
        /// <summary>
        /// Runs a CASL SET with one value. Nothing is returned, so an uninitialised CASL, an
        /// unsupported name or a failed call is visible only in the logs and event log.
        /// </summary>
        public static void SetCaslValue<T>(String caslConstant, T parameter)
        {
            lock (_mutexLock)
            {
                if (!_initialized)
                {
                    LOG.Warn("CASL wasn't properly initialized");
                    return;
                }
                LOG.DebugFormat("Running a CASL SET '{0}'", caslConstant);
                if (!_supportedSetCommands.Contains(caslConstant))
                {
                    LOG.Warn("CASL SET " + caslConstant + " is not supported");
                    return;
                }
                try
                {
                    // There is no out slot here; the caller's value is passed as the second
                    // argument.
                    Object[] parameters = new Object[] { caslConstant, parameter };
                    _caslCommandType.GetMethod("Set").Invoke(_caslCommand, parameters);
                    LOG.DebugFormat("CASL SET '{0}' returned", caslConstant);
                    Object rawResult = parameters[0];
                    // Nothing to return on SET
                    return;
                }
                catch (System.Runtime.InteropServices.COMException err)
                {
                    UInt32 hResult = (UInt32)(err.HResult);
                    String caslErrorCode = CASL_ERROR_CODES.ContainsKey(hResult) ? CASL_ERROR_CODES[hResult] : "[NON CASL ESPECIFIC = 0x" + hResult.ToString("X") + "]";
                    String errorMessage = String.Format("COM Exception running a Casl SET {0} command = {1}", caslConstant, caslErrorCode);
                    LOG.Warn(errorMessage, err);
                    EventLogUtils.WriteEntryInEvents(errorMessage + ": " + err.Message, System.Diagnostics.EventLogEntryType.Warning, WindowsEventCodes.Casl);
                }
                catch (Exception err)
                {
                    // Only this generic failure path writes the value being set into the message;
                    // the COM path above logs just the command name.
                    String errorMessage = String.Format("Error running a Casl SET {0} = {1} command", caslConstant, parameter);
                    LOG.Warn(errorMessage, err);
                    EventLogUtils.WriteEntryInEvents(errorMessage + ": " + err.Message, System.Diagnostics.EventLogEntryType.Warning, WindowsEventCodes.Casl);
                }
            }

        }
        /// <summary>
        /// Each read calls CaslVersionFromExe, which touches the file system and may fall back to a
        /// CASL GET that takes the lock. Both _initialized and a non-null version are needed for
        /// true.
        /// </summary>
        public static bool CaslPresent
        {
            get
            {
                return _initialized && CaslVersion != null;
            }
        }
        public static String CaslVersion
        {
            get { return CaslVersionFromExe(); }
        }
        /// <summary>
        /// This clears only the three references. _initialized and the command lists are left as
        /// they are, so later calls still pass the checks and then throw inside their try blocks,
        /// returning default(T).
        /// </summary>
        public static void Unload()
        {
            _caslCommandType = null;
            _caslAssembly = null;
            _caslCommand = null;
        }

        public static String CaslVersionFromExe()
        {
            try
            {
                FileVersionInfo fv = FileVersionInfo.GetVersionInfo(new FileInfo(CASL_VER_EXE_PATH).FullName);

                return fv.ProductVersion.Replace(",", ".");
            }
            catch (Exception error)
            {
                String errorMessage = String.Format("Unable to read CASL version from inspecting [{0}]. Using default way.", CASL_VER_EXE_PATH);
                LOG.Warn(errorMessage, error);
                return GetCaslValue<String>("CASL.Version");
            }
        }
    }
}
