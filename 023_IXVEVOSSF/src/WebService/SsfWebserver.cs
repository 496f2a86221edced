/*
 * Serves JSON or JSONP over an HttpListener bound to localhost. Each request is taken on an
 * asynchronous callback that first checks the caller's origin. A request from an accepted origin
 * is routed: the first path segment picks a controller through Router and the second names the
 * action run by Dispatcher. Every outcome, whether success, rejected origin or failure, becomes a
 * WrappedResult serialized by JsonConverter. After each request the callback re-arms the listener,
 * so there is always one pending accept between Start and Stop.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using IXVEVO.SSF.WebService.Models;
using IXVEVO.SSF.WebService.Exceptions;
using IXVEVO.SSF.WebService.Utility;
using System.Web;
using IXVEVO.SSF.Common;
using Status = IXVEVO.SSF.WebService.Models.Status;

namespace IXVEVO.SSF.WebService
{
    public class SsfWebserver : SsfServer
    {
        #region Private Members

        private int Port { get; set; }
        private readonly HttpListener _listener = new HttpListener();
        private readonly Regex _validJsonPCallback = new Regex("^[\\w]*$");
        private const string CallbackKey = "callback";

        #endregion

        #region Public Methods

        /// <summary>
        /// The parameterless constructor listens on port 8092.
        /// </summary>
        public SsfWebserver()
            : this(8092)
        {
        }

        public SsfWebserver(int port)
        {
            // Requests for this route name are ignored by the router.
            Router.IgnoreRoute("favicon.ico");

            Port = port;
        }

        public override void Start()
        {
            DebugLog.Flush(true);
            // Only the localhost prefix is registered, so only local connections to this port
            // reach the listener.
            _listener.Prefixes.Add(string.Concat("http://localhost:", Port, "/"));
            _listener.Start();
            // This starts the accept loop; GetContextCallback re-arms it after every request.
            _listener.BeginGetContext(GetContextCallback, null);
        }

        public override void Stop()
        {
            // Stopping completes the pending accept, whose callback then sees IsListening false
            // and returns without re-arming.
            _listener.Stop();
            DebugLog.Flush(true);
        }
        #endregion

        #region Private Methods
        private void GetContextCallback(IAsyncResult result)
        {
            // This guard stops EndGetContext from being called on a stopped listener, and it ends
            // the loop.
            if (!_listener.IsListening)
            {
                return;
            }
            try
            {
                var context = _listener.EndGetContext(result);
                var request = context.Request;
                var response = context.Response;

                DebugLog.LogDebugMessage(string.Format("Processing call to URL '{0}'",
                    request.Url), DebugLog.IndentType.IncreaseIndent);

                string referer;

                // NameValueCollection.Get joins repeated keys with commas, so
                // "?callback=a&callback=b" gives "a,b" and the Split keeps "a".
                var jsonpCallback = request.QueryString.Get(CallbackKey);
                if (jsonpCallback != null)
                {
                    request.QueryString.Remove(CallbackKey);

                    jsonpCallback = jsonpCallback.Split(',')[0];

                    // JSONP requests are checked against the Referer header; plain requests are
                    // checked against the Origin header.
                    referer = request.Headers["Referer"];
                }
                else
                {
                    referer = request.Headers["Origin"];
                }

                WrappedResult wrappedOutput;
                // A missing header also fails here, because IsWellFormedUriString returns false
                // for null, so the response is 403 MalformedOrigin.
                if (!Uri.IsWellFormedUriString(referer, UriKind.Absolute))
                {
                    response.StatusCode = (int)HttpStatusCode.Forbidden;
                    var message = string.Format("Malformed origin '{0}'", referer);
                    DebugLog.LogDebugMessage(message, DebugLog.IndentType.IncreaseIndent);
                    wrappedOutput = new WrappedResult
                    {
                        Progress = -1,
                        code = (HttpStatusCode) response.StatusCode,
                        message = ErrorCodes.MalformedOrigin,
                        ResultDate = DateTime.UtcNow,
                        status = Models.Status.Error.ToString(),
                        Result = message
                    };
                }
                else
                {
                    string host = new Uri(referer).GetComponents(UriComponents.Host, UriFormat.Unescaped);
                    // The host is accepted only if it is the fixed domain itself or a subdomain of
                    // it. The leading dot keeps a host that merely ends in the same letters from
                    // matching.
                    if (!host.EndsWith(".hp.com") && host != "hp.com")
                    {
                        response.StatusCode = (int)HttpStatusCode.Forbidden;
                        var message = string.Format("Invalid origin or referer '{0}'", referer);
                        DebugLog.LogDebugMessage(message, DebugLog.IndentType.IncreaseIndent);
                        wrappedOutput = new WrappedResult
                        {
                            Progress = -1,
                            code = (HttpStatusCode)response.StatusCode,
                            message = ErrorCodes.OriginNotHp,
                            ResultDate = DateTime.UtcNow,
                            status = Models.Status.Error.ToString(),
                            Result = message
                        };
                    }
                    else
                    {
                        wrappedOutput = ProcessWrappedOutput(request, response);
                        // Access-Control-Allow-Origin echoes the caller only for accepted origins,
                        // and rejected origins get no such header.
                        response.AddHeader("Access-Control-Allow-Origin", referer);
                    }
                }

                // Rejected and accepted requests both get a serialized body through the same
                // writer.
                WriteResponse(wrappedOutput, jsonpCallback, response);
            }
            catch (Exception ex)
            {
                DebugLog.LogDebugMessage(
                    string.Format("Unknown error occurred: {0}", ex),
                    DebugLog.IndentType.IncreaseIndent);
            }
            // Re-arming sits in its own try, so a failure while handling one request does not stop
            // the listener from accepting the next.
            try
            {
                _listener.BeginGetContext(GetContextCallback, null);
            }
            catch (Exception ex)
            {
                DebugLog.LogDebugMessage(
                    string.Format("Listener is no longer accepting requests: {0}", ex),
                    DebugLog.IndentType.IncreaseIndent);
            }
        }

        private void WriteResponse(WrappedResult wrappedOutput, string jsonpCallback, HttpListenerResponse response)
        {
            try
            {
                var outputString = JsonConverter.SerializeObject(wrappedOutput);

                if (jsonpCallback != null)
                {
                    response.ContentType = "application/javascript";
                    // For JSONP the status is always overwritten to 200 (or 400 below), replacing
                    // any 403 or 500 set earlier; the error stays visible only in the wrapped
                    // body.
                    response.StatusCode = 200;
                    outputString = string.Format("{0}({1});", jsonpCallback, outputString);
                    // The pattern allows only letters, digits and underscores; an empty name also
                    // matches.
                    if (!_validJsonPCallback.IsMatch(jsonpCallback))
                    {
                        response.StatusCode = 400;
                        DebugLog.LogDebugMessage("Invalid jsonp callback function.", DebugLog.IndentType.IncreaseIndent);
                        wrappedOutput = new WrappedResult
                        {
                            code = HttpStatusCode.BadRequest,
                            message = ErrorCodes.InvalidJsonpCallback,
                            Progress = -1,
                            ResultDate = DateTime.UtcNow,
                            Result = "Invalid jsonp callback function.",
                            status = Utilities.GetStatusValueByCode(400).ToString()
                        };
                        // On a rejected callback name the body becomes the error object alone,
                        // without the callback wrapper, and its status is Fail because 400 falls
                        // in 400–499.
                        outputString = JsonConverter.SerializeObject(wrappedOutput);
                    }
                }
                else
                {
                    response.ContentType = "application/json";
                }

                byte[] buffer = Encoding.UTF8.GetBytes(outputString);
                // The length is the UTF-8 byte count, not the character count: "é" adds 2 bytes.
                response.ContentLength64 = buffer.Length;

                using (Stream st = response.OutputStream)
                {
                    st.Write(buffer, 0, buffer.Length);
                }

                response.Close();
            }
            catch (Exception ex)
            {
                DebugLog.LogDebugMessage(
                    string.Format("Error generating and sending response.\n{0}", ex), DebugLog.IndentType.IncreaseIndent);
                // Any failure while writing aborts the connection instead of sending a partial
                // response.
                response.Abort();
            }
        }
        private WrappedResult ProcessWrappedOutput(HttpListenerRequest request, HttpListenerResponse response)
        {
            WrappedResult wrapped;
            try
            {
                var result = HandleResponse(request);
                wrapped = new WrappedResult(result);
            }
            catch (HttpException ex)
            {
                // HttpException carries its own status, so a ControllerNotFound 404 reaches the
                // client as 404.
                response.StatusCode = ex.GetHttpCode();
                wrapped = new WrappedResult(ex);
            }
            catch (Exception ex)
            {
                // Any other exception becomes 500, and GetStatusValueByCode(500) maps it to Error.
                response.StatusCode = (int)HttpStatusCode.InternalServerError;
                DebugLog.LogDebugMessage("Exception while handling response.", DebugLog.IndentType.IncreaseIndent);

                wrapped = new WrappedResult(ex)
                {
                    code = (HttpStatusCode)response.StatusCode,
                    status = Utilities.GetStatusValueByCode(response.StatusCode).ToString(),
                    Progress = -1,
                    message = ErrorCodes.UnknownErrorOccurred,
                    Result = ex.Message,
                    ResultDate = DateTime.UtcNow
                };
            }
            return wrapped;
        }

        private object HandleResponse(HttpListenerRequest request)
        {
            // The lowercased path is split on '/' with empty parts dropped, so "/Users/List/"
            // gives ["users","list"]. That selects controller "users" and action "list", and any
            // further segments are ignored.
            var route = request.Url.LocalPath.ToLowerInvariant();

            var parts = route.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

            // A path of "/" leaves no parts, which is reported as 404.
            if (parts.Length == 0)
            {
                DebugLog.LogDebugMessage(
                    "No controller provided.", DebugLog.IndentType.IncreaseIndent);
                throw new ControllerNotProvidedException(404, "No controller provided.");
            }
            var controllerName = parts[0];
            // The raw query string, including its leading "?", is handed to the router along with
            // the request.
            var controller = Router.GetController(controllerName, request.Url.Query, request);

            if (controller == null)
            {
                DebugLog.LogDebugMessage(string.Format("Unable to find controller for '{0}'",
                    controllerName), DebugLog.IndentType.IncreaseIndent);
                throw new ControllerNotFoundException(404, string.Format("Unable to find controller for '{0}'", controllerName));
            }
            // A one-segment path passes a null action to the dispatcher.
            var action = parts.Length > 1 ? parts[1] : null;

            object value;
            string errorMessage;
            try
            {
                if (!Dispatcher.TryPerformAction(controller, action, out value))
                {
                    DebugLog.LogDebugMessage(string.Format("Could not find action '{0}'.",
                        action), DebugLog.IndentType.IncreaseIndent);
                    throw new ActionNotFoundException(404, string.Format("Could not find action '{0}'.", action));
                }

                return value;
            }
            catch (Exception ex)
            {
                // HttpException instances pass through unchanged so their own status code reaches
                // ProcessWrappedOutput.
                if (ex is HttpException)
                {
                    throw;
                }
                errorMessage = string.Format("Error performing action '{0}' in controller '{1}", action, controllerName);
                DebugLog.LogDebugMessage(errorMessage, DebugLog.IndentType.IncreaseIndent);
                DebugLog.LogDebugMessage(
                    string.Format("Exception error in controller '{0}', '{1}'",
                        controllerName, ex.Message), DebugLog.IndentType.IncreaseIndent);

                if (ex.InnerException != null)
                {
                    DebugLog.LogDebugMessage(string.Format("Inner exception: {0}", ex.InnerException.Message), DebugLog.IndentType.IncreaseIndent);
                }

                // Any other failure becomes an ActionFailedException with status 400 that keeps
                // the original exception.
                throw new ActionFailedException((int) HttpStatusCode.BadRequest, ex, errorMessage);
            }

            
        }

        #endregion
    }
}
