namespace IXVEVO.SSF.Common
{
/// <summary>
/// 	Precanned error codes for the Web Service.
/// </summary>
 public class ErrorCodes
 {
	/// <summary>
	/// 	Returned if device detection fails for any reason.
	/// </summary>
	static public readonly string DeviceDetectionError = "device_detection_error";
	/// <summary>
	/// 	Returned if ACLM XML is empty.
	/// </summary>
	static public readonly string AclmXmlExmpty = "aclm_xml_empty";
	/// <summary>
	/// 	Returned if ACLM is unable to parse the XML.
	/// </summary>
	static public readonly string AclmParseError = "aclm_xml_parse_error";
	/// <summary>
	/// 	Returned if ACLM fails for any unknown reason.
	/// </summary>
	static public readonly string AclmUnknownError = "aclm_unknown_error";
	/// <summary>
	/// 	Returned if device detection fails for an IDF Client exception.
	/// </summary>
	static public readonly string IdfClientError = "idfclient_error";
	/// <summary>
	/// 	Returned if device detection fails for a PIT Exception.
	/// </summary>
	static public readonly string PitError = "pit_error";
	/// <summary>
	/// This is a prefix, not a complete code. It has no trailing part, unlike the other codes here.
	/// </summary>
	static public readonly string DeviceDetectionErrorCode = "device_detection_error_";
	/// <summary>
	/// 	Returned if the HTTP request ORIGIN header is not properly formed.
	/// </summary>
	static public readonly string MalformedOrigin = "malformed_origin";
	/// <summary>
	/// 	Returned if the HTTP request ORIGIN is not allowed.
	/// </summary>
	static public readonly string OriginNotHp = "origin_not_hp";
	/// <summary>
	/// 	Returned if the JSONP callback parameter is not properly formed.
	/// </summary>
	static public readonly string InvalidJsonpCallback = "invalid_jsonp_callback";
	/// <summary>
	/// 	Returned if the requested action is not found in the controller.
	/// </summary>
	static public readonly string ActionNotFound = "action_not_found";
	/// <summary>
	/// 	Returned if the requested action fails for any reason.
	/// </summary>
	static public readonly string ActionFailed = "action_failed";
	/// <summary>
	/// 	Returned if the requested controller is not found.
	/// </summary>
	static public readonly string ControllerNotFound = "controller_not_found";
	/// <summary>
	/// 	Returned if no controller is provided in the URI.
	/// </summary>
	static public readonly string ControllerNotProvided = "controller_not_provided";
	/// <summary>
	/// 	Returned if an unknown error occurs.
	/// </summary>
	static public readonly string UnknownErrorOccurred = "unknown_error_occurred";
 }
}
