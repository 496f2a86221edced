/*
 * Sends a usage-metrics event for a message name and two numeric IDs, then starts a program from a
 * given path and arguments. runTracker sends through a UsageMetrics object tagged with a code from
 * GetLangCountryCode, then expands environment variables in the path and arguments, rewriting
 * ProgramFiles(x86) to ProgramFiles where needed, and starts the process. Sending failures and
 * launching failures are caught separately and only logged, so one does not stop the other.
 * Is64BitSystem backs the launch rewrite and the two public path helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;
using IXVEVO.SupportFramework.Shared;
using System.Text;
using System.Globalization;

namespace DORDALIOObjectMetrics
{
	public class Tracker
	{
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        private static extern int GetUserGeoID(int geoclass);

        [DllImport("Kernel32.dll", EntryPoint = "GetGeoInfoA", CharSet=CharSet.Auto, CallingConvention=CallingConvention.StdCall,SetLastError=false)]
        static extern int GetGeoInfo(int geoid,int GeoType,[MarshalAs(UnmanagedType.LPStr)]StringBuilder lpGeoData,int cchData,int langid);

		/// <summary>
		/// inContextID and inValueID are parsed outside any try block, so a non-numeric value or
		/// one outside the Int16 range throws out of this method before metrics are sent or
		/// anything is launched.
		/// </summary>
		public void runTracker(string inMessageID, string inContextID, string inValueID, string inLaunchID, string inExeParams)
		{
			// Local variables
			string exeParams = string.Empty;
			string str = string.Empty;
			string _exeName = string.Empty;

			//search for exe as required token
			str = inMessageID;

			//context id token
			int _contextID = Convert.ToInt16(inContextID);

			//value id token
			int _valueID = Convert.ToInt16(inValueID);

			// An empty launch ID leaves _exeName empty; starting the process then fails, and that
			// exception is only logged.
			if (inLaunchID != "") 
            {
				_exeName = inLaunchID;
			}

			if (DebugLog.IsDebug)
			{
                DebugLog.LogDebugMessage(" \r\n");
				DebugLog.LogDebugMessage("*** DORDALIO Object Metrics *** ");
				DebugLog.LogDebugMessage("DORDALIO Object Metrics - Perform Click tracking for: " + str);
			}

			//call the click tracking
			try
			{
				if (DebugLog.IsDebug)
				{
					DebugLog.LogDebugMessage("Collecting metrics to send");
				}

				// All metrics steps share one try, so an exception from AddDiagnosticInfo,
				// SendData or GetLangCountryCode is only logged and the launch still runs;
				// Substring(3) keeps what follows the third character, so "ab-cd" becomes "cd",
				// and a code shorter than three characters throws here.
				UsageMetrics newUsageMetricsObj = new UsageMetrics();

				if (DebugLog.IsDebug)
				{
					DebugLog.LogDebugMessage("perform AddDiagnosticInfo with contextID = " + _contextID.ToString() + " and valueID = " + _valueID.ToString());
				}

				//add in the contextID and valueID
				newUsageMetricsObj.AddDiagnosticInfo(_contextID, _valueID);

				//send the tracking metrics
				newUsageMetricsObj.SendData("DORDALIOObject_" + str, GetLangCountryCode().Substring(3));
			}
			catch (Exception e)
			{
				if (DebugLog.IsDebug)
				{
					DebugLog.LogDebugMessage("Exception sending metrics: " + e.Message);
				}
			}


			//check if exe passed in or not, and exe path
			if (DebugLog.IsDebug)
			{
				DebugLog.LogDebugMessage("DORDALIO Object Metrics - Launch the program passed into this program ");
			}
					
			//set exe parameters if passed in
			if (inExeParams != "") 
			{
				exeParams = inExeParams;

				if (DebugLog.IsDebug)
				{
					DebugLog.LogDebugMessage("The input parameter for the Launch program are: " + exeParams);
					DebugLog.LogDebugMessage("");
				}
			}
			
			if (DebugLog.IsDebug)
			{
				DebugLog.LogDebugMessage("Launch the program passed into this program: " + _exeName);
				DebugLog.LogDebugMessage("");
			}

			Environment.ExpandEnvironmentVariables(_exeName);
			try
			{
				// If the path names ProgramFiles(x86) but the expanded path does not exist, the
				// variable is swapped, so "%ProgramFiles(x86)%\App\a.exe" becomes
				// "%ProgramFiles%\App\a.exe".
				if (_exeName.Contains("ProgramFiles(x86)") && !File.Exists(Environment.ExpandEnvironmentVariables(_exeName)))
                {
                    _exeName = _exeName.Replace("%ProgramFiles(x86)%", "%ProgramFiles%");
                }
                // Arguments are rewritten only when Is64BitSystem is false, with no check that any
                // path in them exists.
                if (exeParams.Contains("%ProgramFiles(x86)%") && !Is64BitSystem)
                {
                    exeParams = exeParams.Replace("%ProgramFiles(x86)%", "%ProgramFiles%");
                }
                System.Diagnostics.ProcessStartInfo ps = new System.Diagnostics.ProcessStartInfo();
                ps.Arguments = Environment.ExpandEnvironmentVariables(exeParams);
                ps.FileName = Environment.ExpandEnvironmentVariables(_exeName);
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo = ps;
                p.Start();				
            }
            catch (Exception e)
            {
				if (DebugLog.IsDebug)
				{
					DebugLog.LogDebugMessage("Exception error during DORDALIO Object Metrics - Launch the program passed into this program: " + e.Message);
					DebugLog.LogDebugMessage("");
				}
			}
		}

        public static string GetLangCountryCode()
        {
            // Create new string builder
            StringBuilder Cntry = new StringBuilder(64);
            string keyName = @"Software\Velvito-Calmelix\HPHC";

            try
            {
                // A missing key makes OpenSubKey return null and GetValue throw, and a non-string
                // value fails the cast; the catch then falls through to the OS lookup, as an empty
                // value does.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName))
                {
                    string langVal = (string)key.GetValue("test_lang", null);
                    if (!string.IsNullOrEmpty(langVal))
                        return langVal;
                }

            }
            catch(Exception)
            {
                // doesn't matter if we can't read from the registry, we'll get it from the OS
            }
           
            int geoID;

            // Get GEO iD
            geoID = GetUserGeoID(16);


            int langid = CultureInfo.CurrentUICulture.LCID;
            // The return value is ignored; if nothing is written, the result is an empty string
            // after Trim.
            GetGeoInfo(geoID, 6, Cntry, 64, langid);
            string lang = Cntry.ToString().Trim();
            Cntry = null;
            return lang;
        }

        /// <summary>
        /// Gets the program files x86 path on 64 and 32bit systems.
        /// </summary>
        /// <returns></returns>
        public static string ProgramFilesx86()
        {
            if (Is64BitSystem)
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            return Environment.GetEnvironmentVariable("ProgramFiles");
        }

        /// <summary>
        /// gets whether or not the system we are on is 64bit or not
        /// </summary>
        private static bool Is64BitSystem
        {
            // GetPathRoot turns "C:\Windows\system32" into "C:\"; the property is true only if
            // notepad.exe exists under Windows\syswow64 on that drive.
            get { return File.Exists(Path.GetPathRoot(Environment.SystemDirectory) + @"Windows\syswow64\notepad.exe"); }
        }

        public static string Set64BitPath()
        {
            try {
                // The fragment ends in a backslash, so it can go directly before a subkey name; it
                // is empty when Is64BitSystem is false or its check throws.
                return Is64BitSystem ? @"Wow6432Node\" : "";
            } catch {
                return "";
            }
        }

    }
}
internal class LocaleMap
{
      internal static Dictionary<string, int> LocaleIds;
}
