/*
 * Turns a printer reply into one status value from a single enum. GetResponseCode parses the
 * stored ResponseCode string as an HTTP result number, and GetConsumableState maps a supply state
 * word onto the consumable members of the same enum. Both methods return NONE instead of throwing
 * when the input is unrecognised or cannot be parsed, so callers always get a value. The
 * GetDescription extension turns HTTP, transport and XML error statuses into readable text and
 * gives one shared fallback message for everything else. Status, Uri, Message and ResponseCode are
 * plain settable properties with no checks, so the object holds whatever the caller assigned.
 */
using System;

namespace HPUIODataProvider
{
    /// <summary>
    /// Holds all Response related details.
    /// </summary>
    public class UIOResponse
    {
        /// <summary>
        /// Status of the Response. If there is any error, Error Status is holded.
        /// </summary>
        public ResponseStatus Status { get; set; }

        #region For internal usage only

        /// <summary>
        /// For internal usage only
        /// </summary>
        public string Uri { get; set; }

        /// <summary>
        /// Result of the Response from Printer.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Response Code from Printer.
        /// </summary>
        public string ResponseCode { get; set; }

        #endregion For internal usage only

        /// <summary>
        /// Holds all possible values of Status for a Response.
        /// </summary>
        public enum ResponseStatus
        {
            /// <summary>
            /// HTTP_STATUS_OK is the first member, so its underlying value is 0 and it is the
            /// default of any ResponseStatus that is never assigned: a new UIOResponse reports
            /// Status as HTTP_STATUS_OK until something sets it. Members take implicit sequential
            /// values, so inserting one in the middle renumbers every member after it.
            /// </summary>
            HTTP_STATUS_OK,
            HTTP_STATUS_NOT_FOUND,
            HTTP_STATUS_DENIED,
            HTTP_STATUS_BAD_REQUEST,
            HTTP_STATUS_FORBIDDEN,
            HTTP_STATUS_CONFLICT,
            HTTP_STATUS_SERVER_ERROR,
            HTTP_STATUS_CREATED,
            HTTP_STATUS_NO_CONTENT,
            HTTP_STATUS_GATEWAY_TIMEOUT,
            HTTP_STATUS_BAD_GATEWAY,
            /// <summary>
            /// No method in this class returns INVALID_PORT through INFORMATION_NOT_AVAILABLE. Most
            /// of them have text in GetDescription, but UNKNOWN_ERROR and EXCEPTION do not and fall
            /// to its default message.
            /// </summary>
            INVALID_PORT,
            UNKNOWN_ERROR,
            DEVICE_COMMUNICATION_ERROR,
            UNABLE_TO_CREATE_ADDRESS,
            CREATE_HTTPREQUEST_FAILED,
            HTTP_RESPONSE_NULL,
            EXCEPTION,
            XML_RESPONSE_EMPTY,
            XML_PARSING_EXCEPTION,
            INVALID_XML,
            XML_NODE_DOES_NOT_EXIST,
            CDM_NOT_SUPPORTED,
            CDM_ELEMENT_DOES_NOT_EXIST,
            INFORMATION_NOT_AVAILABLE,
            /// <summary>
            /// Only for internal usage.
            /// </summary>
            NONE,

            /// <summary>
            /// From here on each member is the result of exactly one supply state word in
            /// GetConsumableState. These share the enum with the HTTP codes so a single Status can
            /// carry either kind, but GetDescription has no text for any of them.
            /// </summary>
            ANTI_THEFT_ENABLED_SUPPLY,
            CONSUMABLE_FOR_ANOTHER_PRINTER,
            COUNTERFEIT_BLACK,
            COUNTERFEIT_COLOR,
            DEFECTIVE_MEMORY,
            DEGRADING,
            EMPTY,
            EXPIRED,
            FAILED,
            FAIR,
            FAULTY,
            GENUINE_HP,
            GENIUNE_HP_UNSUPPORTED,
            IMPROPER_ORIENTATION_IN_TRAY,
            INCOMPATIBLE_CONSUMABLE,
            INCORRECT_CONSUMABLE,
            INCORRECT_FILLLEVEL,
            INCORRECT_REGION,
            INK_LOW_TO_STARTUP,
            INSERTED,
            INVALID_STATUS,
            IN_WRONG_SLOT,
            LEAKING,
            LOW,
            MEDIA_PROMPT,
            MID_JOB_RESERVE_MODE,
            MISINSTALLED,
            CARTRIDGE_MISSING,
            MISSING_MEMORY,
            NEAR_ALTERED,
            NEAR_EXPIRED,
            NEW_GENUINE_HP,
            NON_HP,
            OK,
            PENDING_REMOVE,
            PENDING_REPLACE,
            PENDING_RESEAT,
            REFILLED,
            REFILLED_BLACK,
            REFILLED_COLOR,
            RESERVE_MODE,
            SEHO_AT_INSERTION,
            SHAID_ELECTRICAL_FAILURE,
            SHAID_FAILURE,
            SHARED_ADDRESS_ERROR,
            SUBSCRIPTION_CONSUMABLE_NEEDS_ENROLLMENT,
            SUBSCRIPTION_CONSUMABLE_TEMPORARY_USAGE_ALLOWED,
            SUPPLY_UPGRADE_SUCCESS,
            SUPPLY_UPGRADE_FAILED,
            TRIAL_CONSUMABLE_REJECTED,
            /// <summary>
            /// UNKNOWN is the result for the supply word "unknown". It is separate from
            /// UNKNOWN_ERROR, and also from NONE, which GetConsumableState returns for words it
            /// does not recognise.
            /// </summary>
            UNKNOWN,
            UNSUPPORTED,
            UPGRADABLE_SUPPLY,
            VERY_LOW,
            USED,
            WORN_OUT,
            /// <summary>
            /// Only for Ink/Printhead consumables
            /// </summary>
            SAFE_STOP_MODE
        }
        #region Internal Methods

        /// <summary>
        /// Matches the state word exactly and case-sensitively, as a C# string switch does:
        /// "veryLow" gives VERY_LOW, but "VeryLow" or "very_low" gives NONE. A null word matches no
        /// case and also yields NONE. The method reads no instance state, so any UIOResponse can be
        /// used to call it.
        /// </summary>
        public ResponseStatus GetConsumableState(string consumableState)
        {
            try
            {
                switch (consumableState)
                {
                    case "antiTheftEnabledSupply": return ResponseStatus.ANTI_THEFT_ENABLED_SUPPLY;
                    case "consumableForAnotherPrinter": return ResponseStatus.CONSUMABLE_FOR_ANOTHER_PRINTER;
                    case "counterfeitBlack": return ResponseStatus.COUNTERFEIT_BLACK;
                    case "counterfeitColor": return ResponseStatus.COUNTERFEIT_COLOR;
                    case "defectiveMemory": return ResponseStatus.DEFECTIVE_MEMORY;
                    case "degrading": return ResponseStatus.DEGRADING;
                    case "empty": return ResponseStatus.EMPTY;
                    case "expired": return ResponseStatus.EXPIRED;
                    case "failed": return ResponseStatus.FAILED;
                    case "fair": return ResponseStatus.FAIR;
                    case "faulty": return ResponseStatus.FAULTY;
                    case "genuineHP": return ResponseStatus.GENUINE_HP;
                    case "geniuneHPUnsupported": return ResponseStatus.GENIUNE_HP_UNSUPPORTED;
                    case "improperOrientationInTray": return ResponseStatus.IMPROPER_ORIENTATION_IN_TRAY;
                    case "incompatibleConsumable": return ResponseStatus.INCOMPATIBLE_CONSUMABLE;
                    case "incorrectConsumable": return ResponseStatus.INCORRECT_CONSUMABLE;
                    case "incorrectFillLevel": return ResponseStatus.INCORRECT_FILLLEVEL;
                    case "incorrectRegion": return ResponseStatus.INCORRECT_REGION;
                    case "inkLowToStartUp": return ResponseStatus.INK_LOW_TO_STARTUP;
                    case "inserted": return ResponseStatus.INSERTED;
                    case "invalidStatus": return ResponseStatus.INVALID_STATUS;
                    case "inWrongSlot": return ResponseStatus.IN_WRONG_SLOT;
                    case "leaking": return ResponseStatus.LEAKING;
                    case "low": return ResponseStatus.LOW;
                    case "mediaPrompt": return ResponseStatus.MEDIA_PROMPT;
                    case "midJobReserveMode": return ResponseStatus.MID_JOB_RESERVE_MODE;
                    case "misinstalled": return ResponseStatus.MISINSTALLED;
                    // The word is "missing" but the member is CARTRIDGE_MISSING, so searching the
                    // enum for MISSING alone finds only MISSING_MEMORY.
                    case "missing": return ResponseStatus.CARTRIDGE_MISSING;
                    case "missingMemory": return ResponseStatus.MISSING_MEMORY;
                    case "nearAltered": return ResponseStatus.NEAR_ALTERED;
                    case "nearExpired": return ResponseStatus.NEAR_EXPIRED;
                    case "newGenuineHP": return ResponseStatus.NEW_GENUINE_HP;
                    case "nonHP": return ResponseStatus.NON_HP;
                    case "ok": return ResponseStatus.OK;
                    case "pendingRemove": return ResponseStatus.PENDING_REMOVE;
                    case "pendingReplace": return ResponseStatus.PENDING_REPLACE;
                    case "pendingReseat": return ResponseStatus.PENDING_RESEAT;
                    case "refilled": return ResponseStatus.REFILLED;
                    case "refilledBlack": return ResponseStatus.REFILLED_BLACK;
                    case "refilledColor": return ResponseStatus.REFILLED_COLOR;
                    case "reserveMode": return ResponseStatus.RESERVE_MODE;
                    case "sehoAtInsertion": return ResponseStatus.SEHO_AT_INSERTION;
                    case "shaidElectricalFailure": return ResponseStatus.SHAID_ELECTRICAL_FAILURE;
                    case "shaidFailure": return ResponseStatus.SHAID_FAILURE;
                    case "sharedAddressError": return ResponseStatus.SHARED_ADDRESS_ERROR;
                    case "subscriptionConsumableNeedsEnrollment": return ResponseStatus.SUBSCRIPTION_CONSUMABLE_NEEDS_ENROLLMENT;
                    case "subscriptionConsumableTemporaryUsageAllowed": return ResponseStatus.SUBSCRIPTION_CONSUMABLE_TEMPORARY_USAGE_ALLOWED;
                    case "supplyUpgradeSuccess": return ResponseStatus.SUPPLY_UPGRADE_SUCCESS;
                    case "supplyUpgradeFailed": return ResponseStatus.SUPPLY_UPGRADE_FAILED;
                    case "trialConsumableRejected": return ResponseStatus.TRIAL_CONSUMABLE_REJECTED;
                    case "unknown": return ResponseStatus.UNKNOWN;
                    case "unsupported": return ResponseStatus.UNSUPPORTED;
                    case "upgradableSupply": return ResponseStatus.UPGRADABLE_SUPPLY;
                    case "veryLow": return ResponseStatus.VERY_LOW;
                    case "used": return ResponseStatus.USED;
                    case "wornOut": return ResponseStatus.WORN_OUT;
                    case "safeStopMode": return ResponseStatus.SAFE_STOP_MODE;
                }

            }
            catch (Exception)
            {
            }
            // Reached for any word with no case above, including null, so NONE also serves as the
            // not-recognised result.
            return ResponseStatus.NONE;
        }

        /// <summary>
        /// Reads the ResponseCode property, so it must be set first. int.Parse accepts surrounding
        /// whitespace and a sign, so " 404 " becomes HTTP_STATUS_NOT_FOUND. Only the eleven listed
        /// HTTP codes have members; 418 or 302 parse but hit default and return NONE.
        /// </summary>
        public ResponseStatus GetResponseCode()
        {
            try
            {
                // int.Parse throws for null, for non-numeric text such as "OK", and for a number
                // outside Int32 range. The catch below takes each of these and the method returns
                // NONE, so NONE covers both an unparsable code and an unlisted one.
                switch (int.Parse(ResponseCode))
                {
                    case 200: return ResponseStatus.HTTP_STATUS_OK;
                    case 201: return ResponseStatus.HTTP_STATUS_CREATED;
                    case 204: return ResponseStatus.HTTP_STATUS_NO_CONTENT;
                    case 400: return ResponseStatus.HTTP_STATUS_BAD_REQUEST;
                    // 401 maps to HTTP_STATUS_DENIED, which GetDescription renders as "Access
                    // denied".
                    case 401: return ResponseStatus.HTTP_STATUS_DENIED;
                    case 403: return ResponseStatus.HTTP_STATUS_FORBIDDEN;
                    case 404: return ResponseStatus.HTTP_STATUS_NOT_FOUND;
                    case 409: return ResponseStatus.HTTP_STATUS_CONFLICT;
                    case 500: return ResponseStatus.HTTP_STATUS_SERVER_ERROR;
                    case 502: return ResponseStatus.HTTP_STATUS_BAD_GATEWAY;
                    case 504: return ResponseStatus.HTTP_STATUS_GATEWAY_TIMEOUT;
                    default: return ResponseStatus.NONE;
                }
            }
            catch (Exception) { }
            // Reached only after int.Parse throws, since every parsed value returns from inside
            // the switch, including through its default.
            return ResponseStatus.NONE;
        }

        #endregion Internal Methods
    }

    /// <summary>
    /// Because the class is internal, status.GetDescription() can be called only inside this
    /// assembly.
    /// </summary>
    internal static class StatusExtensions
    {
        /// <summary>
        /// Gives text only for the HTTP statuses and the transport and XML error statuses. NONE,
        /// UNKNOWN_ERROR, EXCEPTION and every consumable state, including OK and UNKNOWN, fall to
        /// the default branch and read "Unknown error occured". Any new enum member without a case
        /// here gets that same text.
        /// </summary>
        public static String GetDescription(this UIOResponse.ResponseStatus responseStatus)
        {
            switch (responseStatus)
            {
                case UIOResponse.ResponseStatus.HTTP_STATUS_OK:
                    return "Request completed";
                case UIOResponse.ResponseStatus.HTTP_STATUS_CREATED:
                    return "Object created,";
                case UIOResponse.ResponseStatus.HTTP_STATUS_NO_CONTENT:
                    return "No info to return";
                case UIOResponse.ResponseStatus.HTTP_STATUS_BAD_REQUEST:
                    return "Invalid syntax";
                case UIOResponse.ResponseStatus.HTTP_STATUS_DENIED:
                    return "Access denied";
                case UIOResponse.ResponseStatus.HTTP_STATUS_FORBIDDEN:
                    return "Request forbidden";
                case UIOResponse.ResponseStatus.HTTP_STATUS_NOT_FOUND:
                    return "Object not found";
                case UIOResponse.ResponseStatus.HTTP_STATUS_CONFLICT:
                    return "User should resubmit with more info";
                case UIOResponse.ResponseStatus.HTTP_STATUS_SERVER_ERROR:
                    return "Internal server error";
                case UIOResponse.ResponseStatus.HTTP_STATUS_BAD_GATEWAY:
                    return "Error response received from gateway";
                case UIOResponse.ResponseStatus.HTTP_STATUS_GATEWAY_TIMEOUT:
                    return "Timed out waiting for gateway";
                case UIOResponse.ResponseStatus.INVALID_PORT:
                    return "Invalid port";
                case UIOResponse.ResponseStatus.DEVICE_COMMUNICATION_ERROR:
                    return "Device communication error";
                case UIOResponse.ResponseStatus.UNABLE_TO_CREATE_ADDRESS:
                    return "Unable to create Address";
                case UIOResponse.ResponseStatus.CREATE_HTTPREQUEST_FAILED:
                    return "CreateHTTPRequest failed";
                case UIOResponse.ResponseStatus.HTTP_RESPONSE_NULL:
                    return "HTTP response is null";
                case UIOResponse.ResponseStatus.XML_RESPONSE_EMPTY:
                    return "Xml response is empty";
                case UIOResponse.ResponseStatus.XML_PARSING_EXCEPTION:
                    return "Xml parsing exception";
                case UIOResponse.ResponseStatus.INVALID_XML:
                    return "Invalid Xml";
                case UIOResponse.ResponseStatus.XML_NODE_DOES_NOT_EXIST:
                    return "XML node doesn't exists";
                case UIOResponse.ResponseStatus.CDM_NOT_SUPPORTED:
                    return "Currently API doesn't support CDM ";
                case UIOResponse.ResponseStatus.CDM_ELEMENT_DOES_NOT_EXIST:
                    return "CDM element doesn't exists";
                case UIOResponse.ResponseStatus.INFORMATION_NOT_AVAILABLE:
                    return "Information not available";
                default:
                    return "Unknown error occured";
            }
        }
    }
}
