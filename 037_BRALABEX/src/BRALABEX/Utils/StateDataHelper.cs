/*
 * Wraps the base state-data handler so each status or result post is followed by a pause. It also
 * keeps a shared static handler reference and an enum of action ids. The three wrapper methods
 * hide the base methods with `new` instead of overriding them. The pause therefore applies only
 * when the variable's declared type is this StateDataHandler, not the base type.
 */
using HP.OCF.StateData;
using System;
using System.Threading;
namespace BRALABEX.Utils
{
    class StateDataHelper
    {
        /// <summary>
        /// A shared static slot for one handler.
        /// </summary>
        public static StateDataHandler StateDataHandlerObject;
        public StateDataHelper()
        {
        }
        /// <summary>
        /// The ids count from 0, and NumActions equals the number of actions before it.
        /// </summary>
        public enum ActionsIDs
        {
            DeleteTemporaryFiles = 0,
            DeletePrefetchFiles = 1,
            EmptyRecycleBin = 2,
            RunSysteFileChecker = 3,
            CleanWebBrowsers = 4,
            NumActions = 5
        };
    }
    public class StateDataHandler : HP.OCF.StateData.StateDataHandler
    {
        private BRALABEXSettings BRALABEXSettings = new BRALABEXSettings();
        public StateDataHandler(string SessionId, bool EnableStateData, bool VerboseMode, string Source, string CountryCode, string LanguageCode, string Version, string Context) : base(SessionId, EnableStateData, VerboseMode, Source, CountryCode, LanguageCode, Version, Context)
        {
        }
        public new void PostCondensedActionResults(int ActionId, StateData_StatusResult ResultId, string CustomResultDescription, int OverallProgress)
        {
            base.PostCondensedActionResults(ActionId, ResultId, CustomResultDescription, OverallProgress);
            WaitPostingIntervalTime();
        }
        public new void PostUpdateActionStatus(int ActionId, StateData_ActionStatus StatusId, string CustomStatusDescription, int ActionProgress, int OverallProgress)
        {
            base.PostUpdateActionStatus(ActionId, StatusId, CustomStatusDescription, ActionProgress, OverallProgress);
            WaitPostingIntervalTime();
        }
        public new void PostVerboseActionResults(int ActionId, int OverallProgress)
        {
            base.PostVerboseActionResults(ActionId, OverallProgress);
            WaitPostingIntervalTime();
        }
        /// <summary>
        /// When state data is enabled, blocks the posting thread for the configured interval. An
        /// interval of 10 sleeps 10 seconds, while 20 is above the limit and sleeps 5. A negative
        /// interval would make Thread.Sleep throw, unless it is exactly -1/1000, which cannot occur
        /// after the cast.
        /// </summary>
        private void WaitPostingIntervalTime()
        {
            if (CommandLineParser.IsStateDataEnabled)
            {
                int waitingPeriod = (int)BRALABEXSettings.StateDataPostingInterval;
                if (waitingPeriod <= 15)
                {
                    Thread.Sleep(waitingPeriod * 1000);
                }
                else
                {
                    Thread.Sleep(5000);
                }
            }
        }
    }
}
