/*
 * Turns off the WSearch service on a BackgroundWorker while the awaited Start method animates the
 * shared progress bar, then files the outcome. Start wires three worker handlers, launches the
 * worker and polls WaitMethod every two seconds. Worker_DoWork reads the service's start mode over
 * WMI, stops the service through ServiceController and runs sc config through cmd to set it to
 * disabled. The worker's only channel back is ReportProgress: Bw_ProgressChanged copies each
 * report into the static result field, which Start and Worker_RunWorkerCompleted read once the
 * worker is idle. All state is static, so overlapping runs would write the same fields.
 */
using BRALABEX.Utils;
using static BRALABEX.Utils.CommonUtils;
using static BRALABEX.Utils.DataReporting;
using static BRALABEX.Utils.HPPTUXMLLogging;
using BRALABEX.ViewModel;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace BRALABEX.Model
{
	public class SearchIndexing
	{

		private static LogWriter LogWrite = new LogWriter();

		/// <summary>
		/// Holds the latest value the worker reported: 1 when it is done or there is nothing to do,
		/// -1 for a logged failure. It starts at -1 and Start never resets it, so it keeps a
		/// previous run's value until the new worker reports.
		/// </summary>
		private static int result = -1;

		private static BRALABEXSettings HCSettings = new BRALABEXSettings();

		/// <summary>
		/// Holds the id of the last cmd process started by ExecuteCommandFromCMD.
		/// </summary>
		private static int processID = 0;

		/// <summary>
		/// Holds the UTC start time as text, which is stamped on both XML error log entries this
		/// class writes.
		/// </summary>
		private static string UniversalTestStartTime;

		/// <summary>
		/// Returns result after the worker finishes, or -1 when anything here throws.
		/// percentageAssigned is this step's share of the overall bar and must not be zero, because
		/// 100 / percentageAssigned would throw DivideByZeroException and end in the catch.
		/// </summary>
		public static async Task<int> Start(MainWindowVM obj, int percentageAssigned, BRALABEX.Utils.StateDataHandler sdHandler)
		{

			try
			{
				UniversalTestStartTime = DateTime.UtcNow.ToString();
				var worker = new BackgroundWorker();
				worker.WorkerReportsProgress = true;
				worker.WorkerSupportsCancellation = false;

				worker.DoWork += Worker_DoWork;
				worker.ProgressChanged += Bw_ProgressChanged;
				worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
				// IsBusy is already true when RunWorkerAsync returns, so the first WaitMethod call
				// sees 0 unless DoWork has already finished. Because RunWorkerAsync is called on a
				// pool thread with no synchronization context, the worker's events are raised on
				// pool threads as well.
				await Task.Run(() =>
				{
					worker.RunWorkerAsync();
				});

				int returnValue = 0;
				returnValue = WaitMethod(worker);
				int originalValue = obj.ProgressBarValue;
				// Worked example: a share of 10 gives an increaseFactor of 10, so each bar point
				// adds ten to the action's own 0 to 100 progress. A share above 100 makes the
				// integer division give 0.
				int increaseFactor = 100 / (percentageAssigned);
				int actionProgress = 0;
				// Polls every two seconds while the worker is busy. With originalValue 40 and a
				// share of 10, the bar climbs one point per poll up to 48 and then holds there
				// however long the worker runs.
				while (returnValue == 0)
				{
					if (obj.ProgressBarValue < (originalValue + percentageAssigned) - 2) // couple of percentage points always remain to avoid 100% on app percentage then it jumps to the next tweaks value
					{
						obj.ProgressBarValue += 1;
						actionProgress += increaseFactor;
					}
					// A null sdHandler throws NullReferenceException here on the first poll, and
					// the step then ends through the catch with -1.
					sdHandler.PostUpdateActionStatus((int)StateDataHandler.ActionNumber.DisableSearchIndexing, HP.OCF.StateData.StateData_ActionStatus.InProgress, null, actionProgress, originalValue);
					await Task.Delay(2000);
					returnValue = WaitMethod(worker);
				}

				// Finishes the animation in 20 ms steps from the current value through
				// originalValue + percentageAssigned inclusive. From 48 with a target of 50 that
				// is three steps to 51, and the next line pins the bar to exactly 50.
				for (int i = obj.ProgressBarValue; i <= (originalValue + percentageAssigned); i++)
				{
					obj.ProgressBarValue += 1;
					actionProgress += increaseFactor;
					await Task.Delay(20);
				}

				obj.ProgressBarValue = originalValue + percentageAssigned;
				// The action's own progress is forced to 100 whatever increaseFactor summed to.
				actionProgress = 100;

				// overall progress bar in this test has reached 100% DUE TO ROUNDINGS, we want to avoid reports to say that thw entire test has succeeded
				// we will reduce back 1% to ensure a FAIL status in the case is thee are failures in other components.
				if (obj.ProgressBarValue >= 100) 
				{ 
					obj.ProgressBarValue = 99;
				}

				// The worker's report is compared with the framework's SUCCESS value. Both
				// branches post the same Completed status and differ only in the status result,
				// the F3 versus F1 code and the result id.
				if (result == (int)StateDataHandler.StateData_Result.SUCCESS)
				{
					sdHandler?.PostUpdateActionStatus((int)StateDataHandler.ActionNumber.DisableSearchIndexing, HP.OCF.StateData.StateData_ActionStatus.Completed, null, actionProgress, obj.ProgressBarValue);
					sdHandler?.PostCondensedActionResults((int)StateDataHandler.ActionNumber.DisableSearchIndexing, HP.OCF.StateData.StateData_StatusResult.SUCCESS, null, obj.ProgressBarValue);
					sdHandler?.AddActionResult((int)StateDataHandler.ActionNumber.DisableSearchIndexing, HPPTUXMLLogging.LogXMLInternalCode.F3.ToString(), obj.HCSettings.getResourceTranslation("ChkDisableSearchIndexing"), HP.OCF.StateData.StateData_ResultId.TestSuccessNoEvents, null);
					sdHandler?.PostVerboseActionResults((int)StateDataHandler.ActionNumber.DisableSearchIndexing, obj.ProgressBarValue);
				}
				else
				{
					sdHandler?.PostUpdateActionStatus((int)StateDataHandler.ActionNumber.DisableSearchIndexing, HP.OCF.StateData.StateData_ActionStatus.Completed, null, actionProgress, obj.ProgressBarValue);
					sdHandler?.PostCondensedActionResults((int)StateDataHandler.ActionNumber.DisableSearchIndexing, HP.OCF.StateData.StateData_StatusResult.FAILED, null, obj.ProgressBarValue);
					sdHandler?.AddActionResult((int)StateDataHandler.ActionNumber.DisableSearchIndexing, HPPTUXMLLogging.LogXMLInternalCode.F1.ToString(), obj.HCSettings.getResourceTranslation("ChkDisableSearchIndexing"), HP.OCF.StateData.StateData_ResultId.TestFailed, null);
					sdHandler?.PostVerboseActionResults((int)StateDataHandler.ActionNumber.DisableSearchIndexing, obj.ProgressBarValue);
				}
				// Returns the raw reported value, not a mapped status.
				return result;
			}
			catch (Exception error)
			{
				if (IXVEVO.SSF.Common.DebugLog.IsDebug)
				{
					IXVEVO.SSF.Common.DebugLog.LogDebugMessage("exception executing DisableSearchIndexing Start(): " + Environment.NewLine + error.ToString(), IXVEVO.SSF.Common.DebugLog.IndentType.None);
				}
				LogWrite.AddEntry("FATAL ERROR-" + error.GetType().ToString() + "-Class: BRALABEX.Model.SearchIndexing:" + error.Message.ToString());
				LogWrite.AddEntry(">>>>>>>>>>>>>>>>Disable Search Indexing END<<<<<<<<<<<<<<<<<<<<<");
				HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.DisableSerchIndexing, HPPTUXMLLogging.LogType.FatalError, error.Message.ToString(), error.Message.ToString(), HPPTUXMLLogging.LogXMLInternalCode.F1, UniversalTestStartTime);

				// overall progress bar in this test has reached 100% DUE TO ROUNDINGS, we want to avoid reports to say that thw entire test has succeeded
				// we will reduce back 1% to ensure a FAIL status in the case is thee are failures in other components.
				if (obj.ProgressBarValue >= 100) 
				{ 
					obj.ProgressBarValue = 99;
				}

				// Unlike the normal path, no Completed action status is posted here; only the
				// failed results go out.
				sdHandler?.PostCondensedActionResults((int)StateDataHandler.ActionNumber.DisableSearchIndexing, HP.OCF.StateData.StateData_StatusResult.FAILED, null, obj.ProgressBarValue);
				sdHandler?.AddActionResult((int)StateDataHandler.ActionNumber.DisableSearchIndexing, HPPTUXMLLogging.LogXMLInternalCode.F1.ToString(), obj.HCSettings.getResourceTranslation("ChkDisableSearchIndexing"), HP.OCF.StateData.StateData_ResultId.TestFailed, null);
				sdHandler?.PostVerboseActionResults((int)StateDataHandler.ActionNumber.DisableSearchIndexing, obj.ProgressBarValue);

				return -1;
			}
		}

		/// <summary>
		/// Runs on a pool thread and has no return value, only reports: 1 for done or nothing to
		/// do, and -1 for a logged failure. A throw inside ExecuteCommandFromCMD after its own
		/// report of 1 adds a second report of -1.
		/// </summary>
		static void Worker_DoWork(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker worker = sender as BackgroundWorker;
			LogWrite.AddEntry(">>>>>>>>>>>>>>>>Disable Search Indexing START<<<<<<<<<<<<<<<<<<<");
			try
			{
				// The service is touched only when WMI shows a start mode other than Disabled;
				// otherwise 1 is reported right away.
				if (IsServiceEnabled())
				{
					// Both branches stop WSearch with a ten-second wait and differ only in which
					// system folder cmd.exe is taken from.
					if (BRALABEXSettings.Is64BitOperatingSystem())
					{
						StopService("WSearch", 10000);
						ExecuteCommandFromCMD(worker, "sc config \"WSearch\" start= disabled", true);
					}
					else
					{
						StopService("WSearch", 10000);
						ExecuteCommandFromCMD(worker, "sc config \"WSearch\" start= disabled", false);
					}
				}
				else
				{
					worker.ReportProgress(1);
				}
			}
			catch (Exception error)
			{
				// ServiceController.Stop on a service that is not running throws
				// InvalidOperationException wrapping the Win32 message matched here. In that case the
				// sc config step still runs, and it reports 1.
				if (error.InnerException?.Message != null && error.InnerException.Message.Contains("The service has not been started")) 
				{
					ExecuteCommandFromCMD(worker, "sc config \"WSearch\" start= disabled", BRALABEXSettings.Is64BitOperatingSystem());
				}
				else
				{
					if (IXVEVO.SSF.Common.DebugLog.IsDebug)
					{
						IXVEVO.SSF.Common.DebugLog.LogDebugMessage("exception executing Disable Search Indexing Worker_DoWork(): " + Environment.NewLine + error.ToString(), IXVEVO.SSF.Common.DebugLog.IndentType.None);
					}
					LogWrite.AddEntry("FATAL ERROR-" + error.GetType().ToString() + "-Class: BRALABEX.Model.SearchIndexing:" + error.Message.ToString());
					LogWrite.AddEntry(">>>>>>>>>>>>>>>>System File checker END<<<<<<<<<<<<<<<<<<<<<");
					HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.SystemFileCheck, HPPTUXMLLogging.LogType.FatalError, error.Message.ToString(), error.Message.ToString(), HPPTUXMLLogging.LogXMLInternalCode.F1, UniversalTestStartTime);
					worker.ReportProgress(-1);
				}
			}
		}


		/// <summary>
		/// Blocks the worker thread until cmd exits. The exit code is not read, so an sc command
		/// that fails still leaves result at 1.
		/// </summary>
		private static void ExecuteCommandFromCMD(BackgroundWorker bw, string arguments, bool is64bits = true)
		{
			string cmdLocation;

			// When is64bits is true, cmd.exe is taken from the SystemX86 folder; when it is false,
			// from the System folder.
			if (is64bits)
			{
				cmdLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86), "cmd.exe"); 
			}
			else
			{
				cmdLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "cmd.exe"); 
			}

			Process gatherInternalInfo = new Process();
			ProcessStartInfo info = new ProcessStartInfo(cmdLocation);
			info.Arguments = "/C " + arguments + "\"";
			info.UseShellExecute = false;
			info.CreateNoWindow = true;
			info.Verb = "runas";
			info.WindowStyle = ProcessWindowStyle.Hidden;

			// Reporting 1 before Start marks the step as succeeded as soon as the command is
			// launched.
			bw.ReportProgress(1);

			gatherInternalInfo.StartInfo = info;
			gatherInternalInfo.Start();
			processID = gatherInternalInfo.Id;
			gatherInternalInfo.WaitForExit();
			return;
		}



		/// <summary>
		/// Queries WMI for WSearch and returns false only when it is found with StartMode Disabled.
		/// If no such service exists, the loop runs zero times, the result is true, and StopService
		/// is then reached.
		/// </summary>
		public static bool IsServiceEnabled()
		{
			ManagementObjectSearcher objSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_Service WHERE Name='WSearch'");
			ManagementObjectCollection objCollection = objSearcher.Get();
			bool result = true;
			foreach (ManagementObject service in objCollection)
			{
				if (service["StartMode"].ToString() == "Disabled")
				{
					result = false;
				}
			}
			return result;
		}


		/// <summary>
		/// Runs after DoWork returns. It closes the log section opened by DoWork and sends the
		/// current result to usage tracking under attribute p7.
		/// </summary>
		static void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			LogWrite.AddEntry(">>>>>>>>>>>>>>>>Disable Search Indexing END<<<<<<<<<<<<<<<<<<<<<");
			ReportingAgent.AddTracking(result, InternalReportAttribute.p7, "");
		}

		/// <summary>
		/// Besides its initializer, this handler is the only writer of result; the reported
		/// percentage is used as a status code, not as a percentage.
		/// </summary>
		static void Bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// To report progress from the background worker thread to the UI thread, call the ReportProgress method 
			// of the BackgroundWorker class, passing in an integer representing the percentage of progress completed.
			// By default, the WorkerReportsProgress property is set to false. 
			// Therefore, you must set it to true for your BackgroundWorker class so that it can report progress to the UI thread.
			result = e.ProgressPercentage;
		}

		/// <summary>
		/// Maps IsBusy to the loop flag Start uses: 0 while the worker runs and 1 once it has
		/// finished.
		/// </summary>
		private static int WaitMethod(BackgroundWorker bw)
		{
			if (bw.IsBusy) return 0;
			return 1;
		}

		/// <summary>
		/// Stop asks the service control manager to stop the service and returns at once.
		/// WaitForStatus then blocks up to the timeout and throws
		/// System.ServiceProcess.TimeoutException if Stopped is not reached, which Worker_DoWork
		/// logs as a failure.
		/// </summary>
		public static void StopService(string serviceName, int timeoutMilliseconds)
		{
			ServiceController service = new ServiceController(serviceName);
			TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

			service.Stop();
			service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
		}

	}
}
