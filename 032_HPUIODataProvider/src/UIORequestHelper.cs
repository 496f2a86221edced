/*
 * Sends HTTP requests to one printer address, resolved once from a port string, and reports
 * results in two styles. Get returns the response body and fills a UIOResponse with the status
 * code, status and URI, mapping every failure to a status value and a null body. Post, Put and
 * Patch return the numeric status code, use -1 when no address, request or response exists, and
 * rethrow failures as a plain Exception. GetDeviceType in HPDeviceFactory uses Get to probe
 * discovery paths.
 */
using HPUIODataProvider.UIOResources.UnifiedIODotNET;
using Newtonsoft.Json;
using System;

namespace HPUIODataProvider
{
    internal class UIORequestHelper
    {
        /// <summary>
        /// Set once in the constructor; null means the port could not be resolved, and every
        /// request method checks it first.
        /// </summary>
        private Address address;

        /// <summary>
        /// Create Request with printer port
        /// </summary>
        /// <param name="port">printer port</param>
        public UIORequestHelper(string port)
        {
            // Resolution failures are not thrown here; they surface later as
            // UNABLE_TO_CREATE_ADDRESS or -1.
            address = UIOAddressResolver.CreateAddress(port);
        }

        /// <summary>
        /// To retrieve value for the given url
        /// </summary>
        /// <param name="url">url of a resource</param>
        /// <param name="uIOResponse">Response Details</param>
        /// <returns>HTTP response for the specified URL</returns>
        public string Get(string url, out UIOResponse uIOResponse)
        {
            // Convenience overload that discards the numeric code; when a response arrived, the
            // same code is still in uIOResponse.ResponseCode.
            int responseCode = 0;
            return Get(url, out responseCode, out uIOResponse);
        }

        /// <summary>
        /// To retrieve value for the given url
        /// </summary>
        /// <param name="uri">Resource address</param>
        /// <param name="responseCode">HTTP response code</param>
        /// <param name="uIOResponse">Response Details</param>
        /// <returns>HTTP response for the specified URL</returns>
        public string Get(string uri, out int responseCode, out UIOResponse uIOResponse)
        {
            // Both outs are assigned first so every return path, including the catch, leaves them
            // defined; a code of 0 means no response was received.
            responseCode = 0;
            uIOResponse = new UIOResponse() { Status = UIOResponse.ResponseStatus.NONE };


            try
            {
                if (address == null)
                {
                    // HPDeviceFactory treats this status as no printer, so it skips the CDM probe.
                    uIOResponse.Status = UIOResponse.ResponseStatus.UNABLE_TO_CREATE_ADDRESS;
                    return null;
                }

                // Get asks for an HTTPS stream, while Post, Put and Patch use the default
                // CreateHTTPRequest.
                using (HTTPRequest request = address.CreateHTTPRequestEx(StreamType.HTTPS))
                {
                    if (request != null)
                    {

                        request.SetMethod("GET");

                        request.SetURI(uri);

                        using (HTTPResponse response = request.GetResponse())
                        {
                            if (response == null)
                            {
                                // HPDeviceFactory also reads this status as no printer; it returns
                                // before any code is set, leaving responseCode at 0.
                                uIOResponse.Status = UIOResponse.ResponseStatus.HTTP_RESPONSE_NULL;
                                return null;
                            }
                            responseCode = response.GetStatusCode();
                            uIOResponse.ResponseCode = responseCode.ToString();
                            // UIOResponse derives the status from the code, and its description
                            // becomes the message, before the 200 check.
                            uIOResponse.Status = uIOResponse.GetResponseCode();
                            uIOResponse.Message = uIOResponse.Status.GetDescription();
                            uIOResponse.Uri = uri;

                            if (200 == responseCode)
                            {
                                // For 200 the status is forced to HTTP_STATUS_OK, but Message
                                // keeps the text computed for the derived status.
                                uIOResponse.Status = UIOResponse.ResponseStatus.HTTP_STATUS_OK;
                                string statusResponse = response.GetContent();

                                // An empty body is reported as null, so an empty 200 reply and a
                                // failure look alike by body alone; the status distinguishes them.
                                return string.IsNullOrEmpty(statusResponse) ? null : statusResponse;
                            }
                        }
                    }
                    else
                    {
                        // No request object means no code, so responseCode stays 0 and the method
                        // falls through to return null.
                        uIOResponse.Status = UIOResponse.ResponseStatus.CREATE_HTTPREQUEST_FAILED;
                    }
                }
            }
            catch (Exception)
            {
                // Any thrown error becomes EXCEPTION; fields set before the throw, such as
                // ResponseCode, are kept.
                uIOResponse.Status = UIOResponse.ResponseStatus.EXCEPTION;
            }
            // Non-200 replies also end here, with a null body and the status derived from their
            // code.
            return null;
        }

        /// <summary>
        /// To send http post request to the printer
        /// </summary>
        /// <param name="url">resource URL</param>
        /// <returns>response status code</returns>
        public int Post(string url)
        {
            try
            {
                // -1 serves for both no address and no response, distinct from any real HTTP code.
                if (address == null)
                    return -1;

                using (HTTPRequest request = address.CreateHTTPRequest())
                {
                    if (request != null)
                    {
                        request.SetMethod("POST");

                        request.SetURI(url);

                        request.SetContentType("application/json");

                        request.SetHeader("Accept-Language", "en-us");

                        using (HTTPResponse response = request.GetResponse())
                        {
                            if (response != null)
                            {
                                response.GetContent();
                                return response.GetStatusCode();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is passed on; the original exception type and stack trace are
                // not.
                throw new Exception(ex.Message);
            }

            return -1;
        }

        /// <summary>
        /// To send http put request to the printer
        /// </summary>
        /// <param name="url">resource URL</param>
        /// <param name="content">request body</param>
        /// <param name="userName">login username</param>
        /// <param name="password">login password</param>
        /// <returns>response status code</returns>
        public int Put(string url, object content, string userName, string password)
        {
            try
            {
                if (address != null)
                {
                    using (HTTPRequest request = address.CreateHTTPRequest())
                    {
                        if (request != null)
                        {
                            request.SetMethod("PUT");
                            request.SetURI(url);
                            request.SetContentType("application/json");

                            // Credentials are attached only when both user name and password are
                            // non-empty; otherwise the request goes without them.
                            if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
                            {
                                request.SetUserName(userName);
                                request.SetPassword(password);
                            }

                            // The content object is serialized to JSON with Json.NET default
                            // settings, and a null content serializes to the text null.
                            request.SetContent(JsonConvert.SerializeObject(content));

                            using (HTTPResponse response = request.GetResponse())
                            {
                                if (response != null)
                                {
                                    // Put returns the status code without reading the body, unlike
                                    // Post.
                                    return response.GetStatusCode();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return -1;
        }

        /// <summary>
        /// To send http patch request to the printer
        /// </summary>
        /// <param name="url">resource URL</param>
        /// <param name="content">request body</param>
        /// <param name="userName">login username</param>
        /// <param name="password">login password</param>
        /// <returns>response status code</returns>
        public int Patch(string url, object content, string userName, string password)
        {
            try
            {
                if (address != null)
                {
                    using (HTTPRequest request = address.CreateHTTPRequest())
                    {
                        if (request != null)
                        {
                            request.SetMethod("PATCH");

                            request.SetURI(url);

                            request.SetContentType("application/json");

                            if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
                            {
                                request.SetUserName(userName);
                                request.SetPassword(password);
                            }

                            request.SetContent(JsonConvert.SerializeObject(content));

                            using (HTTPResponse response = request.GetResponse())
                            {
                                if (response != null)
                                {
                                    return response.GetStatusCode();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return -1;
        }
    }
}
