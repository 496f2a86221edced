using System;
using IXVEVO.Talsatro.TransferInterface.Amazon;
using IXVEVO.Talsatro.TransferInterface.ApolloDataPlatform;

namespace IXVEVO.Talsatro.TransferInterface
{
    /// <summary>
    /// The store that a connection goes to.
    /// </summary>
    public enum ConnectionPolicy
    {
        APOLLO,
        AMAZON
    }

    /// <summary>
    /// Builds the storage client of a policy from the properties set for it.
    /// </summary>
    public class ConnectionBuilder
    {
        private IAmazonProperties _amazonProperties;
        private IApolloProperties _apolloProperties;

        public ConnectionBuilder SetAmazonProperties(IAmazonProperties properties)
        {
            _amazonProperties = properties;
            return this;
        }

        public ConnectionBuilder SetApolloProperties(IApolloProperties properties)
        {
            _apolloProperties = properties;
            return this;
        }

        /// <summary>
        /// Throws when the properties of that policy were not set.
        /// </summary>
        public StorageClient Build(ConnectionPolicy policy)
        {
            switch (policy)
            {
                case ConnectionPolicy.AMAZON:
                    if (_amazonProperties == null) throw new InvalidOperationException("Amazon properties weren't set");
                    return new AmazonClient(_amazonProperties);
                default:
                    if (_apolloProperties == null) throw new InvalidOperationException("Apollo properties weren't set");
                    return new ApolloClient(_apolloProperties);
            }
        }
    }
}
