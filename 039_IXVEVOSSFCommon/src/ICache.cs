using System;

namespace IXVEVO.SSF.Common
{
    public enum CacheValueStatus
    {
        Success,
        Valid = Success,
        KeyNotFound,
        ValueDecreased
    }

    public interface ICache<T>
    {
        void Add(string key, T item, DateTime dateAdded);
        CacheValueStatus TryGetValue(string key, out T value);
        CacheValueStatus TrySetValue(string key, T value);
        CacheValueStatus TrySetValueIncreasing(string key, T value);
    }
}
