/*
 * A single process-wide cache maps string keys to scan results, each stamped with the time it was
 * last written, and every dictionary access is serialized by locking the dictionary itself. Each
 * Add prunes entries: keys are grouped by the full name of each concrete ISoftwareController type
 * in that interface's assembly that they start with, and only the newest ten in each group
 * survive. Keys matching no controller name are never pruned. Updates either overwrite outright
 * or, in the increasing variant, reject a result whose progress is below the stored one, using
 * this class's own comparer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace IXVEVO.SSF.Common
{
    public class ResultCache : ICache<ScanResult>, IComparer<ScanResult>
    {
        #region Cache storage class

        /// <summary>
        /// Holds one result and the time of its last write; the update methods change it in place
        /// instead of replacing it.
        /// </summary>
        public class CacheItem
        {
            public CacheItem()
            {
            }

            public CacheItem(ScanResult scanResult, DateTime dateAdded)
            {
                ScanResult   = scanResult;
                DateModified = dateAdded;
            }

            public ScanResult ScanResult   { get; set; }
            public DateTime   DateModified { get; set; }
        }

        #endregion

        // Cache is storing only latest 10 items by date modified.
        private readonly Dictionary<string, CacheItem> _cacheItems;

        /// <summary>
        /// Created eagerly when the type is first used, and the constructor is private, so Instance
        /// is the only way to reach the cache.
        /// </summary>
        private static readonly ResultCache _instance = new ResultCache();

        private ResultCache()
        {
            _cacheItems = new Dictionary<string, CacheItem>();
        }

        public static ResultCache Instance
        {
            get { return _instance; }
        }

        #region ICache implementation

        public void Add(string key, ScanResult item, DateTime dateAdded)
        {
            lock (_cacheItems)
            {
                // Dictionary.Add throws ArgumentException if the key already exists, so existing
                // keys must go through TrySetValue or TrySetValueIncreasing.
                _cacheItems.Add(key, new CacheItem(item, dateAdded));
            }

            // Runs after the lock is released and takes it again, with a limit of ten entries per
            // controller.
            RemoveExcessItems(10);
        }

        public CacheValueStatus TryGetValue(string key, out ScanResult value)
        {
            CacheItem cacheItem;
            bool foundCacheItem;
            lock (_cacheItems)
            {
                foundCacheItem = _cacheItems.TryGetValue(key, out cacheItem);
            }

            if (foundCacheItem)
            {
                value = cacheItem.ScanResult;
                return CacheValueStatus.Success;
            }

            value = null;
            return CacheValueStatus.KeyNotFound;
        }

        public CacheValueStatus TrySetValue(string key, ScanResult value)
        {
            lock (_cacheItems)
                if (_cacheItems.ContainsKey(key))
                {
                    _cacheItems[key].ScanResult   = value;
                    // Refreshing the timestamp makes an updated entry count as newest, so pruning
                    // keeps it.
                    _cacheItems[key].DateModified = DateTime.UtcNow;
                    return CacheValueStatus.Success;
                }

            return CacheValueStatus.KeyNotFound;
        }

        public CacheValueStatus TrySetValueIncreasing(string key, ScanResult value)
        {
            ScanResult currentResult;
            lock (_cacheItems)
                if (_cacheItems.ContainsKey(key))
                {
                    currentResult = _cacheItems[key].ScanResult;
                    // For example, a stored progress of 80 and a new one of 50 give Sign(30) = 1,
                    // so the entry is left untouched. Equal progress gives 0 and is accepted.
                    if (Compare(currentResult, value) > 0)
                    {
                        return CacheValueStatus.ValueDecreased;
                    }

                    _cacheItems[key].ScanResult   = value;
                    _cacheItems[key].DateModified = DateTime.UtcNow;
                    return CacheValueStatus.Success;
                }

            return CacheValueStatus.KeyNotFound;
        }

        public bool ContainsKey(string key)
        {
            bool containsKey;
            lock (_cacheItems)
            {
                containsKey = _cacheItems.ContainsKey(key);
            }

            return containsKey;
        }

        public int Count()
        {
            int count;
            lock (_cacheItems)
            {
                count = _cacheItems.Count;
            }

            return count;
        }

        public void Clear()
        {
            lock (_cacheItems)
            {
                _cacheItems.Clear();
            }
        }

        private void RemoveExcessItems(int itemsAllowedPerController)
        {
            lock (_cacheItems)
            {
                // If the total is at most the limit, no single group can exceed it, so the
                // reflection scan is skipped.
                if (_cacheItems.Count <= itemsAllowedPerController)
                {
                    return;
                }

                var controllers = Assembly.GetAssembly(typeof(ISoftwareController)).GetTypes().Where(x => x.GetInterfaces().Contains(typeof(ISoftwareController))).Where(x => !x.IsAbstract).Select(x => x.FullName);
                // For each controller with more than the limit, takes every entry of that controller
                // after its newest itemsAllowedPerController.
                var itemsExceeding = controllers.SelectMany(controllerName => _cacheItems.Where(x => x.Key.StartsWith(controllerName)).OrderByDescending(x => x.Value.DateModified).Skip(itemsAllowedPerController).ToList()).ToList();

                // The removal list is built with ToList first because removing from a dictionary
                // while enumerating it throws. A key listed twice is harmless, since Remove on an
                // absent key just returns false.
                foreach (var item in itemsExceeding) _cacheItems.Remove(item.Key);
            }
        }

        #endregion

        #region IComparer implementation

        public int Compare(ScanResult x, ScanResult y)
        {
            // Returns -1, 0 or 1 from the sign of the progress difference, so only ordering
            // matters, not magnitude.
            return Math.Sign(x.Progress - y.Progress);
        }

        #endregion
    }
}
