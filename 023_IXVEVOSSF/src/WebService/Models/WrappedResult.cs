using System;
using System.Net;
using System.Web;
using IXVEVO.SSF.Common;
using IXVEVO.SSF.WebService.Exceptions;
using IXVEVO.SSF.WebService.Utility;

namespace IXVEVO.SSF.WebService.Models
{
    public enum Status
    {
        Success,
        Fail,
        Error
    }

    /// <summary>
    /// The JSON body of every answer: the result with its progress, date, HTTP code and status.
    /// </summary>
    public class WrappedResult
    {
        public HttpStatusCode code { get; set; }
        public string status { get; set; }
        public string message { get; set; }
        public int Progress { get; set; }
        public DateTime ResultDate { get; set; }
        public object Result { get; set; }

        public WrappedResult()
        {
        }

        /// <summary>
        /// A scan result keeps its own progress and date; any other value is a finished result.
        /// </summary>
        public WrappedResult(object result)
        {
            code = HttpStatusCode.OK;
            status = Status.Success.ToString();
            var scan = result as ScanResult;
            Progress = scan != null ? scan.Progress : 100;
            ResultDate = scan != null ? scan.ResultDate : DateTime.UtcNow;
            Result = scan != null ? scan.Result : result;
            // A scan that failed keeps an exception, which the serializer cannot write: its
            // message becomes the error code and its cause the result.
            var error = Result as Exception;
            if (error != null)
            {
                status = Status.Error.ToString();
                message = error.Message;
                Result = (error.InnerException ?? error).Message;
            }
        }

        public WrappedResult(HttpException ex)
        {
            code = (HttpStatusCode)ex.GetHttpCode();
            status = Utilities.GetStatusValueByCode(ex.GetHttpCode()).ToString();
            var ssf = ex as SsfHttpException;
            message = ssf != null ? ssf.ErrorCode : ErrorCodes.UnknownErrorOccurred;
            Progress = -1;
            ResultDate = DateTime.UtcNow;
            Result = ex.Message;
        }

        public WrappedResult(Exception ex)
        {
            Result = ex.Message;
        }
    }

    public class VersionResult
    {
        public string Version { get; set; }

        public VersionResult(string version)
        {
            Version = version;
        }
    }
}
