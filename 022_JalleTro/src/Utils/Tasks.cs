/*
 * Creates, looks up, stops, postpones and deletes Windows Task Scheduler tasks through the Task
 * Scheduler COM interfaces. Each operation makes a fresh TaskSchedulerClass, connects it to the
 * local scheduler and opens a folder by path, so no connection is shared between calls.
 * CreateInstantTask checks the executable's signature, turns a delay into a timestamp with
 * getLocalizedDateString and hands it to createTask, which builds and registers a definition with
 * one time trigger. DoesTaskExist records a found task's executable path in ExePath, the only
 * state kept between calls. DeleteTask falls back to StopTask and schtasks.exe when the COM route
 * throws.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;
using IXVEVO.SupportFramework.Common.Security;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security.Principal;
using System.Threading;


namespace JalleTro.Utils
{
    /// <summary>
    /// Wraps the Windows Task Scheduler COM API for tasks kept under the \MellaDor\IXVEVO Support
    /// Assistant folder. Most methods catch every exception and report failure by returning false
    /// or doing nothing.
    /// </summary>
    class Tasks
    {
        /// <summary>
        /// 6 combines the scheduler's create (2) and update (4) flags, so registering a name that
        /// already exists replaces its definition instead of failing; createTask and PostponeTask
        /// both pass it.
        /// </summary>
        private const int TaskCreateOrUpdate = 6;

        #region define Dialy Week Task

        /// <summary>
        /// Schedules one run of sApp, delay hours from now (for example 1.5 gives a start 90
        /// minutes ahead). Returns true once createTask has registered the task; errors from
        /// createTask are logged and give false.
        /// </summary>
        internal bool CreateInstantTask(bool isAdmin, String sApp, string strName, String strDescription, string updaterParams, double delay)
        {
            // Stays false when the signature check fails or when anything below throws, including
            // the exception createTask rethrows after logging.
            bool isTaskCreated = false;

            try
            {
                // The executable is checked before anything is scheduled; a file that fails the
                // check is only logged and nothing is registered.
                if (WinTrust.VerifyHPSignature(sApp))
                {
                    // The start is local time plus delay hours; a delay of 0 gives a start of now,
                    // and because createTask sets StartWhenAvailable a start already passed still
                    // runs as soon as possible.
                    DateTime localTime = System.DateTime.Now.AddHours(delay);
                    string strDate = getLocalizedDateString(localTime);
                    // 0 is passed for the day-of-week argument, and the task gets a single time
                    // trigger at strDate.
                    createTask(isAdmin, strName, strDescription, strDate, 0, sApp, updaterParams);
                    isTaskCreated = true;
                }
                else if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Invalid exe, stop create task.", DebugLog.IndentType.None);}
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in CreateInstantTask:" + ex.Message, DebugLog.IndentType.None); }
            }

            return isTaskCreated;
        }

        internal bool DoesDORDALIOTaskExist(string taskName)
        {
            // Looks only in the Support Assistant folder; tasks in other folders need
            // DoesTaskExist with their own path.
            return DoesTaskExist(taskName,
                                 @"\MellaDor\IXVEVO Support Assistant");
        }

        internal bool DoesTaskExist(string strName, string taskFolder)
        {
            try
            {
                // A new scheduler object is connected only if it reports itself unconnected.
                TaskSchedulerClass sched = new TaskSchedulerClass();
                if (!sched.Connected)
                {
                    connectSched(sched);
                }
                ITaskFolder folder = sched.GetFolder(taskFolder);
                if (folder != null)
                {
                    IRegisteredTask task = folder.GetTask(strName);
                    if (task != null)
                    {
                        // Every action is visited, so with several Execute actions ExePath ends as
                        // the path of the last one; with none, ExePath keeps the value from an
                        // earlier call.
                        foreach (IAction action in task.Definition.Actions)
                        {
                            if (action.Type == TaskActionType.Execute)
                            {
                                IExecAction exeAction = action as IExecAction;
                                ExePath = exeAction.Path;
                            }
                        }
                        // True as soon as the task is found, whether or not it had an Execute
                        // action.
                        return true;
                    }
                }
                return false;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Written only by DoesTaskExist, and only when a task was found; read it after a call that
        /// returned true.
        /// </summary>
        internal string ExePath { get; private set; } 

        #endregion

        #region Task Scheduler methods

        /// <summary>
        /// Turns a timestamp string back into a DateTime. For cultures whose name starts with "ar"
        /// the string is parsed with the current culture and rebuilt field by field; otherwise it
        /// must match the current culture's short date pattern, a space and its long time pattern
        /// exactly. If either route throws, the string is parsed with en-US rules, and an exception
        /// from that fallback reaches the caller.
        /// </summary>
        internal DateTime getLocalizedDate(string dateTimeStr)
        {
            try
            {
                if (Thread.CurrentThread.CurrentCulture.ToString().StartsWith("ar"))
                {
                    DateTime dt = Convert.ToDateTime(dateTimeStr);
                    DateTimeFormatInfo dtfi = new CultureInfo("en-US", false).DateTimeFormat;
                    return Convert.ToDateTime(new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second),
                                              dtfi);
                }
                else
                {
                    var datePattern = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
                    var timePattern = CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;
                    return
                        Convert.ToDateTime(DateTime.ParseExact(dateTimeStr, datePattern + " " + timePattern,
                                                               new CultureInfo("en-US")));
                }
            }
            catch (Exception)
            {
                return Convert.ToDateTime(dateTimeStr, new CultureInfo("en-US"));
            }
        }

        /// <summary>
        /// Maps an English day name to one bit of a weekly trigger's DaysOfWeek mask, Sunday 1
        /// doubling up to Saturday 64. PostponeTask passes DayOfWeek.ToString(), which gives
        /// English names whatever the culture.
        /// </summary>
        private short geDailyName(string name)
        {
            switch (name)
            {
                case "Sunday":
                    return 1;
                case "Monday":
                    return 2;
                case "Tuesday":
                    return 4;
                case "Wednesday":
                    return 8;
                case "Thursday":
                    return 16;
                case "Friday":
                    return 32;
                case "Saturday":
                    return 64;
            }
            ;
            // Any name not matched, including null, gives 8, the Wednesday bit.
            return 8;
        }

        /// <summary>
        /// Both branches format with en-US rules and the same fixed pattern, so the text does not
        /// depend on the user's culture; a time of 14:30 becomes "...T14:30:00" with no offset,
        /// which the scheduler reads as local time.
        /// </summary>
        internal string getLocalizedDateString(DateTime dt)
        {
            try
            {
                if (Thread.CurrentThread.CurrentCulture.ToString().StartsWith("ar"))
                {
                    DateTimeFormatInfo dtfi = new CultureInfo("en-US", false).DateTimeFormat;
                    return dt.ToString("yyyy-MM-ddTHH:mm:ss", dtfi);
                }
                else
                {
                    return dt.ToString("yyyy-MM-ddTHH:mm:ss", new CultureInfo("en-US"));
                }
            }
            catch (Exception)
            {
                // The fallback formats the date part only, so the time becomes 00:00:00.
                return dt.Date.ToString("yyyy-MM-ddTHH:mm:ss", new CultureInfo("en-US"));
            }
        }

        /// <summary>
        /// Builds a full task definition and registers it in the Support Assistant folder, creating
        /// that folder if needed. On any error it logs and rethrows, so the caller decides what
        /// failure means.
        /// </summary>
        private void createTask(bool isAdmin, string strName, string strDescription, string strStartTime, short shrDOW,
                               string strExePath, string strExeArgs)
        {
            try
            {
                TaskSchedulerClass sched = new TaskSchedulerClass();
                DateTime tempDate = DateTime.Now;
                String endDate = getLocalizedDateString(tempDate.AddYears(8));
                // Connected unconditionally here, unlike the other methods, which first test
                // Connected.
                connectSched(sched);

                // Create the task definition object to create the task
                ITaskDefinition currentTask = sched.NewTask(0);
                currentTask.RegistrationInfo.Author = "IXVEVO Inc.";
                currentTask.RegistrationInfo.Description = strDescription;
                // The registration date is the current local time in the same fixed format used
                // for the trigger.
                currentTask.RegistrationInfo.Date = getLocalizedDateString(DateTime.Now);
                //Lets task actions run at the highest execution level.
                currentTask.Principal.RunLevel = TaskRunLevel.Highest;

                currentTask.Settings.AllowDemandStart = true;
                currentTask.Settings.DisallowStartIfOnBatteries = false;
                currentTask.Settings.Enabled = true;
                // The task starts only while a network connection is available.
                currentTask.Settings.RunOnlyIfNetworkAvailable = true;
                currentTask.Settings.StartWhenAvailable = true;
                currentTask.Settings.StopIfGoingOnBatteries = false;
                currentTask.Settings.AllowHardTerminate = false;
                // "PT0S" is a zero duration, which the scheduler treats as no execution time
                // limit.
                currentTask.Settings.ExecutionTimeLimit = "PT0S";
                currentTask.Settings.RestartInterval = "PT30M";
                // Together with the 30 minute RestartInterval, a failed run is retried every 30
                // minutes, up to 1440 times.
                currentTask.Settings.RestartCount = 1440;
                currentTask.Settings.IdleSettings.IdleDuration = "PT1M";
                currentTask.Settings.IdleSettings.StopOnIdleEnd = false;
                currentTask.Settings.IdleSettings.RestartOnIdle = false;
                currentTask.Settings.IdleSettings.WaitTimeout = "PT0S";
                // With IdleDuration of one minute the task starts only after the machine has been
                // idle for a minute.
                currentTask.Settings.RunOnlyIfIdle = true;

                // Create the action for the task
                IExecAction exec = (IExecAction)currentTask.Actions.Create(TaskActionType.Execute);
                exec.Id = "Action";
                // The path given is run as is; CreateInstantTask has already checked its
                // signature.
                exec.Path = strExePath;
                exec.Arguments = strExeArgs;
                // The working directory always comes from Common.DORDALIOPath, whatever directory
                // strExePath is in.
                exec.WorkingDirectory = Common.DORDALIOPath;

                // Create the trigger for the task 
                ITimeTrigger newTask = (ITimeTrigger)currentTask.Triggers.Create(TaskTriggerType.Time);
                newTask.Id = "Time";
                // StartBoundary takes the string from getLocalizedDateString in CreateInstantTask.
                newTask.StartBoundary = strStartTime;
                // An empty EndBoundary leaves the trigger with no end.
                newTask.EndBoundary = string.Empty;

                // Create a new task folder for MellaDor tasks
                ITaskFolder folder = sched.GetFolder("\\");
                ITaskFolder folder2 = null;
                // GetFolder throws when the folder is missing, and the catch then creates it from
                // the root, so registration below always has a folder.
                try
                {
                    folder2 = folder.GetFolder("\\MellaDor\\IXVEVO Support Assistant");
                }
                catch
                {
                    folder2 = folder.CreateFolder("\\MellaDor\\IXVEVO Support Assistant", null);
                }

                // Overrides the Highest run level set above, so only admin callers get a task that
                // runs elevated.
                if (!isAdmin)
                {
                    currentTask.Principal.RunLevel = TaskRunLevel.LUA;
                }

                //Give the special Users SID to indicate that everyone will be able to see the scheduled tasks
                String usersSID = (new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null)
                       .Translate(typeof(NTAccount))).Value;

                // Registered for the built-in Users group with Group logon type, so the task runs
                // for members of that group without a stored password; the group name comes from
                // translating the SID, which keeps it right on localized Windows.
                folder2.RegisterTaskDefinition(strName, currentTask, TaskCreateOrUpdate, usersSID, null,
                    TaskLogonType.Group, "");

            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage(ex.Message, DebugLog.IndentType.None); }
                throw;
            }
        }

        /// <summary>
        /// Null arguments connect to the local machine with the current user's credentials.
        /// </summary>
        private void connectSched(TaskSchedulerClass tasks)
        {
            tasks.Connect(null, null, null, null);
        }

        /// <summary>
        /// Deletes a task from the Support Assistant folder through COM. If any COM call throws, it
        /// stops the task and runs schtasks.exe with /F so no confirmation is asked, blocking until
        /// that process exits.
        /// </summary>
        internal void DeleteTask(string strName)
        {
            try
            {
                TaskSchedulerClass sched = new TaskSchedulerClass();
                if (!sched.Connected)
                {
                    connectSched(sched);
                }
                ITaskFolder folder = sched.GetFolder("\\MellaDor\\IXVEVO Support Assistant");
                if (folder != null && folder.GetTask(strName) != null)
                {
                    // The second argument is 0, the only value the scheduler's DeleteTask accepts.
                    folder.DeleteTask(strName, 0);
                }
            }
            catch
            {
                // Try and delete the task by running a schtasks command and hiding the Window
                StopTask(strName);
                var process = new ProcessStartInfo();
                process.FileName = Environment.GetEnvironmentVariable("windir") +
                                   "\\system32\\SCHTASKS.exe";
                process.Arguments =
                    "/Delete /TN \"\\MellaDor\\IXVEVO Support Assistant\\" + (strName ?? string.Empty).Replace("\"", string.Empty) + "\" /F";
                process.CreateNoWindow = true;
                process.WindowStyle = ProcessWindowStyle.Hidden;
                using (var p = new Process { StartInfo = process })
                {
                    p.Start();
                    // The caller blocks until schtasks exits; an exception from starting the
                    // process is not caught here and reaches the caller.
                    p.WaitForExit();
                }
            }
        }

        /// <summary>
        /// Stops a task only while it is running or queued. Every error, including a missing folder
        /// or task, is swallowed, so callers get no signal of failure.
        /// </summary>
        internal void StopTask(string strName)
        {
            try
            {
                TaskSchedulerClass sched = new TaskSchedulerClass();
                if (!sched.Connected)
                {
                    connectSched(sched);
                }
                ITaskFolder folder = null;
                // This one task name lives in the IXVEVO Active Health folder. Every other name
                // is looked up in the Support Assistant folder.
                if (string.Compare(strName, "IXVEVO Active Health Scan (DORDALIO)", true) == 0)
                {
                    // The name is compared ignoring case, so any casing of this one task name
                    // selects this folder.
                    folder = sched.GetFolder(@"\MellaDor\IXVEVO Active Health");
                }
                else
                {
                    folder = sched.GetFolder(@"\MellaDor\IXVEVO Support Assistant");
                }
                if (folder != null)
                {
                    IRegisteredTask task = folder.GetTask(strName);
                    if (task != null && (task.State == TaskState.Running ||
                        task.State == TaskState.Queued))
                    {
                        // 0 is the reserved flag value the scheduler's Stop expects.
                        task.Stop(0);
                    }
                }
            }
            catch
            {
                 
            }
        }

        /// <summary>
        /// Moves a task's first trigger to now plus timeToPostpone and re-registers the task.
        /// Connecting and opening the folder happen outside the try, so errors there reach the
        /// caller; errors after that are only logged.
        /// </summary>
        internal void PostponeTask(string taskName, TimeSpan timeToPostpone) 
        { 
            if (DebugLog.IsDebug) 
            { 
                DebugLog.LogDebugMessage("Postpone task", DebugLog.IndentType.None); 
            } 
         
            TaskSchedulerClass sched = new TaskSchedulerClass(); 
            if (!sched.Connected)
            {
                connectSched(sched);
            }
            ITaskFolder folder = sched.GetFolder("\\"); 
            ITaskFolder folder2 = null; 
            try 
            { 
                // GetFolder throws when the folder is missing, and the catch creates it, giving
                // folder2 a target for re-registration.
                folder2 = folder.GetFolder("\\MellaDor\\IXVEVO Support Assistant"); 
            } 
            catch 
            { 
                folder2 = folder.CreateFolder("\\MellaDor\\IXVEVO Support Assistant", null); 
            } 
            try 
            { 
                ITaskFolder taskFolder = sched.GetFolder("\\MellaDor\\IXVEVO Support Assistant"); 
                if (taskFolder != null) 
                { 
                    IRegisteredTask task = taskFolder.GetTask(taskName); 
                    if (task != null) 
                    { 
                        //Need to modify Postponed Info. Otherwise, it always will stay on top 
                        ITaskDefinition objTask = task.Definition; 
                        // The trigger collection is 1-based in the COM API, so Triggers[1] below
                        // is the first trigger and needs Count of at least 1.
                        if (objTask.Triggers.Count > 0) 
                        { 
                            DateTime NowDate = DateTime.Now; 
                            DateTime NewDate = DateTime.Now.Add(timeToPostpone); 
                            if (DebugLog.IsDebug) 
                            { 
                                DebugLog.LogDebugMessage(
                                    "Current date: " + NowDate, DebugLog.IndentType.None); 
                            } 
                            if (DebugLog.IsDebug) 
                            { 
                                DebugLog.LogDebugMessage(
                                    "Postponed date: " + NewDate, DebugLog.IndentType.None); 
                            } 
                            // For example, postponing 2 hours at 23:00 gives a start of 01:00 on
                            // the next day.
                            objTask.Triggers[1].StartBoundary = getLocalizedDateString(NewDate); 
                            // special case -- if we cross midnight and go to a new day of week that week type
                            IWeeklyTrigger weeklyTrigger = objTask.Triggers[1] as IWeeklyTrigger;
                            // In that example Day changes, so a weekly trigger's day mask is set
                            // to the single bit of the new day, replacing whatever days it had.
                            if (weeklyTrigger != null && (NewDate.Day != NowDate.Day))
                            {
                                weeklyTrigger.DaysOfWeek = geDailyName(NewDate.DayOfWeek.ToString());
                            }
                            // Re-registered under the definition's own principal user id rather
                            // than the Users group used at creation, with the same
                            // create-or-update flag.
                            folder2.RegisterTaskDefinition(taskName, objTask, TaskCreateOrUpdate,
                                objTask.Principal.UserId, null,
                                    TaskLogonType.Group, "");
                        }
                    } 
                } 
            } 
            catch (Exception ex) 
            { 
                if (DebugLog.IsDebug) 
                { 
                    DebugLog.LogDebugMessage(
                        "exception in PostponeTask: " + ex.Message, DebugLog.IndentType.None); 
                } 
            } 
        } 

        /// <summary>
        /// True only when the task exists, has at least one trigger, its last result written as
        /// uppercase hex equals "40010004", and its next run time is earlier than now. Any
        /// exception is logged and gives false.
        /// </summary>
        internal bool IsTaskTerminated(string taskName)
        {
            bool ret = false;
            try
            {
                TaskSchedulerClass sched = new TaskSchedulerClass();
                if (!sched.Connected)
                {
                    connectSched(sched);
                }
                ITaskFolder folder = sched.GetFolder(@"\MellaDor\IXVEVO Support Assistant");
                if (folder != null)
                {
                    IRegisteredTask task = folder.GetTask(taskName);
                    if (task != null)
                    {
                        if (task.Definition.Triggers.Count > 0)
                        {
                            if (task.LastTaskResult.ToString("X") == "40010004" && task.NextRunTime < DateTime.Now)
                            {
                                ret = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(
                    "exception in IsTaskTerminated: " + ex.Message, DebugLog.IndentType.None);
                }
            }
            // False covers a missing folder or task, a task without triggers and any exception.
            return ret;
        }

        #endregion
    }
}
