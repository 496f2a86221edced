/*
 * Reports whether Windows Update has pending updates, using the Windows Update Agent COM API, and
 * maps the answer to EWindowsUpdateStatus. GetWindowsUpdateStatus either returns a forced test
 * value or calls HasPendingUpdates. HasPendingUpdates runs the search on a worker task and waits
 * at most 90 seconds. A null answer, from a timeout or a failed search, becomes NotDetected.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;
using WUApiLib;

namespace ObvoFen.Models
{
    /// <summary>
    /// Windows update handler
    /// </summary>
    internal static class WindowsUpdateCheck
    {
        /// <summary>
        /// Check for pending Windows updates
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>true in case pending updates found</returns>
        private static bool? HasPendingUpdates(object cancellationToken)
        {
            // Stays null unless the search finishes within the wait, so null covers both a timeout
            // and an exception inside the task.
            bool? bResult = null;

            // The parameter is typed object. Null selects the shared token from CommonUtils; any
            // other value must be a boxed CancellationToken, or the cast throws.
            CancellationToken token = cancellationToken == null ? CommonUtils.CancellationToken : (CancellationToken)cancellationToken;

            // If the token is already cancelled, the task is cancelled and Wait throws an
            // AggregateException; the catch in GetWindowsUpdateStatus handles it and returns
            // NotDetected. On a timeout, Wait returns false and the method returns whatever
            // bResult holds at that moment.
            Task.Run(() =>
            {
                try
                {
                    UpdateSession objWUSession = new UpdateSession();
                    // The searcher is queried with an empty criteria string, and any update it
                    // returns counts as pending.
                    ISearchResult objResult = objWUSession.CreateUpdateSearcher().Search(string.Empty);

                    bResult = objResult.Updates.Count > 0;

                    if (DebugLog.IsDebug)
                    {
                        StringBuilder objStrBuilder = new StringBuilder();
                        objStrBuilder.Append("\n");
                        objStrBuilder.Append("---------------------Windows Update details - Start ---------------\n");

                        if (objResult.Updates.Count <= 0)
                        {
                            objStrBuilder.Append("No pending Windows Update detected.\n");
                        }
                        else
                        {
                            objStrBuilder.Append("Pending Windows Update detected. Count = " + objResult.Updates.Count + "\n");

                            int num = 1;

                            foreach (IUpdate objtemp in objResult.Updates)
                            {
                                // Each update is numbered from 1 and logged with its title, type,
                                // severity and mandatory flag.
                                objStrBuilder.Append(string.Format("{0}-\tTitle = {1}\n\tType = {2} | Severity = {3} | Mandatory = {4}\n", num++, objtemp.Title, objtemp.Type, objtemp.MsrcSeverity, objtemp.IsMandatory));
                            }
                        }

                        objStrBuilder.Append("---------------------Windows Update details - End ---------------\n");

                        DebugLog.LogDebugMessage(objStrBuilder.ToString());
                    }
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Exception HasPendingUpdates() => " + ex.Message);
                    }
                }
            }, token).Wait(new TimeSpan(0,1,30));

            return bResult;
        }

        /// <summary>
        /// Get all the Windows updates
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>EWindowsUpdateStatus value</returns>
        internal static EWindowsUpdateStatus GetWindowsUpdateStatus(object cancellationToken = null)
        {
            EWindowsUpdateStatus bStatus = EWindowsUpdateStatus.NotDetected;

            try
            {
                // When test mode is on and a forced result is set, the Windows Update search is
                // skipped entirely.
                if (TestHelper.Testing.Test.TestEnabled && TestHelper.Testing.Test.ForceWindowsUpdateResult != null)
                {
                    bStatus = TestHelper.Testing.Test.ForceWindowsUpdateResult.Value;
                }
                else
                { 
                    bool? bWindowsUpdatePending = HasPendingUpdates(cancellationToken);

                    // Pending updates map to NotUpdated, none to Updated, and an unknown answer
                    // stays NotDetected.
                    if (bWindowsUpdatePending == null)
                    {
                        bStatus = EWindowsUpdateStatus.NotDetected;
                    }
                    else if (bWindowsUpdatePending == true)
                    {
                        bStatus = EWindowsUpdateStatus.NotUpdated;
                    }
                    else
                    {
                        bStatus = EWindowsUpdateStatus.Updated;
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception GetWindowsUpdateStatus() => " + ex.Message);
                }
            }

            return bStatus;
        }
    }
}
