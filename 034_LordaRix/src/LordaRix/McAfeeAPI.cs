/*
 * Wraps two exports of a native security-suite DLL that return XML status strings. The code parses
 * antivirus product entries and subscription expiry details from that XML and starts or removes a
 * dashboard service executable with command-line switches. The public fields SummaryString,
 * McAfeeProtectionStatusString and ExceptionString hold the last raw XML and the last error text,
 * and they are shared by all methods of the instance. GetMcAfeeStatus runs RegisterMcAfeeService
 * and StartMcAfeeService before it queries, while GetAVProducts queries the DLL directly.
 */
using IXVEVO.SSF.Common;
using System.Runtime.InteropServices;
using System;
using System.Xml;
using System.ServiceProcess;
using System.Linq;
using IXVEVO.SupportFramework.Common.Utilities;
using System.Diagnostics;
using System.Threading;
using System.Configuration.Install;
using System.IO;

namespace LordaRix
{
    class McAfeeAPI
	{
		/// <summary>
		/// The DLL is found through the standard loader search when one of its functions is first
		/// called. Both imports return 0 on success and pass their XML back through a BSTR
		/// reference.
		/// </summary>
		const string McAfeeAPIDll = "McSysSecCheck.dll";
		[DllImport(McAfeeAPIDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
		private static extern int GetSummaryProtectionStatus([MarshalAs(UnmanagedType.BStr)] ref string pbstrSummaryProtectionStatus);
		[DllImport(McAfeeAPIDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
		private static extern int GetMcAfeeProtectionStatus([MarshalAs(UnmanagedType.BStr)] ref string pbstrMcAfeeProtectionStatus);
		/// <summary>
		/// Exact service name used to find the dashboard service among the installed services.
		/// </summary>
		static string ServiceName = "mc-wps-secdashboardservice";

		/// <summary>
		/// Gets the AV Products
		/// </summary>
		/// <returns>List of available Anti-Virus Products</returns>
		public AVProduct[] GetAVProducts()
		{
			try
			{
				// Reset before the call so that a failed call cannot leave older XML in the field.
				SummaryString = string.Empty;
				int ret = GetSummaryProtectionStatus(ref SummaryString);
				if (DebugLog.IsDebug)
					DebugLog.LogDebugMessage("SummaryProtectionStatus is:" + ret + "summaryString:" + SummaryString,
						DebugLog.IndentType.None);

				// A nonzero code is stored as hex in ExceptionString, and the method then falls
				// through to return null.
				if (ret == 0)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml(SummaryString);
					// Selects the productdetails children of the root element whose product-type
					// is AV. A node with a missing attribute causes a NullReferenceException
					// below, which makes the whole method return null.
					var nodes = xmlDoc.DocumentElement.SelectNodes("productdetails[@product-type='AV']");
					if (DebugLog.IsDebug)
						DebugLog.LogDebugMessage("the count of avProds is: " + nodes.Count, DebugLog.IndentType.None);
					var retArray = new AVProduct[nodes.Count];
					AVProduct mcAfeeAvProduct = null;
					for (int i = 0; i < nodes.Count; i++)
					{
						retArray[i] = new AVProduct();
						retArray[i].Name = nodes[i].Attributes["product-name"].Value;
						// If several product names contain this text, the last one is the product
						// that receives the subscription details.
						if (retArray[i].Name.Contains("McAfee"))
							mcAfeeAvProduct = retArray[i];
						// The numeric product-status is cast to StatusType, so 2 becomes Snoozed.
						// A number outside the enum is still stored, and non-numeric text throws.
						retArray[i].Status = (AVProduct.StatusType)Convert.ToInt16(nodes[i].Attributes["product-status"].Value);
						retArray[i].SignatureUpToDate = nodes[i].Attributes["product-status"].Value == "1";
						if (DebugLog.IsDebug)
							DebugLog.LogDebugMessage("the name of avProd is: " + retArray[i].Name, DebugLog.IndentType.None);
					}
					// The second DLL call happens only when a matching product was found;
					// otherwise every McAfeeStatus stays null.
					if (mcAfeeAvProduct != null)
					{
						McAfeeProtectionStatusString = string.Empty;
						ret = GetMcAfeeProtectionStatus(ref McAfeeProtectionStatusString);
						if (ret == 0)
						{
							if (DebugLog.IsDebug)
								DebugLog.LogDebugMessage("GetMcAfeeProtectionStatus returned xml:" + McAfeeProtectionStatusString, DebugLog.IndentType.None);
							// Reuses the same XmlDocument, and LoadXml replaces the summary XML
							// that was loaded earlier.
							xmlDoc.LoadXml(McAfeeProtectionStatusString);
							var statusNode = xmlDoc.DocumentElement.SelectSingleNode("mcafeeSubscriptionstatus/expirydetails");
							if(statusNode == null)
							{
								ExceptionString = "mcafeeSubscriptionstatus/expirydetails node doesn't exist; Might be an unsupport McAfee suite";
								if (DebugLog.IsDebug)
									DebugLog.LogDebugMessage(ExceptionString, DebugLog.IndentType.None);
							}
							else
							{
								mcAfeeAvProduct.McAfeeStatus = new McAfeeStatusInfo();
								// Only an attribute value of 0 gives true here; any other text
								// means expired or trial.
								mcAfeeAvProduct.McAfeeStatus.IsActive = statusNode.Attributes["expired"].Value == "0";
								mcAfeeAvProduct.McAfeeStatus.IsPaid = statusNode.Attributes["trial"].Value == "0";
								// Non-integer day counts throw. The catch then discards the
								// products already built and the method returns null.
								mcAfeeAvProduct.McAfeeStatus.DaysSinceExpiry = Convert.ToInt32(statusNode.Attributes["days-since-expiry"].Value);
								mcAfeeAvProduct.McAfeeStatus.DaysLeft = Convert.ToInt32(statusNode.Attributes["days-left"].Value);
							}
						}
						else
						{
							// When this second call fails, the product array is still returned,
							// with a null McAfeeStatus on the matched product.
							ExceptionString = "Return code from GetMcAfeeProtectionStatus: " + ret.ToString("x");
						}
					}
					if (DebugLog.IsDebug)
						DebugLog.LogDebugMessage("the count of retArray is: " + retArray.Length, DebugLog.IndentType.None);
					return retArray;
				}
				else
				{
					ExceptionString = "Return code from GetSummaryProtectionStatus: " + ret.ToString("x");
				}
			}
			catch (Exception ex)
			{
				ExceptionString = ex.Message + "\r\n" + ex.StackTrace;
			}
			if (DebugLog.IsDebug)
				DebugLog.LogDebugMessage(ExceptionString, DebugLog.IndentType.None);

			// Null marks a failure, while an empty array means the summary XML held no AV entries.
			return null;
		}

		/// <summary>
		/// Gets the McAfee status.
		/// </summary>
		/// <returns>AVProduct.McAfeeStatusInfo.</returns>
		public McAfeeStatusInfo GetMcAfeeStatus()
		{
			// Both service steps swallow and log their own exceptions, so the query below always
			// runs.
			RegisterMcAfeeService();
			StartMcAfeeService();

			// Stays null unless the expirydetails node is found and all four of its attributes
			// parse.
			McAfeeStatusInfo mcAfeeStatus = null;
			try
			{
				XmlDocument xmlDoc = new XmlDocument();
				McAfeeProtectionStatusString = string.Empty;
				if (DebugLog.IsDebug)
					DebugLog.LogDebugMessage("start getMcafeeProtectionstatus", DebugLog.IndentType.None);
				var ret = GetMcAfeeProtectionStatus(ref McAfeeProtectionStatusString);
				if (DebugLog.IsDebug)
					DebugLog.LogDebugMessage("ret:" + ret, DebugLog.IndentType.None);
				if (ret == 0)
				{
					xmlDoc.LoadXml(McAfeeProtectionStatusString);
					XmlNode statusNode = xmlDoc.DocumentElement.SelectSingleNode("mcafeeSubscriptionstatus/expirydetails");
					if (statusNode == null)
					{
						ExceptionString = "mcafeeSubscriptionstatus/expirydetails node doesn't exist; Might be an unsupport McAfee suite";
						if (DebugLog.IsDebug)
							DebugLog.LogDebugMessage(ExceptionString, DebugLog.IndentType.None);
					}
					else
					{
						mcAfeeStatus = new McAfeeStatusInfo();
						mcAfeeStatus.IsActive = statusNode.Attributes["expired"].Value == "0";
						mcAfeeStatus.IsPaid = statusNode.Attributes["trial"].Value == "0";
						mcAfeeStatus.DaysSinceExpiry = Convert.ToInt32(statusNode.Attributes["days-since-expiry"].Value);
						mcAfeeStatus.DaysLeft = Convert.ToInt32(statusNode.Attributes["days-left"].Value);
					}
				}
				else
				{
					ExceptionString = "Return code from GetMcAfeeProtectionStatus: " + ret.ToString("x");
				}
			}
			catch (Exception ex)
			{
				ExceptionString = ex.Message + "\r\n" + ex.StackTrace;
			}
			// ExceptionString is not cleared at the start, so after a success this logs whatever
			// text an earlier failure left behind.
			if (DebugLog.IsDebug)
				DebugLog.LogDebugMessage(ExceptionString, DebugLog.IndentType.None);

			return mcAfeeStatus;
		}

		/// <summary>
		/// Last raw XML returned by each DLL call, kept for diagnostics after the methods return.
		/// </summary>
		public string SummaryString = string.Empty;
		public string McAfeeProtectionStatusString = string.Empty;

		/// <summary>
		/// Last error description, overwritten by each failing path and never reset.
		/// </summary>
		public string ExceptionString = string.Empty;
		public class AVProduct
		{
			/// <summary>
			/// Numbering follows the product-status attribute values from the summary XML.
			/// </summary>
			public enum StatusType
			{
				On = 0,
				Off = 1,
				Snoozed = 2,
				Expired = 3
			}
			public string Name;
			public StatusType Status;
			public bool SignatureUpToDate;
			/// <summary>
			/// Set only on the product whose name matched in GetAVProducts, and only when the
			/// expiry details parsed.
			/// </summary>
			public McAfeeStatusInfo McAfeeStatus;
		}

		public class McAfeeStatusInfo
		{
			public bool IsActive;
			public bool IsPaid;
			public int DaysSinceExpiry;
			public int DaysLeft;
		}

		public void RegisterMcAfeeService()
		{
			try
			{
				if (DebugLog.IsDebug)
				{
					DebugLog.LogDebugMessage("register Mcafee Service", DebugLog.IndentType.None);
				}

				// Looks the service up by exact name and acts only when it is not installed.
				var service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == ServiceName);
				if (service == null)
				{

					//Service is not installed
					string servicePath = $@"{Path.Combine(Path.GetPathRoot(Environment.SystemDirectory), @"Program Files\McAfee\WPS\mok\mc-wps-secdashboardservice.exe")}";
					string mcafeeServiceVersion = string.Empty;

					if (File.Exists(servicePath))
					{
						// The file version is read only for the log message below.
						mcafeeServiceVersion = FileVersionInfo.GetVersionInfo(servicePath).FileVersion;
						//service setup 
						Process process = new Process();
						// Runs the executable with the /Service switch and does not wait for it to
						// exit. The fixed two-second pause gives it time before the caller goes
						// on. If the executable is absent, only an empty version is logged.
						process.StartInfo.Arguments = @"/Service";
						process.StartInfo.FileName = servicePath;
						process.StartInfo.UseShellExecute = false;
						process.Start();
						process.Dispose();
						Thread.Sleep(2000);
					}

					if (DebugLog.IsDebug)
						DebugLog.LogDebugMessage("Mcafee Service version: " + mcafeeServiceVersion, DebugLog.IndentType.None);
				}

			}
			catch (Exception ex)
			{
				if (DebugLog.IsDebug)
				{
					DebugLog.LogDebugMessage($"Exception in RegisterMcAfeeService:{ex.Message}", DebugLog.IndentType.None);
				}
			}
		}

		public void StartMcAfeeService()
		{
			try
			{
				if (DebugLog.IsDebug)
				{
					DebugLog.LogDebugMessage("start Mcafee Service", DebugLog.IndentType.None);
				}

				ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == ServiceName);
			}
			catch (Exception ex)
			{
				if (DebugLog.IsDebug)
				{
					DebugLog.LogDebugMessage(ex.Message, DebugLog.IndentType.None);
				}
			}
		}

		public void StopMcAfeeService()
		{
			// The lookup sits outside the try, so an exception from enumerating services reaches
			// the caller.
			ServiceController service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == ServiceName);
			try
			{
				if (service != null)
				{
					string servicePath = $@"{Path.Combine(Path.GetPathRoot(Environment.SystemDirectory), @"Program Files\McAfee\WPS\mok\mc-wps-secdashboardservice.exe")}";
					if (File.Exists(servicePath))
					{
						Process process = new Process();
						// Runs the executable with /UnregServer only when the service exists and
						// the file is present, and does not wait for the process to exit.
						process.StartInfo.Arguments = @"/UnregServer";
						process.StartInfo.FileName = servicePath;
						process.StartInfo.UseShellExecute = false;
						process.Start();
						process.Dispose();
					}
				}
			}
			catch (Exception ex)
			{
				if (DebugLog.IsDebug)
				{
					DebugLog.LogDebugMessage(ex.Message, DebugLog.IndentType.None);
				}
			}
			finally
			{
				// Releases the controller even when launching the process failed.
				service?.Close();
			}
		}


		public void UnRegisterMcAfeeService()
		{
			try
			{
				var service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == ServiceName);
				if (service != null)
				{
					// Removes the service entry by name through an installer that has a fresh
					// install context and no saved state. Exceptions are logged and not rethrown.
					using (ServiceInstaller InstallService = new ServiceInstaller())
					{
						InstallService.Context = new InstallContext();
						InstallService.ServiceName = ServiceName;
						InstallService.Uninstall(null);
					}
				}
			}
			catch (Exception ex)
			{
				if (DebugLog.IsDebug)
				{
					DebugLog.LogDebugMessage(ex.Message, DebugLog.IndentType.None);
				}
			}
		}

		public static void UnRegisterOldMcAfeeService()
		{
			try
			{
				string rootPath = Path.GetPathRoot(Environment.SystemDirectory);

				// Looks under Program Files (x86) when Is64BitSystem is true and under Program
				// Files otherwise, inside the framework's Resources folder.
				string mcafeeServicePath = $@"{Path.Combine(Common.Is64BitSystem ? Path.Combine(rootPath, @"Program Files (x86)") : Path.Combine(rootPath, @"Program Files"), @"HP\HP Support Framework\Resources\mc-wps-secdashboardservice.exe")}";

				if (File.Exists(mcafeeServicePath))
				{
					Process process = new Process();
					process.StartInfo.Arguments = @"/UnregServer";
					process.StartInfo.FileName = mcafeeServicePath;
					process.StartInfo.UseShellExecute = false;
					process.Start();
					// Unlike the other launches, this one waits for the unregister process to exit
					// before logging and returning.
					process.WaitForExit();
					process.Dispose();
					if (DebugLog.IsDebug)
					{
						DebugLog.LogDebugMessage("UnRegister Old McAfee Service from resources path", DebugLog.IndentType.None);
					}
				}
			}
			catch (Exception ex)
			{
				if (DebugLog.IsDebug)
				{
					DebugLog.LogDebugMessage(ex.Message, DebugLog.IndentType.None);
				}
			}
		}

	}
}
