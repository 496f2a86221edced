/*
 * Discovers agent plug-ins by scanning the top level of the Agents folder beside the executable.
 * It checks each file's signature against one fixed signer subject and loads each file that passes
 * as an assembly. LoadAgents drives the scan and hands each verified file to ListAgentsFromFile,
 * which creates one instance of each public concrete Agent type. The results accumulate in the
 * shared _agents list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using IXVEVO.ActiveHealth.Commons;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Properties;
using IXVEVO.ActiveHealth.Commons.Utils;
using IXVEVO.Talsatro.TransferInterface.Utils;
using log4net;

namespace IXVEVO.ActiveHealth.API.Agents
{
	public class DefaultAgentLoader : IAgentLoader
	{
		private static readonly ILog LOG;

		private static readonly string STATUS_FILE_PATH;

		private static readonly string AGENT_CONFIGURATION_PATH;

		private static readonly string AGENT_DIR_PATH;

		/// <summary>
		/// Returned itself, not a copy; each LoadAgents call appends to it, so it holds the agents
		/// from all calls on this instance.
		/// </summary>
		protected readonly List<Agent> _agents;



		static DefaultAgentLoader()
		{
			DefaultAgentLoader.LOG = LogManager.GetLogger(typeof(DefaultAgentLoader));
			DefaultAgentLoader.AGENT_CONFIGURATION_PATH = string.Format("{0}\\ActiveHealth.ini", ActiveHealthConstants.CommonDataFolderPath);
			DefaultAgentLoader.STATUS_FILE_PATH = string.Format("{0}\\status.dat", ActiveHealthConstants.CommonDataFolderPath);
			// Agent plug-ins live under the executable's folder, not the common data folder used
			// by the other two paths.
			DefaultAgentLoader.AGENT_DIR_PATH = string.Format("{0}\\Agents", ActiveHealthConstants.BaseExecutablePath);
		}

		public DefaultAgentLoader()
		{
			this._agents = new List<Agent>();
		}



		public virtual List<Agent> LoadAgents()
		{
			string name;
			DirectoryInfo directoryInfo = new DirectoryInfo(DefaultAgentLoader.AGENT_DIR_PATH);
			DefaultAgentLoader.LOG.InfoFormat("Loading agents...", new object[0]);
			try
			{
				List<string> files = new List<string>(Directory.GetFiles(directoryInfo.FullName));
				List<string> plainFiles = files.FindAll((string file) => (File.GetAttributes(file) & FileAttributes.Directory) != FileAttributes.Directory);
				plainFiles.ForEach((string file) => {
					DefaultAgentLoader.LOG.InfoFormat("Checking signature of file {0}", (new FileInfo(file)).Name);
					// A file is loaded only if its signature matches this exact signer subject;
					// any other file is skipped with a warning.
					if (SecurityUtils.VerifyFileSignature(new FileInfo(file), "CN=Example Vendor Company, OU=Digital ID Class 3 - Microsoft Software Validation v2, O=Example Vendor Company, L=Example City, S=Example State, C=US"))
					{
						DefaultAgentLoader.LOG.InfoFormat("Loading agents from file {0}", (new FileInfo(file)).Name);
						this.ListAgentsFromFile(file).ForEach((Agent agent) => {
							DefaultAgentLoader.LOG.InfoFormat("Loaded agent {0} ({1}).", agent.Name, agent.GetType());
							this._agents.Add(agent);
						});
						// Ends only this file's lambda; ForEach moves on to the next file.
						return;
					}
					DefaultAgentLoader.LOG.WarnFormat("Unable to verify signature for file {0}, not trying to load agents from it", (new FileInfo(file)).Name);
				});
			}
			catch (DirectoryNotFoundException)
			{
				// A missing folder is reported, and the method returns whatever _agents already
				// holds, which is empty on a first call; other exceptions from the scan are not
				// caught here.
				name = string.Format("Plugin directory [{0}] was not found!", directoryInfo.FullName);
				DefaultAgentLoader.LOG.Error(name);
				EventLogUtils.WriteEntryInEvents(name, EventLogEntryType.Error, WindowsEventCodes.COULDNT_FIND_PLUGIN_DIRECTORY);
			}
			DefaultAgentLoader.LOG.InfoFormat("{0} agents loaded.", this._agents.Count);
			return this._agents;
		}

		private List<Agent> ListAgentsFromFile(string fileName)
		{
			string str;
			List<Agent> agents = new List<Agent>();
			try
			{
				// Assembly.LoadFrom loads the file into the current AppDomain; a file that is not
				// a .NET assembly throws and ends up in the catch below.
				Assembly assemblyFrom = Assembly.LoadFrom(fileName);
				List<Type> types = new List<Type>(assemblyFrom.GetExportedTypes());
				foreach (Type type in types)
				{
					// Keeps public types that are Agent or derive from it, and skips abstract
					// ones, which cannot be instantiated.
					if (!typeof(Agent).IsAssignableFrom(type) || (type.Attributes & TypeAttributes.Abstract) == TypeAttributes.Abstract)
					{
						continue;
					}
					// Activator.CreateInstance needs a public parameterless constructor. If a
					// constructor throws, the loop stops, but agents created before it are still
					// returned, because the list lives outside the try.
					agents.Add((Agent)Activator.CreateInstance(type));
				}
			}
			catch (Exception exception)
			{
				str = string.Format("Failed loading agents from file {0}: {1}", fileName, exception.ToString());
				DefaultAgentLoader.LOG.ErrorFormat(str, new object[0]);
				EventLogUtils.WriteEntryInEvents(str, EventLogEntryType.Error, WindowsEventCodes.COULDNT_LOAD_AGENTS);
			}
			return agents;
		}
	}
}
