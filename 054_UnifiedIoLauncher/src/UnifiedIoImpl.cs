/*
 * Serves the pipe contract by reading LEDM XML from a device reached by network address or USB
 * port name. Initialize stores the source and host and builds the device Address, which
 * VerifyAddress and GetLedmData then rely on. Each call resets the process idle timer. GetLedmData
 * sends a GET for the given path and returns the response body, or an empty string when there is
 * no Address, request or response, or an exception occurs.
 */
using IXVEVO.SSF.Common;
using VellaTia.Contracts;
using System;
using HPUIODataProvider.UIOResources.UnifiedIODotNET;

namespace UnifiedIoLauncher
{
	public class UnifiedIoImpl : IUnifiedIoContract
	{
		const string Method = "GET";
		const string ContentType = "text/xml";
		string BaseHost { get; set; }
		UnifiedLedmSource Source { get; set; }
		Address Address { get; set; }

		public void Initialize(UnifiedLedmSource source, string host)
		{
			Program.ResetIdleTimer();
			try
			{
				Source = source;
				BaseHost = host;

				// Source values other than Net and Usb leave Address as it was.
				switch(Source)
				{
					case UnifiedLedmSource.Net:
						Address = Address.CreateAddressFromIPAddress(BaseHost);
						break;

					case UnifiedLedmSource.Usb:
						Address = Address.CreateAddressFromPortName(BaseHost);
						break;
				}
			}
			catch(Exception e)
			{
				Console.WriteLine("Unknown error initializing UnifiedIo: {0}", e);
				DebugLog.LogDebugMessage($"Unknown error initializing UnifiedIo: {e}");
			}
		}

		public bool VerifyAddress()
		{
			Program.ResetIdleTimer();
			return Address != null;
		}

		public string GetLedmData(string ledmFilePath)
		{
			Program.ResetIdleTimer();
			try
			{
				if(Address == null)
				{
					return string.Empty;
				}

				HTTPRequest httpRequest = Address.CreateHTTPRequest(StreamType.Statistics);
				if(httpRequest == null)
				{
					return string.Empty;
				}

				httpRequest.SetMethod(Method);
				httpRequest.SetContentType(ContentType);
				// Adds a leading slash only when it is missing, so "ledm/x.xml" becomes
				// "/ledm/x.xml". An empty path makes Substring throw, and the catch returns an
				// empty string.
				httpRequest.SetURI(string.Format("{0}{1}", ledmFilePath.Substring(0, 1) == "/" ? string.Empty : "/", ledmFilePath));

				HTTPResponse httpResponse = httpRequest.GetResponse();
				if(httpResponse == null)
				{
					return string.Empty;
				}

				return httpResponse.GetContent();
			}
			catch(Exception e)
			{
				Console.WriteLine("Error getting LEDM data: {0}", e);
				DebugLog.LogDebugMessage($"Error getting LEDM data: {e}");
				return string.Empty;
			}
		}
	}
}
