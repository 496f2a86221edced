using System.Net;
using IXVEVO.SSF.WebService.Models;

namespace IXVEVO.SSF.WebService.Utility
{
    public static class Utilities
    {

        /// <summary>
        /// Gets a Status value based on the HttpStatusCode integer value param.
        /// </summary>
        /// <param name="code"></param>
        /// <returns>Status</returns>
        public static Status GetStatusValueByCode(int code)
        {
            // Codes 100 to 399 give Success, 400 to 499 give Fail, and everything else, including
            // 500 and out-of-range values, gives Error.
            if (code > 99 && code < 400) return Status.Success;
            if (code >= 400 && code <= 499) return Status.Fail;
            return Status.Error;
        }
    }
}
