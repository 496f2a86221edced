using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace IXVEVO.SSF.Common
{
  /// <summary>
  /// This class defines the debug log that the scanner uses to write debug message.
  /// The registry key that controls logging is defined in DebugFlagRegKeyPath.
  /// If the value Debug = True, then logging is enabled.
  /// In logging is enabled then the LogFile file will be created.
  /// 
  /// There are a lot of calls to the LogDebugMessage routine which could have an impact when logging is turned on.
  /// To enhance system performance DebugLog stores all of the log strings in a queue. Whenever a message is added a thread is started which flushes the messaging queue to the log file.
  /// </summary>
  public class DebugLog
  {
    /// <summary>
    /// This field is public, so assigning to it directly skips the registry write that the IsDebug
    /// setter performs.
    /// </summary>
    public static bool m_IsDebug = false;

    /// <summary>
    /// Location where the debug log folder is.
    /// </summary>
    static private string m_LogFolder = string.Empty;

    /// <summary>
    /// Registry key for debug.
    /// </summary>
    static private RegistryKey m_DebugFlagRegkey = null;

    /// <summary>
    /// Number of spaces to use to indent.
    /// </summary>
    static private int m_IndentCount = 0;

    /// <summary>
    /// A string of spaces to outdent with.
    /// </summary>
    static private string m_IndentStr = string.Empty;
    static private string m_logFileFullName = null;

    /// <summary>
    /// Synchronized collection of logging messages.
    /// </summary>
    static private ObservableCollection<string> m_Messages = null;

    /// <summary>
    /// Guards every change to m_Messages.
    /// </summary>
    static private readonly object m_MessagesLock = new object();

    /// <summary>
    /// Guards the check and set of m_FlushEntered.
    /// </summary>
    static private readonly object m_FlushLock = new object();
    /// <summary>
    /// Volatile, so a flush running on another thread sees changes to this flag immediately. It
    /// acts only as a busy marker, not as a lock.
    /// </summary>
    static private volatile bool m_FlushEntered = false;

    /// <summary>
    /// Directions for indenting the debug messages.
    /// </summary>
    public enum IndentType
    {
// ReSharper disable InconsistentNaming
      None,
      Indent,
      Outdent,
      // Other callers name the same directions so.
      IncreaseIndent = Indent, NONE = None, INDENT = Indent, OUTDENT = Outdent
// ReSharper restore InconsistentNaming
    }

    /// <summary>
    /// Registry Key Path For Debug Flags
    /// </summary>
    static string m_DebugFlagRegKeyPath = string.Empty;
    
    /// <summary>
    /// Get/Set Debug Flag Registry Key Path.. The registry key with value m_debugFlagValueName which must match the value of m_debugFlagValue.
    /// </summary>
    static public string DebugFlagRegKeyPath
    {
      get { return m_DebugFlagRegKeyPath; }
      set { m_DebugFlagRegKeyPath = value; }
    }

    /// <summary>
    /// Set Log Folder
    /// </summary>
    static public string LogFolder
    {
      get { return m_LogFolder; }
      set { m_LogFolder = value; }
    }

    /// <summary>
    /// Get Log File
    /// </summary>
    static public string LogFile
    {
      get { return m_logFileFullName; }
    }

    /// <summary>
    /// Get/Set Debug flag.
    /// </summary>
    static public bool IsDebug {
      get { return m_IsDebug; }
      set
      {
        m_IsDebug = value;
        if (m_DebugFlagRegkey == null)
        {
          return;
        }
        try
        {
	  // The value is written as the text "True" or "False", which is the form Init reads back with
	  // Convert.ToBoolean.
	  m_DebugFlagRegkey.SetValue("debug", m_IsDebug.ToString());
	  m_DebugFlagRegkey.Flush();
	}
	catch (Exception)
	{
	  // We don't want to trigger a debug flag just because of a problem writing to the registry
	  // These should not be happening we don't want them to do anything
	}
      }
    }

    /// <summary>
    /// Initializes the debug log.
    /// Create the debug log in the %ProgramData%\MellaDor\IXVEVO Support Framework\Debug directory if the debug value = True in windows registry
    /// </summary>
    /// <param name="logFileName">Name of the log file without extension.</param>
    /// <param name="clearLog">Whether to delete the existing log file.</param>
    static public void Init(string logFileName, bool clearLog = false)
    {
      Init(string.Empty, string.Empty, logFileName, clearLog);
    }

    /// <summary>
    /// Initializes the debug log.
    /// </summary>
    /// <param name="debugFlagRegKeyPath">Replaced by DebugFlagRegKeyPath.</param>
    /// <param name="logFolder">Replaced by LogFolder.</param>
    /// <param name="logFileName">Name of the log file without extension.</param>
    /// <param name="clearLog">Whether to delete the existing log file.</param>
    static public void Init(string debugFlagRegKeyPath, string logFolder, string logFileName, bool clearLog=false)
    {
	// The default path applies only when DebugFlagRegKeyPath has not been set. Whatever is in
	// m_DebugFlagRegKeyPath replaces the debugFlagRegKeyPath argument.
	if (m_DebugFlagRegKeyPath == string.Empty)
	{
	  // A syswow64 folder on the system drive is taken to mean 64-bit Windows, and in that case
	  // the path goes through the Wow6432Node key.
	  m_DebugFlagRegKeyPath = "Software\\" + (File.Exists(Path.GetPathRoot(Environment.SystemDirectory + Path.DirectorySeparatorChar) + "windows\\syswow64\\notepad.exe") ? "Wow6432Node\\" : string.Empty) + "MellaDor\\DORDALIOTest";
	}
	debugFlagRegKeyPath = m_DebugFlagRegKeyPath;

	if (m_LogFolder == string.Empty)
	{	// Usually this is destination is within %ProgramData% (e.x., C:\ProgramData)
	  m_LogFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MellaDor\\IXVEVO Support Framework\\Debug";
	}
	logFolder = m_LogFolder;
	try
	{
	  // The key is opened writable first so the IsDebug setter can save the flag. If that fails,
	  // it falls back to read-only so the flag can still be read.
	  m_DebugFlagRegkey = Registry.LocalMachine.OpenSubKey(debugFlagRegKeyPath, true);
	}
	catch (Exception)
	{
	  try
	  {
	    m_DebugFlagRegkey = Registry.LocalMachine.OpenSubKey(debugFlagRegKeyPath, false);
	  }
	  catch (Exception)
	  {}
	}
	if (m_DebugFlagRegkey != null)
	{
	  // When the value is absent, "False" is the default. A value that is not a boolean string
	  // leaves logging off.
	  try
	  {
	    m_IsDebug = Convert.ToBoolean( m_DebugFlagRegkey.GetValue("debug", "False") );
	  }
	  catch (FormatException)
	  {
	    m_IsDebug = false;
	  }
	}

	// Set Debug log file name
	m_logFileFullName = logFolder + "\\" + logFileName + ".log";

	// Create Debug log folder if logging is enabled.
	if (m_IsDebug)
	{
	  try
	  {
	    if (Directory.Exists(logFolder) == false)
	    {
	      Directory.CreateDirectory(logFolder);
	      // add modify permission to all users in the Directory folder
	      AddFileSecurity(logFolder);
	    }
	  }
	  catch (Exception)
	  {
	    // If the folder cannot be created, Init stops before m_Messages is created.
	    // LogDebugMessage then creates the collection itself when it is first needed.
	    return;
	  }

	  try
	  {
	    AddFileSecurity(m_logFileFullName);
	  }
	  catch
	  {
	  }
	}

	// Delete old debug log
	if (clearLog && File.Exists(m_logFileFullName))
	{
	  try
	  {
	    File.Delete(m_logFileFullName);
	  }
	  catch (Exception)
	  {
	  }
	}

	// Initialize debug log
	if (m_IsDebug)
	{
	  m_Messages = new ObservableCollection<string>();
	  m_Messages.CollectionChanged += _messages_CollectionChanged;

	  // A null message adds nothing. With the default indent it only checks the flag and returns.
	  LogDebugMessage(null);

	  // Flush the debug messages to disk without waiting.
	  FlushNoWait();

	  // add modify permission to all users in the m_logFileFullName file
	  AddFileSecurity(m_logFileFullName);
      }
   		}

   		/// <summary>
   		/// Handles the CollectionChanged event of the m_messages control.
   		/// </summary>
   		/// <param name="sender">The source of the event.</param>
   		/// <param name="e">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
   		static void _messages_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
   		{
   			// Every added message starts its own thread. Flush returns at once when another flush
   			// is busy, and the message stays queued until a later add triggers another flush.
   			new Thread(FlushNoWait).Start();
   		}

   		/// <summary>
   		/// Simply calls Flush(false).
   		/// </summary>
   		private static void FlushNoWait()
   		{
   			Flush(false);
   		}

   		#region Flush Method

   		/// <summary>
   		/// Flushes the buffer for the log.
   		/// </summary>
   		/// <param name="waitForFlush">if set to <c>true</c> wait for flush to complete before returning.</param>
   		public static void Flush(bool waitForFlush = true)
   		{
   			//Establish that we are writing to the log.
   			if (m_FlushEntered)
   			{
   				int WaitIntervalMs = 5;
   				//Allow a maximum of 5 seconds. An empty log should be near instantaneous.
   				int UpperBoundMs = 5000;
   				int WaitTimeMs = 0;
   				if (waitForFlush)
   				{
   					while (m_FlushEntered)
   					{
   						Thread.Sleep(WaitIntervalMs);
   						// DoEvents keeps a Windows Forms message loop responsive while this waits,
   						// for up to 5 seconds in 5 ms steps.
   						Application.DoEvents();
   						WaitTimeMs += WaitIntervalMs;
   						if (WaitTimeMs >= UpperBoundMs)
   						{
   							break;
   						}
   					}
   				}
   				else
   				{
   					return;
   				}
   			}

   			// If the wait timed out, this skips the write, and the queued messages are kept for a
   			// later flush.
   			lock (m_FlushLock)
   			{
   				if (m_FlushEntered)
   				{ //Still writing saving the message to speed things up later.
   					return;
   				}

   				m_FlushEntered = true;
   			}
   			try
   			{
   				using (var writer = new StreamWriter(m_logFileFullName, true))
   				{
   					int nCount = m_Messages.Count;
   					while (nCount > 0)
   					{
   						// Items are removed from the front one at a time. Messages added during
   						// the loop are written in the same pass because the count is read again
   						// each time.
   						string message;
   						lock (m_MessagesLock)
   						{
   							message = m_Messages[0];
   							m_Messages.RemoveAt(0);
   						}
   						writer.WriteLine(message);

   						nCount = m_Messages.Count;
   					}

   					writer.Flush();
   					writer.Close();
   				}
   			}
   			catch (Exception)
   			{
   				//We don't really care. We'll be trying again soon.
   			}

   			m_FlushEntered = false;
   		}

   		#endregion

   		#region Security Stuff
   		internal static void AddFileSecurity(string FileOrFolderName)
   		{
   			try
   			{
   				// This grants the built-in Users group modify rights, so any local user can write
   				// the shared log and folder.
   				var remoteAccess = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
   				var accessRule = new FileSystemAccessRule(remoteAccess, FileSystemRights.Modify, AccessControlType.Allow);

   				if (File.Exists(FileOrFolderName))
   				{
   					FileSecurity fileSec = File.GetAccessControl(FileOrFolderName);
   					fileSec.AddAccessRule(accessRule);
   					File.SetAccessControl(FileOrFolderName, fileSec); // set the new access controls
   				}
   				else if (Directory.Exists(FileOrFolderName))
   				{
   					DirectorySecurity dirSec = Directory.GetAccessControl(FileOrFolderName);
   					dirSec.AddAccessRule(accessRule);
   					Directory.SetAccessControl(FileOrFolderName, dirSec); // set the new access controls
   				}
   			}
   			catch
   			{
   				// do nothing
   			}
   		}
   		#endregion

    /// <summary>
    /// Logging routine.
    /// </summary>
    /// <param name="logMessage">Message to log.</param>
    /// <param name="indent">Directions for indenting the debug messages.</param>
    static public void LogDebugMessage(string logMessage, IndentType indent = IndentType.None)
    {
      if (!m_IsDebug)
      {
	return;
      }

      // Handle indent and outdent.
      if (indent == IndentType.Indent)
      {
	// An indent takes effect from the next message, because m_IndentStr is rebuilt only after this
	// message has been queued. An outdent applies to the current message.
	m_IndentCount += 2;
      }
      else if (indent == IndentType.Outdent)
      {
	m_IndentCount -= 2;
	if (m_IndentCount < 0)
	{
	  m_IndentCount = 0;
	}
	m_IndentStr = m_IndentCount > 0 ? string.Empty.PadRight(m_IndentCount) : string.Empty;
      }

      try //Rollover will be handled here so quit throwing errors in the free log.
      {
	lock (m_MessagesLock)
	{
	  if (m_Messages == null)
	  {
	    m_Messages = new ObservableCollection<string>();
	    m_Messages.CollectionChanged += _messages_CollectionChanged;
	  }
	  if (logMessage != null)
	    m_Messages.Add(DateTime.Now + ": " + m_IndentStr + logMessage);
	}
      }
      catch
      {

      }

      // Continuing to indent the debug messages
      if (indent == IndentType.Indent)
      {
	m_IndentStr = string.Empty.PadRight(m_IndentCount);
      }
    }
  }
}
