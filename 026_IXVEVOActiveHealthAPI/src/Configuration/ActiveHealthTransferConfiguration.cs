using System;
using IXVEVO.Talsatro.TransferInterface;

namespace IXVEVO.ActiveHealth.API.Configuration
{
    /// <summary>
    /// Lets a program using the API send the collected data through a storage client of its own
    /// in place of the one that the CPS file selects.
    /// </summary>
    public static class ActiveHealthTransferConfiguration
    {
        public static Func<StorageClient> CustomStorageClientBuilder { get; set; }

        /// <summary>
        /// Null when no builder was set.
        /// </summary>
        public static StorageClient BuildCustomStorageClient()
        {
            return CustomStorageClientBuilder?.Invoke();
        }
    }
}
