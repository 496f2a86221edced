using System;
using System.ComponentModel;

namespace IXVEVO.SUDFClient.Report
{
    /// <summary>A task's end: its error, whether it was cancelled, and its result.</summary>
    public class ScanCompletedEventArgs : AsyncCompletedEventArgs
    {
        public ScanCompletedEventArgs(Exception error, bool cancelled, object result)
            : base(error, cancelled, null)
        {
            Result = result;
        }

        public object Result { get; }
    }

    /// <summary>A step of a task, with its percentage.</summary>
    public class ScanProgressChangedEventArgs : ProgressChangedEventArgs
    {
        public ScanProgressChangedEventArgs(string details, int progressPercentage, object userState)
            : base(progressPercentage, userState)
        {
            Details = details;
        }

        public string Details { get; }
    }
}
