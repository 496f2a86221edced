using System;
using System.Reflection;
using Microsoft.Win32.TaskScheduler;

namespace MitaLia
{
    /// <summary>The program's scheduled tasks (the reboot reminder: this program with "reboot").</summary>
    public static class ScheduledTaskUtil
    {
        public static bool DoesDORDALIOTaskExist(string taskName)
        {
            using (TaskService service = new TaskService())
                return service.GetTask(taskName) != null;
        }

        /// <summary>Moves the task's start to the given time from now.</summary>
        public static void PostponeTask(string taskName, TimeSpan delay)
        {
            using (TaskService service = new TaskService())
            {
                Task task = service.GetTask(taskName);
                foreach (Trigger trigger in task.Definition.Triggers)
                    trigger.StartBoundary = DateTime.Now + delay;
                task.RegisterChanges();
            }
        }

        /// <summary>Shows the reboot reminder in the given number of hours, for the logged-on user.</summary>
        public static void CreateRebootTask(int hours)
        {
            using (TaskService service = new TaskService())
            {
                TaskDefinition definition = service.NewTask();
                definition.Triggers.Add(new TimeTrigger(DateTime.Now.AddHours(hours)));
                definition.Actions.Add(new ExecAction(Assembly.GetExecutingAssembly().Location, "reboot " + SharedCommon.Locale));
                definition.Principal.LogonType = TaskLogonType.InteractiveToken;
                service.RootFolder.RegisterTaskDefinition(SharedCommon.REBOOT_TASK_NAME, definition);
            }
        }

        public static void DeleteTask(string taskName)
        {
            using (TaskService service = new TaskService())
                service.RootFolder.DeleteTask(taskName, false);
        }
    }
}
