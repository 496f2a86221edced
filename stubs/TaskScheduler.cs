// Stand-in for the Windows Task Scheduler 2.0 COM interop (taskschd.dll), which this host lacks:
// the called members only. Task folders and their registered tasks are kept in memory for the
// process; nothing is ever run by it.
using System;
using System.Collections;
using System.Collections.Generic;

public enum TaskRunLevel { LUA, Highest }
public enum TaskActionType { Execute = 0, ComHandler = 5, SendEmail = 6, ShowMessage = 7 }
public enum TaskTriggerType { Event = 0, Time = 1, Daily = 2, Weekly = 3 }
public enum TaskState { Unknown, Disabled, Queued, Ready, Running }
public enum TaskLogonType { None, Password, S4U, InteractiveToken, Group, ServiceAccount, InteractiveTokenOrPassword }

public interface IAction { string Id { get; set; } TaskActionType Type { get; } }
public interface IExecAction : IAction { string Path { get; set; } string Arguments { get; set; } string WorkingDirectory { get; set; } }
public interface ITrigger { string Id { get; set; } string StartBoundary { get; set; } string EndBoundary { get; set; } }
public interface ITimeTrigger : ITrigger { }
public interface IWeeklyTrigger : ITrigger { short DaysOfWeek { get; set; } }

public class ActionCollection : IEnumerable
{
    private readonly List<IAction> actions = new List<IAction>();
    public IAction Create(TaskActionType type)
    {
        if (type != TaskActionType.Execute) throw new NotSupportedException(type.ToString());
        IAction action = new ExecAction();
        actions.Add(action);
        return action;
    }
    public IEnumerator GetEnumerator() { return actions.GetEnumerator(); }
    private class ExecAction : IExecAction
    {
        public string Id { get; set; }
        public TaskActionType Type { get { return TaskActionType.Execute; } }
        public string Path { get; set; }
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }
    }
}

public class TriggerCollection
{
    private readonly List<ITrigger> triggers = new List<ITrigger>();
    public int Count { get { return triggers.Count; } }
    /// <summary>1-based, as in the COM collection.</summary>
    public ITrigger this[int index] { get { return triggers[index - 1]; } }
    public ITrigger Create(TaskTriggerType type)
    {
        ITrigger trigger = type == TaskTriggerType.Weekly ? new WeeklyTrigger() : type == TaskTriggerType.Time ? new TimeTrigger() : throw new NotSupportedException(type.ToString());
        triggers.Add(trigger);
        return trigger;
    }
    private class TimeTrigger : ITimeTrigger { public string Id { get; set; } public string StartBoundary { get; set; } public string EndBoundary { get; set; } }
    private class WeeklyTrigger : TimeTrigger, IWeeklyTrigger { public short DaysOfWeek { get; set; } }
}

public class RegistrationInfo { public string Author { get; set; } public string Description { get; set; } public string Date { get; set; } }
public class TaskPrincipal { public TaskRunLevel RunLevel { get; set; } public string UserId { get; set; } }
public class IdleSettings { public string IdleDuration { get; set; } public bool StopOnIdleEnd { get; set; } public bool RestartOnIdle { get; set; } public string WaitTimeout { get; set; } }

public class TaskSettings
{
    public bool AllowDemandStart { get; set; }
    public bool DisallowStartIfOnBatteries { get; set; }
    public bool Enabled { get; set; }
    public bool RunOnlyIfNetworkAvailable { get; set; }
    public bool StartWhenAvailable { get; set; }
    public bool StopIfGoingOnBatteries { get; set; }
    public bool AllowHardTerminate { get; set; }
    public string ExecutionTimeLimit { get; set; }
    public string RestartInterval { get; set; }
    public int RestartCount { get; set; }
    public bool RunOnlyIfIdle { get; set; }
    public IdleSettings IdleSettings { get; } = new IdleSettings();
}

public interface ITaskDefinition
{
    RegistrationInfo RegistrationInfo { get; }
    TaskPrincipal Principal { get; }
    TaskSettings Settings { get; }
    ActionCollection Actions { get; }
    TriggerCollection Triggers { get; }
}

public interface IRegisteredTask
{
    ITaskDefinition Definition { get; }
    TaskState State { get; }
    int LastTaskResult { get; }
    DateTime NextRunTime { get; }
    void Stop(int flags);
}

public interface ITaskFolder
{
    ITaskFolder GetFolder(string path);
    ITaskFolder CreateFolder(string path, object sddl);
    IRegisteredTask GetTask(string name);
    void DeleteTask(string name, int flags);
    IRegisteredTask RegisterTaskDefinition(string name, ITaskDefinition definition, int flags, object userId, object password, TaskLogonType logonType, object sddl);
}

public class TaskSchedulerClass
{
    private static readonly Dictionary<string, Folder> folders = new Dictionary<string, Folder>(StringComparer.OrdinalIgnoreCase) { { "\\", new Folder() } };

    public bool Connected { get; private set; }
    public void Connect(object serverName, object user, object domain, object password) { Connected = true; }
    public ITaskDefinition NewTask(int flags) { return new Definition(); }

    /// <summary>Throws, as the service does, when the folder does not exist.</summary>
    public ITaskFolder GetFolder(string path)
    {
        lock (folders)
        {
            Folder folder;
            if (!folders.TryGetValue(path, out folder)) throw new System.IO.FileNotFoundException(path);
            return folder;
        }
    }

    private class Definition : ITaskDefinition
    {
        public RegistrationInfo RegistrationInfo { get; } = new RegistrationInfo();
        public TaskPrincipal Principal { get; } = new TaskPrincipal();
        public TaskSettings Settings { get; } = new TaskSettings();
        public ActionCollection Actions { get; } = new ActionCollection();
        public TriggerCollection Triggers { get; } = new TriggerCollection();
    }

    private class RegisteredTask : IRegisteredTask
    {
        public ITaskDefinition Definition { get; set; }
        public TaskState State { get; set; } = TaskState.Ready;
        public int LastTaskResult { get; set; }
        public DateTime NextRunTime
        {
            get { DateTime start; return Definition.Triggers.Count > 0 && DateTime.TryParse(Definition.Triggers[1].StartBoundary, out start) ? start : DateTime.MinValue; }
        }
        public void Stop(int flags) { State = TaskState.Ready; }
    }

    private class Folder : ITaskFolder
    {
        private readonly Dictionary<string, RegisteredTask> tasks = new Dictionary<string, RegisteredTask>(StringComparer.OrdinalIgnoreCase);
        public ITaskFolder GetFolder(string path) { return new TaskSchedulerClass().GetFolder(path); }
        public ITaskFolder CreateFolder(string path, object sddl)
        {
            lock (folders)
            {
                if (folders.ContainsKey(path)) throw new InvalidOperationException(path + " exists");
                return folders[path] = new Folder();
            }
        }
        /// <summary>Throws, as the service does, when the task does not exist.</summary>
        public IRegisteredTask GetTask(string name)
        {
            lock (tasks)
            {
                RegisteredTask task;
                if (!tasks.TryGetValue(name, out task)) throw new System.IO.FileNotFoundException(name);
                return task;
            }
        }
        public void DeleteTask(string name, int flags) { lock (tasks) { if (!tasks.Remove(name)) throw new System.IO.FileNotFoundException(name); } }
        public IRegisteredTask RegisterTaskDefinition(string name, ITaskDefinition definition, int flags, object userId, object password, TaskLogonType logonType, object sddl)
        {
            definition.Principal.UserId = userId as string;
            lock (tasks) { return tasks[name] = new RegisteredTask { Definition = definition }; }
        }
    }
}
