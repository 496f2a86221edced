using System;
using System.Web;
using IXVEVO.SSF.Common;

namespace IXVEVO.SSF.WebService.Exceptions
{
    /// <summary>
    /// An HTTP error that carries the error code of ErrorCodes that the answer reports.
    /// </summary>
    public abstract class SsfHttpException : HttpException
    {
        public string ErrorCode { get; private set; }

        protected SsfHttpException(int httpCode, string message, string errorCode, Exception inner = null)
            : base(httpCode, message, inner)
        {
            ErrorCode = errorCode;
        }
    }

    public class ControllerNotProvidedException : SsfHttpException
    {
        public ControllerNotProvidedException(int httpCode, string message) : base(httpCode, message, ErrorCodes.ControllerNotProvided) { }
    }

    public class ControllerNotFoundException : SsfHttpException
    {
        public ControllerNotFoundException(int httpCode, string message) : base(httpCode, message, ErrorCodes.ControllerNotFound) { }
    }

    public class ActionNotFoundException : SsfHttpException
    {
        public ActionNotFoundException(int httpCode, string message) : base(httpCode, message, ErrorCodes.ActionNotFound) { }
    }

    public class ActionFailedException : SsfHttpException
    {
        public ActionFailedException(int httpCode, Exception inner, string message) : base(httpCode, message, ErrorCodes.ActionFailed, inner) { }
    }
}
