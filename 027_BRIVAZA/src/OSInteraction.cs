/*
 * Sends a warranty lookup for up to ten devices to a web service and returns the parsed reply.
 * QueryOS fills in a default locale and country, stamps the client id given to the constructor,
 * serializes the request, posts it through AWSUtil and deserializes a WarrantyResponse. ErrorText
 * is cleared at the start of each call; afterwards it holds the reason null came back, or the
 * first fault in the reply.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;
using IXVEVO.SupportFramework.Service.Utilities;
using System;

namespace BRIVAZA
{
    class OSInteraction
    {
        
        /// <summary>
        /// Written by every QueryOS call, partly through the out argument of WebPost, so read it
        /// right after the call.
        /// </summary>
        public string ErrorText;

        private string OSClientId = "HPWC";

        public OSInteraction(string clientId)
        {
            this.ErrorText = string.Empty;
            this.OSClientId = clientId;
        }

        public WarrantyResponse QueryOS(OSRequest oSRequest, OSRequestQuery query)
        {
            this.ErrorText = string.Empty;
            if (oSRequest == null || oSRequest.Devices.Count == 0)
            {
                this.ErrorText = "Number of products is 0";
                return null;
            }
            // The defaults are written into the caller's query object, so they remain after the
            // call.
            if (String.IsNullOrEmpty(query.Locale))
            {
                query.Locale = "en-US";
            }
            if (String.IsNullOrEmpty(query.CountryCode))
            {
                query.CountryCode = "US";
            }
            oSRequest.ClientId = this.OSClientId;
            WarrantyResponse result;
            // An empty list is rejected above, and more than ten devices gives null with a message
            // here; for example, eleven devices never reach the service.
            if (oSRequest.Devices.Count <= 10)
            {
                string resource = SerializeUtils.Serialize<OSRequest>(oSRequest);
                // This is a static setting on AWSUtil, so it stays in effect for any later call
                // through that class.
                AWSUtil.Timeout = 180000;
                string path = String.Format("?CountryCode={0}&Locale={1}", query.CountryCode, query.Locale);
                string text = AWSUtil.WebPost(resource, "devices/warranty/v2", path, out this.ErrorText);
                if (String.IsNullOrEmpty(text))
                {
                    result = null;
                }
                else
                {
                    WarrantyResponse warrantyResponse = SerializeUtils.Deserialize<WarrantyResponse>(text);
                    if (warrantyResponse == null)
                    {
                        this.ErrorText = "Deserialize error";
                        result = null;
                    }
                    else
                    {
                        // A fault still returns the response, so callers must check ErrorText to
                        // tell a fault reply from one without faults.
                        if (warrantyResponse.FaultItemList != null && warrantyResponse.FaultItemList.Count > 0)
                        {
                            this.ErrorText = "Fault response from AWS: " + warrantyResponse.FaultItemList[0].ReturnCode + "--" + warrantyResponse.FaultItemList[0].DebugStatusText;
                        }
                        result = warrantyResponse;
                    }
                }
            }
            else
            {
                this.ErrorText = "Number of products must be less than or equal to 10";
                result = null;
            }
            return result;
        }
    }
}
