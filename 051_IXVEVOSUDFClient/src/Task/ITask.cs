using System;
using IXVEVO.SUDFClient.Report;
using IXVEVO.SUDFClient.ScanParams;

namespace IXVEVO.SUDFClient.Task
{
    /// <summary>A client task: runs once for its parameters, reporting progress and completion.</summary>
    internal interface ITask
    {
        event EventHandler<ScanCompletedEventArgs> RunCompleted;
        event EventHandler<ScanProgressChangedEventArgs> RunProgressChanged;

        void Run(IParams scanParams);

        void Cancel();
    }
}
