using System.Collections.Generic;

namespace IXVEVO.ActiveHealth.Commons.Utils
{
    /// <summary>
    /// Result of DataClassUtils.CombineEntries: what to store and what to report.
    /// </summary>
    public class MergedLists<T>
    {
        public List<T> ToWrite { get; private set; }
        public List<T> ToReturn { get; private set; }

        public MergedLists()
        {
            ToWrite = new List<T>();
            ToReturn = new List<T>();
        }
    }
}
