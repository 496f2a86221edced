using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Reflection;

namespace IXVEVO.SSF.Common
{
	/// <summary>
	/// 	This is an object that will load the SSF Web Service configuration file. If the Web Service DLL exists, the configuration
	/// 	file is located and loaded into a <see cref="NameValueCollection"/>.
	/// </summary>
	/// <example>
	/// 	Provided is an example for how to properly use this class:
	/// 	string exampleValue = SsfConfigurationManager.AppSettings["storeDir"];
	/// 	The key must match exactly to what it in the configuration file.
	/// </example>
	public class SsfConfigurationManager
	{
		private const string AssemblyWithConfig = "IXVEVO.SSF.WebService.dll";
		private static readonly SsfConfigurationManager Instance;
		static SsfConfigurationManager()
		{
			Instance = new SsfConfigurationManager();
		}

		private readonly NameValueCollection _loadedSettings;
		/// <summary>
		/// 	Constructor for the SSF Configuration Manager which will attempt to load the configuration file for the
		/// 	Web Service and populate the internal <see cref="NameValueCollection"/>.
		/// </summary>
		public SsfConfigurationManager()
		{
			// The path is resolved next to this assembly's CodeBase, so the settings come from the
			// web service's own .dll.config rather than from the host's configuration.
			var assemblyDirectory = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath) ?? "";
			var assemblyWithConfigPath = Path.Combine(assemblyDirectory, AssemblyWithConfig);
			if (File.Exists(assemblyWithConfigPath))
			{
				try
				{
					// OpenExeConfiguration takes the path of the assembly and looks for the file
					// with ".config" added to that path.
					var configuration = ConfigurationManager.OpenExeConfiguration(assemblyWithConfigPath);
					var settingsCollection = configuration.AppSettings.Settings;
					_loadedSettings = new NameValueCollection();
					foreach (string settingKey in settingsCollection.AllKeys)
					{
						_loadedSettings.Add(settingKey, settingsCollection[settingKey].Value);
					}

				}
				catch (ConfigurationErrorsException e)
				{
					DebugLog.LogDebugMessage(string.Format("Error loading SSF WebService configuration file: {0}", e.Message), DebugLog.IndentType.None);
					_loadedSettings = new NameValueCollection();
				}
			}
			else if (DebugLog.IsDebug)
			{
				DebugLog.LogDebugMessage("Unable to find SSF WebService assembly to load config.", DebugLog.IndentType.None);
			}

			//Ensure we aren't null so that an empty collection is returned.
			_loadedSettings = _loadedSettings ?? new NameValueCollection();
		}

		/// <summary>
		/// 	This gets a <see cref="NameValueCollection"/> that represents all the loaded settings
		/// 	from the SSF configuration file.
		/// </summary>
		/// <value>The app settings.</value>
		public static NameValueCollection AppSettings
		{
			get
			{
				return Instance._loadedSettings;
			}
		}
	}
}
