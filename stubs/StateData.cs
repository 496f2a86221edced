// Stand-in for the state-data library (HP.OCF.StateData) through which the tune-up program (037)
// reports its actions' progress and results to the program that launched it. That launcher is not
// here, so the stand-in keeps what is posted in memory (Posts) and sends nothing. Only the members
// that 037 calls; the enums hold the names that its callers use.
using System.Collections.Generic;

namespace HP.OCF.StateData
{
    public enum StateData_ActionStatus { InProgress, ActionRunning, Complete, Completed, ActionClosed }

    public enum StateData_StatusResult { Pass, Passed, Success, SUCCESS, Fail, Failed, Failure, FAILED }

    public enum StateData_ResultId
    {
        Solved, FailedToClean, TestSuccessNoEvents, TestFailed, Could_not_complete_command,
        Critical_error_no_action_available, MECH_CLEAN_Browser_Success, MECH_CLEAN_Browser_Failure_SWError
    }

    /// <summary>The action ids that the steps post with (037's StateDataHelper.ActionsIDs).</summary>
    public static class ActionResultID
    {
        public const int TemporaryFiles = 0;
    }

    public static class StateData_SupportedActionId
    {
        public const int cleanup = 4;
    }

    public class StateDataHandler
    {
        public enum ActionNumber { DisableSearchIndexing = 5, EnableStorageSense = 6 }

        public enum StateData_Result { FAILURE = -1, SUCCESS = 1 }

        /// <summary>What was posted, one line a post, when state data is enabled.</summary>
        public readonly List<string> Posts = new List<string>();
        private readonly bool _enabled;

        public StateDataHandler(string sessionId, bool enableStateData, bool verboseMode, string source, string countryCode, string languageCode, string version, string context)
        {
            _enabled = enableStateData;
        }

        private void Post(string line)
        {
            if (_enabled) lock (Posts) Posts.Add(line);
        }

        public void PostUpdateActionStatus(int actionId, StateData_ActionStatus statusId, string customStatusDescription, int actionProgress, int overallProgress)
        {
            Post("status " + actionId + " " + statusId + " " + actionProgress + " " + overallProgress);
        }

        public void PostCondensedActionResults(int actionId, StateData_StatusResult resultId, string customResultDescription, int overallProgress)
        {
            Post("result " + actionId + " " + resultId + " " + overallProgress);
        }

        public void PostVerboseActionResults(int actionId, int overallProgress)
        {
            Post("verbose " + actionId + " " + overallProgress);
        }

        public void AddActionResult(int actionId, string code, string description, StateData_ResultId resultId, object details = null)
        {
            Post("action " + actionId + " " + code + " " + resultId + " " + description);
        }

        public void AddCustomMessage(string code, string message)
        {
            Post("message " + code + " " + message);
        }
    }
}
