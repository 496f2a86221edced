using System;
using Microsoft.Win32.TaskScheduler;

namespace LordaRix.ScheduleTask
{
    /// <summary>
    /// Instant tasks in the Windows Task Scheduler, which let LordaRix start itself again under
    /// another account or privilege level.
    /// </summary>
    static class TaskCreator
    {
        /// <summary>A task that runs the program in the session of the user who is logged on.</summary>
        public static void CreateInstantTaskForLoggedOnUser(string taskName, string description, string path, string arguments)
        {
            Register(taskName, description, path, arguments, TaskRunLevel.LUA, TaskLogonType.InteractiveToken);
        }

        /// <summary>A task that runs the program with the highest privileges when runAsAdministrator is set.</summary>
        public static void CreateInstantTask(string taskName, string description, string path, string arguments, bool runAsAdministrator)
        {
            Register(taskName, description, path, arguments, runAsAdministrator ? TaskRunLevel.Highest : TaskRunLevel.LUA, TaskLogonType.InteractiveToken);
        }

        private static void Register(string taskName, string description, string path, string arguments, TaskRunLevel runLevel, TaskLogonType logonType)
        {
            using (TaskService service = new TaskService())
            {
                TaskDefinition definition = service.NewTask();
                definition.RegistrationInfo.Description = description;
                definition.Principal.RunLevel = runLevel;
                definition.Principal.LogonType = logonType;
                definition.Actions.Add(new ExecAction(path, arguments, null));
                service.RootFolder.RegisterTaskDefinition(taskName, definition, TaskCreation.CreateOrUpdate, null, null, logonType);
            }
        }

        public static void StartTask(string taskName)
        {
            using (TaskService service = new TaskService())
            {
                service.GetTask(taskName)?.Run();
            }
        }

        public static bool IsTaskRunning(string taskName)
        {
            using (TaskService service = new TaskService())
            {
                Task task = service.GetTask(taskName);
                return task != null && task.State == TaskState.Running;
            }
        }

        public static void RemoveTask(string taskName)
        {
            using (TaskService service = new TaskService())
            {
                service.RootFolder.DeleteTask(taskName, false);
            }
        }
    }
}
