// Stand-in for Windows Update's COM interop (WUApiLib): what the programs ask of it, answered from
// the registry key by which Windows Update marks a pending restart.
using Microsoft.Win32;

namespace WUApiLib
{
    public class SystemInformation
    {
        /// <summary>Windows Update waits for a restart while its RebootRequired key exists.</summary>
        public bool RebootRequired
        {
            get
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired"))
                    return key != null;
            }
        }
    }
}

namespace WUApiLib
{
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>A search of Windows Update; this host has no update source, so it finds no update.</summary>
    public class UpdateSession
    {
        public UpdateSearcher CreateUpdateSearcher()
        {
            return new UpdateSearcher();
        }
    }

    public class UpdateSearcher
    {
        public ISearchResult Search(string criteria)
        {
            return new SearchResult();
        }
    }

    public interface ISearchResult
    {
        UpdateCollection Updates { get; }
    }

    public interface IUpdate
    {
        string Title { get; }
        int Type { get; }
        string MsrcSeverity { get; }
        bool IsMandatory { get; }
    }

    public class UpdateCollection : IEnumerable
    {
        private readonly List<IUpdate> updates = new List<IUpdate>();

        public int Count => updates.Count;

        public IEnumerator GetEnumerator() => updates.GetEnumerator();
    }

    internal class SearchResult : ISearchResult
    {
        public UpdateCollection Updates { get; } = new UpdateCollection();
    }
}
