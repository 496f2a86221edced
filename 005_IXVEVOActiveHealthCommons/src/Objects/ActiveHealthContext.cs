using System;
using log4net;

namespace IXVEVO.ActiveHealth.Commons.Objects
{
    /// <summary>
    /// Used to enable code to do subtle changes depending on where this code is running from.
    /// </summary>
    public class ActiveHealthContext
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ActiveHealthContext));

        /// <summary>
        /// Name of the source this code is running from
        /// </summary>
        public string SourceName { get; set; }

        /// <summary>
        /// Private so that Instance is the only instance anyone gets.
        /// </summary>
        private ActiveHealthContext()
        {
            // Empty constructor to avoid instantiation
        }

        /// <summary>
        /// Returns the Singleton instance
        /// </summary>
        public static ActiveHealthContext Instance
        {
            get { return instance; }
        }
        /// <summary>
        /// Instance
        /// </summary>
        private static readonly ActiveHealthContext instance = new ActiveHealthContext();

        /// <summary>
        /// Is the context actually called from DORDALIO
        /// </summary>
        public bool IsDordalio
        {
            get
            {
                // Case-sensitive match on the source name; a null SourceName gives false.
                return "DORDALIO".Equals(SourceName);
            }
        }
    }
}
