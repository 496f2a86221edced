using System;

using IXVEVO.Talsatro.TransferInterface.CpsConfig;

namespace IXVEVO.Talsatro.TransferInterface.AuthorizationControl
{
	
	
	/// <summary>
	/// Authentication Controller class
	/// </summary>
	public class AuthorizationController
	{
		
		private const String ERROR_MESSAGE_APP_KILLED = "Transmission was suspended";
		private const String ERROR_MESSAGE_APP_DISABLED = "Transmission was temporarily disabled";
		private const String ERROR_MESSAGE_APP_UNINSTALL = "An uninstall was requested";
		private const String ERROR_MESSAGE_APP_DISABLE = "It was requested for the Application to be disabled";
		
		/// <summary>
		/// Not used by DoAuthentication.
		/// </summary>
		private const String ERROR_MESSAGE_UNABLE_DOWNLOAD_CONFIG = "Unable to download configuration file";
						
		/// <summary>
		/// Property names are looked up by exact string in the config file; renaming one here stops
		/// that flag from ever being seen.
		/// </summary>
		private const String TRANSFER_DISABLED_PROPERTY = "TransferDataHold";
		
		private const String TRANSFER_KILLED_PROPERTY = "TransferDataStop";
				
		private const String APP_UNINSTALL_PROPERTY = "AppUninstall";
		
		private const String APP_DISABLE_PROPERTY = "AppDisable";	
								
		/// <summary>
		/// True once the last DoAuthentication found no intervention flag set.
		/// </summary>
		public static bool IsAuthenticated { get; private set; }

		/// <summary>
		/// Authentication of configuration file.
		/// 
		/// This method reads the intervention flags from the
		/// configuration file and throws an exception with the
		/// matching intervention level when one of them is set
		/// </summary>
		public static void DoAuthentication(ICpsProperties properties)
		{
			IsAuthenticated = false;
			// A new config file reader is built on every call, so each check reads the properties
			// as they are at that moment.
			CpsConfigFile configFile = new CpsConfigFile(properties);
			bool? propValue = null;
			
			
			// if config interface has insructed into the config exe file
			// that the application must be uninstalled, this interface
			// get this information and throws an exception to deal with
			// this intervention mode
			propValue = configFile.ReadBoolProperty(AuthorizationController.APP_UNINSTALL_PROPERTY);
			// Flags are checked in a fixed order and the first one set throws, so only the first
			// flag found is reported: uninstall, then disable, then stop, then hold. A null result
			// (flag not readable) counts the same as false and moves on to the next flag.
			if((propValue != null) && ((bool) propValue))
			{
				throw new AuthorizationControlException(ERROR_MESSAGE_APP_UNINSTALL, ControlInterventionLevel.UNINSTALL);
			}
			
			// if config interface has insructed into the config exe file
			// that the application must be disabled, this interface
			// get this information and throws an exception to deal with
			// this intervention mode
			propValue = configFile.ReadBoolProperty(AuthorizationController.APP_DISABLE_PROPERTY);
			if((propValue != null) && (bool) propValue)
			{
				throw new AuthorizationControlException(ERROR_MESSAGE_APP_DISABLE, ControlInterventionLevel.DISABLE);
			}
			
			// if config interface has insructed into the config exe file
			// that the application must be suspended, this interface
			// get this information and throws an exception to deal with
			// this intervention mode
			propValue = configFile.ReadBoolProperty(AuthorizationController.TRANSFER_KILLED_PROPERTY);
			if((propValue != null) && ((bool) propValue))
			{
				throw new AuthorizationControlException(ERROR_MESSAGE_APP_KILLED, ControlInterventionLevel.STOP);
			}
			
			
			// if config interface has insructed into the config exe file
			// that the application must be disabled temporarily, this interface
			// get this information and throws an exception to deal with
			// this intervention mode
			propValue = configFile.ReadBoolProperty(AuthorizationController.TRANSFER_DISABLED_PROPERTY);
			if((propValue != null) && ((bool) propValue))
			{
				throw new AuthorizationControlException(ERROR_MESSAGE_APP_DISABLED, ControlInterventionLevel.HOLD);
			}
			IsAuthenticated = true;
		}
				
	}
	
	
	/// <summary>
	/// Carries the intervention level so callers can choose their reaction by level instead of by
	/// message text.
	/// </summary>
	public class AuthorizationControlException : Exception {
		
		//--------------------------------------------
        //properties
        //--------------------------------------------    	
        /// <summary>
		/// Defines the intervention privilege level 
		/// </summary>
       	public ControlInterventionLevel InterventionLevel {get; set; }
   	
       	//--------------------------------------------
        //constructors
        //--------------------------------------------
        public AuthorizationControlException (String message, ControlInterventionLevel interventionLevel) : base(message) {
        	InterventionLevel = interventionLevel;
        }

		
	}
	
	/// <summary>
	/// NONE is never thrown by DoAuthentication; returning normally means no flag was set. The
	/// declaration order of the members differs from the order in which the flags are checked.
	/// </summary>
	public enum ControlInterventionLevel {
		
		NONE,
		HOLD,
		STOP,
		UNINSTALL,
		DISABLE
	}
	
}
